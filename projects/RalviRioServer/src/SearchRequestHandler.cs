/*
 * Runs asynchronous message searches over HTTP: POST starts a search from a JSON criteria body,
 * GET polls its status by GUID and DELETE cancels it. POST and GET both turn the service's search
 * status into a SearchStatusResponse. That response links to the finished results, or, while the
 * search is active, to the status resource to poll next. The optional wait query parameter is
 * passed to the service as milliseconds, and it is -1 when absent or not an integer.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Web;
using Newtonsoft.Json;

sealed class SearchRequestHandler:RequestHandlerBase
{
	public SearchRequestHandler(ServiceClient2 serviceClient, SessionContext service)
		: base(serviceClient, service)
	{}

	protected override ApiResponse ProcessOptionsRequest(HttpRequestInfo request)
	{
		var response=new ApiResponse();
		// A path with only one segment accepts only POST; any longer path is treated as a single
		// search and accepts GET and DELETE.
		if (request.ResourcePath.Length == 1)
		{
			response.Headers.Add("Allow", "OPTIONS,POST");
		}
		else
		{
			response.Headers.Add("Allow", "OPTIONS,GET,DELETE");
		}
		return response;
	}

	protected override ApiResponse ProcessGetRequest(HttpRequestInfo request)
	{
		this.ValidateRequestPath(request.ResourcePath.Length, 2, 2);
		var searchId = request.ResourcePath[1];
		try
		{
			// Any validation failure, whatever its exception type, becomes 400.
			ArgumentValidator.Guid(searchId, "searchID");
		}
		catch (Exception)
		{
			throw new HttpStatusException(400, SR.InvalidRequest);
		}
		int waitMS = -1;
		if (request.QueryParameters["wait"] != null)
		{
			if (!int.TryParse(request.QueryParameters["wait"], out waitMS)) waitMS = -1;
		}

		var status = this.Service.MessageSearchAsyncGetStatus(searchId, waitMS);
		var response=new SearchStatusResponse();
		// Finished is true for every status other than Active, so a failed search also reports
		// finished. Only Finished adds the result link and the count, and only Active adds the
		// status link.
		response.Finished=(status.Status != AsyncSearchStatusEnum.Active);
		response.Progress=status.Progress;
		response.ErrorMessage=StringNormalizer.Normalize(status.ErrorMessage);
		if (status.Status == AsyncSearchStatusEnum.Finished)
		{
			// This path is built from a literal pattern, while POST uses
			// UrlTemplates.SearchResult.
			response.ResultIdentifier = string.Format("/searchresults/{0}", status.SearchID);
			if (status.Status == AsyncSearchStatusEnum.Finished)
			{
				response.FoundMessageCount = status.FoundMessageCount;
			}
		}
		else if(status.Status == AsyncSearchStatusEnum.Active)
		{
			response.StatusIdentifier = string.Format("/searches/{0}", status.SearchID);
		}
		return ApiResponse.JsonResponse(response);
	}

	protected override ApiResponse ProcessDeleteRequest(HttpRequestInfo request)
	{
		this.ValidateRequestPath(request.ResourcePath.Length, 2, 2);
		var searchId = request.ResourcePath[1];
		try
		{
			ArgumentValidator.Guid(searchId, "searchID");
		}
		catch (Exception)
		{
			throw new HttpStatusException(400, SR.InvalidRequest);
		}

		// Returns 204 after requesting cancellation.
		this.Service.MessageSearchAsyncCancelAsync(searchId);

		return new ApiResponse { HttpReturnCode = 204 };
	}

	protected override ApiResponse ProcessPostRequest(HttpRequestInfo request)
	{
		this.ValidateRequestPath(request.ResourcePath.Length, 1, 1);

		var jsonSerializer=new JsonSerializer();
		// Unknown JSON members are ignored and parsed dates are treated as UTC.
		jsonSerializer.MissingMemberHandling = MissingMemberHandling.Ignore;
		jsonSerializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
		using (var tr = new StreamReader(request.PostData, Encoding.UTF8))
		{
			var jsonRepr = jsonSerializer.Deserialize<SearchCriteria>(new JsonTextReader(tr));
			var criteria = new MessageSearchCriteria(jsonRepr);
			// A custom range keeps the dates from the body and is only marked EvaluatedUtc. Any
			// other range is turned into concrete bounds in the time zone named by TimeZoneId, and
			// the archive-date range below follows the same rule.
			if (criteria.DateRange == MessageSearchCriteria.DateRangeEnum.Custom)
			{
				criteria.DateRange = MessageSearchCriteria.DateRangeEnum.EvaluatedUtc;
			}
			else
			{
				criteria.EvaluateDateRange(GetTimeZoneInfo(jsonRepr.TimeZoneId));
			}

			if (criteria.ArchiveDateRange == MessageSearchCriteria.DateRangeEnum.Custom)
			{
				criteria.ArchiveDateRange = MessageSearchCriteria.DateRangeEnum.EvaluatedUtc;
			}
			else
			{
				criteria.EvaluateArchiveDateRange(GetTimeZoneInfo(jsonRepr.TimeZoneId));
			}

			int waitMS=-1;
			if (request.QueryParameters["wait"] != null)
			{
				if (!int.TryParse(request.QueryParameters["wait"], out waitMS)) waitMS=-1;
			}
			var sortSpec = StringNormalizer.Normalize(request.QueryParameters["sort"]);
			// A missing or invalid sort spec falls back to the default instead of failing the
			// request.
			if (!SortCriteriaValidator.IsValid(sortSpec))
			{
				sortSpec = SortCriteriaValidator.DefaultSort();
			}
			var status=this.Service.MessageSearchAsyncRun(criteria, sortSpec, waitMS);
			// A failed start gives 500 with the service's error text; Active and Finished statuses
			// continue below.
			if (status.Status == AsyncSearchStatusEnum.Failed)
			{
				throw new HttpStatusException(500, status.ErrorMessage);
			}

            var response = new SearchStatusResponse();
			response.Finished=(status.Status != AsyncSearchStatusEnum.Active);
			response.Progress=status.Progress;
			response.ErrorMessage=StringNormalizer.Normalize(status.ErrorMessage);
			if (status.Status == AsyncSearchStatusEnum.Finished)
			{
				response.ResultIdentifier=string.Format(UrlTemplates.SearchResult, status.SearchID);
                if (status.Status == AsyncSearchStatusEnum.Finished)
                {
				    response.FoundMessageCount=status.FoundMessageCount;
                }
            }
            else if(status.Status == AsyncSearchStatusEnum.Active)
            {
                response.StatusIdentifier=string.Format(UrlTemplates.Search, status.SearchID);
            }
			// 202 is returned even when the search already finished within the wait time.
			return ApiResponse.JsonResponse(202, response);
		}
	}
}
