/*
 * Runs a scheduled job's action text as an API method call under an existing session and stores
 * its result as indented JSON in ApiResult. ExecuteAction parses the action, starts the call on a
 * delegate through ServiceHost.SessionInvoke, and polls the ApiCallContext for progress, log
 * output and completion while forwarding cancellation requests. DoWork wraps this and makes sure
 * ApiResult holds either the JSON result or an error message before rethrowing. The method
 * registry is static and shared by all workers.
 */
using System;
using System.Net;
using RalviRio.Common.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalviRio;
using RalviRio.Core;

internal sealed class ApiJobWorker : ManagedWorkerBase
{
    public ApiJobWorker(ServiceHost serviceInProc, MSBinaryString sessionID, Job job)
    {
        _serviceInProc = serviceInProc;
        _sessionID = sessionID;
        _job = job;
    }

    public string ApiResult
    {
        get { return _apiResult; }
        private set { _apiResult = value; }
    }

    protected override void DoWork()
    {
        try
        {
            ExecuteAction(_job.Action);
        }
        catch (ServerCancelledException ex)
        {
            // A cancellation keeps a result already stored, such as JSON produced just before the
            // cancel was noticed, and only falls back to the message when nothing was stored.
            Logger.Exception("JobSchedulerControllerManagedWorker:ExecuteAction", ex);

            if (string.IsNullOrEmpty(ApiResult))
            {
                ApiResult = ex.Message;
            }

            throw;
        }
        catch (Exception ex)
        {
            Logger.Exception("JobSchedulerControllerManagedWorker:ExecuteAction", ex);

            // Any other failure overwrites ApiResult with the error message before rethrowing.
            ApiResult = ex.Message;
            throw;
        }
    }

    private void ExecuteAction(string action)
    {
        if (action == string.Empty)
        {
            return;
        }

        // The first space splits the method name from its arguments: "Foo a b" gives actionName
        // "Foo" and argList "a b"; with no space the whole text is the name and the arguments are
        // empty.
        int spacePos = action.IndexOf(' ');

        string actionName = action;
        string argList = string.Empty;

        if (spacePos >= 0)
        {
            actionName = action.Substring(0, spacePos);
            argList = action.Substring(spacePos + 1);
        }

        var arguments = new ApiCallArguments(argList);

        var collectedArguments = new System.Collections.Specialized.NameValueCollection();

        foreach (var argumentName in arguments.ArgumentNames)
        {
            string normalizedValue = StringNormalizer.Normalize(arguments[argumentName]);
            // Arguments whose normalized value is null are left out of the collection.
            if (normalizedValue != null)
            {
                collectedArguments.Add(argumentName, normalizedValue);
            }
        }

        ApiMethodInfo methodInfo = _apiTypeInfo.GetMethodInfo(actionName);

        // The call is attributed to the loopback address with port 0, since no network client is
        // involved.
        var remoteInfo = new RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0));

        var apiCallContext = new ApiCallContext(remoteInfo, null, null, actionName, collectedArguments);

        object result = null;

        Action asyncImpl = delegate ()
        {
            try
            {
                _serviceInProc.SessionInvoke(remoteInfo, _sessionID, delegate (SessionContext s)
                {
                    result = methodInfo.Invoke(apiCallContext, s);
                });
            }
            finally
            {
                // Runs even when the invocation throws, so the polling loop below gets a final
                // status and can end.
                apiCallContext.SetStatusSucceeded(null);
            }
        };

        IAsyncResult interfaceCallHandle = asyncImpl.BeginInvoke(null, null);

        int statusVersion = -1;
        bool isRunning = true;
        int? lastReportedPercentProgress = null;

        while (isRunning)
        {
            // isRunning is sampled before the status read, so after completion one last read with
            // a zero wait still picks up final progress and log output.
            isRunning = !interfaceCallHandle.IsCompleted;
            bool done;
            ApiCallStatus status = apiCallContext.GetApiCallStatus(statusVersion, isRunning ? 500 : 0, out done);

            // Progress is reported only when it changes, e.g. 40, 40, 55 reports 40 and then 55.
            if (status.PercentProgress.HasValue && status.PercentProgress != lastReportedPercentProgress)
            {
                ReportProgress(status.PercentProgress.Value);
                lastReportedPercentProgress = status.PercentProgress.Value;
            }

            if (status.LogOutput != null)
            {
                ReportStatus(status.LogOutput);
            }

            statusVersion = status.StatusVersion.Value;

            if (done)
            {
                break;
            }

            if (CancellationPending)
            {
                // Cancellation is forwarded into the call context on every pass while it is
                // pending; the loop itself keeps running until the status reports done.
                apiCallContext.CancelAsync();
            }
        }

        // EndInvoke rethrows any exception raised inside the delegate, so failures of the API call
        // surface here.
        asyncImpl.EndInvoke(interfaceCallHandle);

        if (result == null)
        {
            if (CancellationPending)
            {
                throw new ServerCancelledException();
            }

            return;
        }

        JToken json;

        // Results already in JSON form are used as they are; anything else is serialized with
        // Newtonsoft's JsonSerializer into a token.
        if (result is JToken)
        {
            json = (JToken)result;
        }
        else
        {
            var jsonSerializer = new JsonSerializer();
            var tokenWriter = new JTokenWriter();
            jsonSerializer.Serialize(tokenWriter, result);
            json = tokenWriter.Token;
        }

        ApiResult = json.ToString(Formatting.Indented);

        // The result is stored before this check, so a cancelled job still exposes what it
        // produced.
        if (CancellationPending)
        {
            throw new ServerCancelledException();
        }
    }

    private readonly ServiceHost _serviceInProc;
    private readonly Job _job;
    private readonly MSBinaryString _sessionID;

    private static ApiMethodRegistry _apiTypeInfo = new ApiMethodRegistry(typeof(ApiMethods));
    private string _apiResult;
}
