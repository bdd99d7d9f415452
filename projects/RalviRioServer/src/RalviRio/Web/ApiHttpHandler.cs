/*
 * Serves the HTTP API. A lone Version segment returns the version text. Paths under Api dispatch
 * on their second segment: execute a named API method, add or delete a license, or list the
 * available methods as JSON. Apart from the version text, the method list and 404s, every outcome
 * is an ApiResult JSON sent with status 200; errors carry Failure status and the exception's
 * messages. API execution verifies basic-auth credentials, checks API access, then runs the bound
 * method inside a server session and logs the user out.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using RalviRio.ApiCommon;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Main.Common;
using MHttpServer;
using Newtonsoft.Json.Linq;
namespace RalviRio.Web
{
  public sealed class ApiHttpHandler : MSHttpHandler
  {
    private MSServiceClient iServiceClient;
    private static readonly MSStringBinder gMethodBinder = new MSStringBinder(typeof(RalviRio.Api.ApiMethods), "Execute");

    public ApiHttpHandler(MSServiceClient serviceClient)
    {
      if (serviceClient == null)
        throw new ArgumentNullException("serviceClient");
      iServiceClient = serviceClient;
    }

    public override void HandleHttpRequest(MSHttpRequestContext ctx)
    {
      if (ctx.RequestFPath.Length == 1 && ctx.RequestFPath[0] == "Version")
      {
        ctx.HandleStringResponse(200, MSMimeType.Text, Constants.GRalviRioVersion);
        return;
      }

      else if (ctx.RequestFPath.Length < 2 || ctx.RequestFPath[0] != "Api")
      {
        ctx.Handle404NotFound();
        return;
      }

      RalviRio.Api.ApiResult apiResult;
      try
      {
        string apiMethod = ctx.RequestFPath[1];
        switch (apiMethod)
        {
          case "ExecuteApi":
            if (ctx.RequestHttpMethod != "POST")
              throw new Exception("Only HTTP method POST is supported.");
            // The expected path is Api/ExecuteApi/<method>; a missing method name gets a 404
            // rather than an error result.
            if (ctx.RequestFPath.Length < 3)
            {
              ctx.Handle404NotFound();
              return;
            }
            var apiExecuteApi = ctx.RequestFPath[2];
            var postValuesExecuteApi = ctx.GetRequestPostValuesNVC(Encoding.UTF8);
            // Result lists are capped at 500 items.
            apiResult = ExecuteApiRequest(ctx.RemoteEndPoint, ctx.RequestBasicUserName, ctx.RequestBasicPassword, apiExecuteApi, postValuesExecuteApi, 500);
            break;

          case "AddLicense":
            if (ctx.RequestHttpMethod != "POST")
              throw new Exception("Only HTTP method POST is supported.");
            var postValuesAddLicense = ctx.GetRequestPostValuesNVC(Encoding.UTF8);
            var licStr = postValuesAddLicense["LicenseXml"].ToStringWithMixedLineBreaks();
            // A missing or unparsable count makes .Value throw, which the catch below turns into a
            // Failure result.
            var mailCount = postValuesAddLicense["MailCount"].TryParseToInt32();
            var userCount = postValuesAddLicense["UserCount"].TryParseToInt32();
            apiResult = gMethodBinder.AddLicense(licStr, mailCount.Value, userCount.Value);
            break;

          case "DeleteLicense":
            if (ctx.RequestHttpMethod != "POST")
              throw new Exception("Only HTTP method POST is supported.");
            var postValuesRemoveLicense = ctx.GetRequestPostValuesNVC(Encoding.UTF8);
            var id = postValuesRemoveLicense["LicenseXml"].ToStringWithMixedLineBreaks();
            gMethodBinder.DeleteLicenses(id);
            apiResult = new RalviRio.Api.ApiResult();
            break;

          case "ListAvailableApiMethods":
            // Writes its own response and returns, skipping the ApiResult wrapping.
            ctx.HandleStringResponse(200, MSMimeType.Json, ApiDefinitionsToJson().ToString());
            return;

          default:
            throw new Exception("Unknown api method '" + apiMethod + "' requested.");
        }
      }
      catch (Exception ex)
      {
        // Any exception, including UnauthorizedAccessException from a failed login, becomes a
        // Failure result that is still sent with HTTP 200.
        apiResult = new RalviRio.Api.ApiResult();
        apiResult.StatusCode = RalviRio.Api.ApiStatusCode.Failure;
        apiResult.Error = new RalviRio.Api.ApiResultError {Message = ex.GetMessages(), Details = ex.GetDetails()};
      }

      var apiResultJson = RalviRio.Api.ApiResult.ToJsonString(apiResult);
      ctx.HandleStringResponse(200, MSMimeType.Json, apiResultJson);
    }

    private RalviRio.Api.ApiResult ExecuteApiRequest(
      System.Net.IPEndPoint remoteEndPoint, string userName, string password, string apiMethod, NameValueCollection apiParameters, int maxResultItems)
    {
      var clientHost = new MSRequestHost(remoteEndPoint);
      // userName is passed by ref, so the verifier may replace it; a null handle means the login
      // failed.
      var userLoginHandle = iServiceClient.VerifyUsernameAndPasswordValid(clientHost, ref userName, password, null, null, "RalviRio API", null);

      if (userLoginHandle == null)
        throw new UnauthorizedAccessException();

      try
      {
        // The callback reassigns this holder to carry the access-check result out of
        // UseServerInternal.
        var result = new { Value = false };
        iServiceClient.UseServerInternal(clientHost, userLoginHandle.Value,
          svc => { result = new { Value = svc.EnsureUserHasAPIAccess() }; });
        if (!result.Value)
          throw new UnauthorizedAccessException();
        // Each call the binder makes through this handle opens a server session, repeats the
        // access check, runs the handler with the service, and logs out in finally, ignoring
        // logout errors.
        Action<Action<object>> executeHandle = handler =>
        {
          iServiceClient.UseServerInternal(clientHost, userLoginHandle.Value,
            svc => { result = new { Value = svc.EnsureUserHasAPIAccess() }; 
              try
              {
                handler(svc);
              }
              finally
              {
                try { svc.UserLogout(); } catch { }
              }
            });
        };
        return gMethodBinder.CallFunc<RalviRio.Api.ApiResult, RalviRio.Api.ApiMethods>(clientHost, null, executeHandle, apiMethod, apiParameters, maxResultItems);
      }
      catch
      {
        // On any failure, including a rejected access check, a fresh session call logs the user
        // out. A ServerLoginFailedException there is ignored and the original exception is
        // rethrown.
        try
        {
          iServiceClient.UseServerInternal(clientHost, userLoginHandle.Value, svc =>
          {
            svc.UserLogout();
          });
        }
        catch (ServerLoginFailedException) { }
        throw;
      }
    }

    private static JToken ApiDefinitionsToJson()
    {
      var result = new JArray();
      // Serializes the definition of every method that the type info reports for ApiMethods into
      // one JSON array.
      var apiExections = new RalviRio.ApiCommon.ApiTypeInfo(typeof(RalviRio.Api.ApiMethods));
      foreach (var m in apiExections.GetAvailableApiMethods())
      {
        var apiDef = apiExections.GetApiMethodInfo(m);
        result.Add(apiDef.GetApiExceutionDefinitionAsJson(false));
      }
      return result;
    }
  }
}
