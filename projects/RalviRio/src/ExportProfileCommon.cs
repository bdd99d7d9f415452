using System.CodeDom;
using System.CodeDom.Compiler;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using Rebex.Mail;
using RalviRio.Common;
using Rebex.Net;
using RalviRio.Common.Utility;
using Microsoft.Exchange.WebServices.Data;
using static RalviRio.Common.Database.FastRpcClient;

public interface IExportWizard
{
	/// <summary>
	/// Runs the wizard to create a new export profile.
	/// </summary>
	/// <param name="owner">The window that owns the wizard dialog.</param>
	/// <param name="showEditor">Receives a flag indicating whether the new profile should be displayed for editing afterwards.</param>
	/// <returns>The newly created profile, or null if the wizard was cancelled.</returns>
	Profile2 Run(IWin32Window owner, out bool showEditor);

	/// <summary>
	/// Returns the name of the image to use for the export mode.
	/// </summary>
	/// <returns>An image name.</returns>
	string GetImageKey();

	/// <summary>
	/// Returns the name to be displayed in the list of available export modes.
	/// </summary>
	/// <returns>A string.</returns>
	string GetDisplayName();
}

interface IWorker
{
	void StartWorker();
	void CancelWorker();
	bool IsRunning { get; }
	int ProgressPercentage { get; }
	long? ProfileID { get; }
	void Highlight(bool highlight);
	void PostProcessProfileStatusList(ProfileStatus[] profileStatusList);
}

interface IWorkerListener
{
	void NotifyWorkerCompleted();
	void NotifyProgressChanged();
	void Highlight(IWorker worker);
}

interface IWorkerCompletionListener
{
	void NotifyWorkerCompleted();
}
