/*
 * Declares the profile edit mode, a process-wide holder for an Exchange autodiscover
 * implementation, and small interfaces for outbound security, sent-folder detection, testing and
 * Exchange lookups.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Rebex.Mail;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Utility;
using System.Management;
using RalviRio.Common.Types;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Data;
using RalviRio.Common.Database;
using Microsoft.Identity.Client;
using RalviRio.Common;

enum EditMode
{
	/// <summary>
	/// As the first member, None maps to zero and is the default value of any unassigned EditMode.
	/// </summary>
	None,
	/// <summary>
	/// add new
	/// </summary>
	New,
	/// <summary>
	/// modify existing
	/// </summary>
	Edit
}

static class ExchangeServiceHolder
{
	/// <summary>
	/// Being static and volatile, each thread reads the latest assigned implementation without
	/// locking; the field has no initializer, so it is null until assigned.
	/// </summary>
	public static volatile IExchangeAutoDiscover Intf;
}

interface IOutboundSecurity
{
	bool OutboundConnectionSecure { get; }
}

interface ISentFolderDetection
{
	bool DisableAutomaticDetectionOfSentFolders { get; set; }
	bool AutomaticDetectionOfSentFolders { get; }
	List<string> SentFolders { get; }
}

interface ITestable
{
	void Test();
}

interface IExchangeAutoDiscover
{
	string GetExchangeWebServiceUrl(string emailAddress, ExchangeCredentials credentials, System.Net.Security.RemoteCertificateValidationCallback remoteCertificateValidationCallback, bool enableScpLookup);
	string GetExchangeWebServiceUrlV2(string emailAddress, string urlTemplate);
	/// <summary>
	/// Follows the Try pattern: the bool reports success, and the out strings return the anchor and
	/// public folder mailboxes.
	/// </summary>
	bool TryGetPublicFolderHierarchyRouting(string emailAddress, ExchangeCredentials credentials, System.Net.Security.RemoteCertificateValidationCallback remoteCertificateValidationCallback, bool enableScpLookup, bool isMicrosoft365, string autoDiscoverDomainName, out string anchorMailbox, out string publicFolderMailbox);
	bool TryGetPublicFolderMailboxSmtpAddress(string publicFolderMailboxId, ExchangeCredentials credentials, System.Net.Security.RemoteCertificateValidationCallback remoteCertificateValidationCallback, bool enableScpLookup, bool isMicrosoft365, string autoDiscoverDomainName, out string publicFolderMailboxSmtpAddress);
}
