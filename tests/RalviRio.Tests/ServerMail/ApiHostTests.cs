/*
 * ApiHost is built over the nested Methods class and finds AddDays through its ApiMethod
 * attribute. The Call helper turns name and value pairs into a NameValueCollection and sends it as
 * an authenticated invoke from loopback. Its callback calls the method's action with a string,
 * which arrives as the method's service argument. The results show the arguments parsed to their
 * declared types, the call finished without a token, and failures reported as Failed statuses with
 * messages.
 */
using System;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// The management API's call host (ApiHost over ApiMethodRegistry): a named method runs with its arguments parsed
	/// by their declared types; unknown methods, unknown or missing arguments and bad values come back as failed calls.
	/// </summary>
	public class ApiHostTests
	{
		internal static class Methods
		{
			[ApiMethod("AddDays")]
			public static object AddDays(object service, ApiCallContext context,
				[ApiArgument("date")] DateTime date,
				[ApiArgument("days")] int days,
				[ApiArgument("utc", true)] bool? utc)
			{
				// The service argument is whatever the callback passed, cast to string, so the
				// result shows which target ran the method.
				return new JObject { ["date"] = date.AddDays(days).ToString("yyyy-MM-dd"), ["utc"] = utc, ["target"] = (string)service };
			}
		}

		private static ApiCallStatus Call(string method, params string[] args)
		{
			var host = new ApiHost(typeof(Methods));
			var values = new NameValueCollection();
			// Arguments alternate name and value; an odd count would index past the end of args.
			for (int i = 0; i < args.Length; i += 2)
			{
				values[args[i]] = args[i + 1];
			}
			// The callback invokes the action with the string, standing for the object the method
			// runs against; 60000 is the call's timeout.
			return host.ProcessAuthenticatedInvokeRequest(new RemoteClientInfo(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 1)), null,
				action => action("the session"), method, values, 60000);
		}

		[Fact]
		public void MethodRunsWithParsedArgumentsAgainstTheGivenTarget()
		{
			// Adding two days crosses the end of February in a leap year, so the expected result
			// only holds if the date parses with its year.
			ApiCallStatus status = Call("AddDays", "date", "2024-02-28T10:00:00", "days", "2", "utc", "true");

			Assert.Equal(ApiStatus.Succeeded, status.StatusCode);
			Assert.Equal("2024-03-01", (string)status.Result["date"]);
			Assert.True((bool)status.Result["utc"]);
			Assert.Equal("the session", (string)status.Result["target"]);
			// No token means the call finished in the request instead of running asynchronously.
			Assert.Null(status.Token);
		}

		[Fact]
		public void BadCallsFail()
		{
			ApiCallStatus unknownMethod = Call("NoSuchMethod");
			Assert.Equal(ApiStatus.Failed, unknownMethod.StatusCode);
			Assert.Contains("'NoSuchMethod' is not recognized as a valid API method.", unknownMethod.Error.Message);

			ApiCallStatus unknownArgument = Call("AddDays", "date", "2024-02-28T10:00:00", "days", "2", "weeks", "1");
			Assert.Equal(ApiStatus.Failed, unknownArgument.StatusCode);
			Assert.Contains("Unknown API argument weeks.", unknownArgument.Error.Message);

			ApiCallStatus missingArgument = Call("AddDays", "date", "2024-02-28T10:00:00");
			Assert.Equal(ApiStatus.Failed, missingArgument.StatusCode);
			Assert.Contains("Missing API argument days.", missingArgument.Error.Message);

			ApiCallStatus badBoolean = Call("AddDays", "date", "2024-02-28T10:00:00", "days", "2", "utc", "yes");
			Assert.Equal(ApiStatus.Failed, badBoolean.StatusCode);
			Assert.Contains("Invalid boolean value.", badBoolean.Error.Message);
		}
	}
}
