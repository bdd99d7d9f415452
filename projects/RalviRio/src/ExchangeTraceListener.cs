/*
 * A single shared trace sink for the EWS Managed API services. It forwards each trace type and
 * message to the info log.
 */
using Microsoft.Exchange.WebServices.Data;
using RalviRio;
using RalviRio.Core;

internal sealed class ExchangeTraceListener : ITraceListener
{
	public static readonly ExchangeTraceListener Instance = new ExchangeTraceListener();

	private ExchangeTraceListener()
	{
	}

	public void Trace(string traceType, string traceMessage)
	{
		Logger.Info("ExchangeAutodiscover $ $", traceType, traceMessage);
	}
}
