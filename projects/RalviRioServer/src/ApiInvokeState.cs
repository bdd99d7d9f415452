using System;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

/// <summary>
/// One management API call that the archive service runs for a terminal (ISessionHost.ApiInvoke): the method, its
/// call context, the session to run it in and its result. RunInSessionAndSucceed runs the method in that session on
/// a background thread and completes the call's status, so the terminal loop sees it end; an error is passed on.
/// </summary>
internal sealed class ApiInvokeState
{
	public ServiceHost authenticator;
	public ApiMethodInfo methodInfo;
	public ApiCallContext apiCallContext;
	public object result;
	public RemoteClientInfo remoteInfoForBackgroundExec;
	public MSBinaryString sessionIDForBackgroundExec;

	public void RunInSessionAndSucceed()
	{
		try
		{
			using (CancellationGuard.Attach(apiCallContext))
			{
				authenticator.SessionInvoke(remoteInfoForBackgroundExec, sessionIDForBackgroundExec, session =>
				{
					result = methodInfo.Invoke(apiCallContext, session);
				});
			}
			apiCallContext.SetStatusSucceeded(result);
		}
		catch (ServerCancelledException)
		{
			apiCallContext.SetStatusCancelled();
			throw;
		}
		catch (Exception ex)
		{
			apiCallContext.SetStatusFailed(ex);
			throw;
		}
	}
}
