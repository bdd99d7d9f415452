using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using RalviRio.Common.Dialogs;
using RalviRio.Common.MailUserAgents;
using RalviRio.Common.Progress;

/// <summary>
/// Thunderbird
/// </summary>
internal sealed class ThunderbirdMailUserAgent : MailUserAgentBase
{
	private string profile;
	private bool isDefaultProfile;

	#region // Construction and Destruction

	/// <summary>
	/// Initializes a new instance of the <see cref="ThunderbirdMailUserAgent"/> class.
	/// </summary>
	/// <param name="profile">Thunderbird's profile</param>
	public ThunderbirdMailUserAgent(string profile, bool isDefaultProfile)
		: base(new LocalMailClientConnector())
	{
		this.profile = profile;
		this.isDefaultProfile = isDefaultProfile;
	}

	#endregion

	/// <summary>
	/// Gets the user agents.
	/// </summary>
	/// <returns>
	/// An enumeration of MailUserAgentBase instances (one for each Thunderbird profile)
	/// </returns>
	public static IEnumerable<MailUserAgentBase> GetUserAgents()
	{
		List<MailUserAgentBase> ua = new List<MailUserAgentBase>();
		try
		{
			AddressList profiles = new AddressList();
			Dictionary<string, string> thunderbirdProfiles = ThunderbirdProfiles.GetThunderbirdProfiles();
			if (thunderbirdProfiles != null)
			{
				profiles.AddRange(thunderbirdProfiles.Keys);
			}
			profiles.Sort(StringComparison.CurrentCultureIgnoreCase);
			int indexOfDefaultProfile = profiles.IndexOf("default", StringComparison.Ordinal);
			if (indexOfDefaultProfile > 0)
			{
				profiles.RemoveAt(indexOfDefaultProfile);
				profiles.Insert(0, "default");
			}
			foreach (string profile in profiles)
			{
				ua.Add(new ThunderbirdMailUserAgent(profile, profile == "default"));
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("ThunderbirdMailUserAgent.GetUserAgents", ex);
		}
		return ua;
	}

	// -----------------------------------------------------------------------
	#region // MailUserAgentBase Members

	public override string GetDisplayName()
	{
		string displayName = base.GetDisplayName();
		if (!String.IsNullOrEmpty(this.profile))
		{
			displayName += " (" + this.profile + ")";
		}
		return displayName;
	}

	public override string GetShortDisplayName()
	{
		return "Thunderbird";
	}

	public override string GetInternalName()
	{
		return "Thunderbird" + "/" + this.profile;
	}

	// -----------------------------------------------------------------------
	#region // Open

	/// <summary>
	/// Gets a value indicating whether this <see cref="MailUserAgentBase"/> can open an 
	/// email message.
	/// </summary>
	/// <value><c>true</c> if this MUA can open messages, <c>false</c> otherwise.</value>
	public override bool CanOpen
	{
		get { return true; }
	}

	/// <summary>
	/// Opens a message.
	/// </summary>
	/// <param name="owner">owner window</param>
	/// <param name="path">path to an EML file</param>
	/// <param name="internalDate">the message's INTERNALDATE or <c>null</c> if undefined</param>
	public override void Open(IWin32Window owner, string path, DateTime? internalDate)
	{
		string clientExePath = this.GetClientExecutablePath();
		if (clientExePath == null)
		{
			this.ThrowAppNotFoundException();
		}

		String commandLine = "";
		if (!String.IsNullOrEmpty(this.profile))
		{
			commandLine = "-P " + QuoteArgument(this.profile) + " ";
		}
		commandLine += QuoteArgument(path);
		
		Process.Start(new ProcessStartInfo(clientExePath, commandLine));
	}

	/// <summary>
	/// Quotes a single command line argument so that embedded quotes cannot split it.
	/// </summary>
	private static string QuoteArgument(string value)
	{
		string escaped = Regex.Replace(value ?? "", @"(\\*)""", @"$1$1\""");
		escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
		return "\"" + escaped + "\"";
	}

	#endregion

	// -----------------------------------------------------------------------
	#region // Restore

	/// <summary>
	/// Gets a value indicating whether this <see cref="MailUserAgentBase"/> can restore an 
	/// email message.
	/// </summary>
	/// <value>
	/// <c>true</c> if this MUA can restore messages, <c>false</c> otherwise.
	/// </value>
	public override bool CanRestore
	{
		get { return true; }
	}

	/// <summary>
	/// Restores a message.
	/// </summary>
	/// <param name="owner">owner window</param>
	/// <param name="path">path to an EML file</param>
	/// <param name="internalDate">the message's INTERNALDATE or <c>null</c> if undefined</param>
	public override void Restore(IWin32Window owner, string path, DateTime? internalDate)
	{
		using (IMessageStore mbox = new MozillaMailbox(MailClientType.Thunderbird, TextNormalizer.Normalize(this.profile) ?? "default"))
		{
			FolderNode item = GenericFolderBrowserDialog.ShowDialog(owner, mbox.GetFolders(), SR.RestoreTitle, false);
			if (item != null && item.Key != null)
			{
				mbox.SelectFolder(item.Key);
				using (FileStream message = FileOpener.OpenRead(path))
				{
					ProgressDialog.Show(
						owner,
						SR.RestoreProgress,
						delegate
						{
							mbox.CreateMessage(message, internalDate);
						});
				}

				MessageDisplay.Information(owner, SR.RestoreSuccessful);
			}
		}
	}

	#endregion

	public override string GetClientExecutablePath()
	{
		try
		{
			foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
			{
				string productVersion = RegistryReader.GetStringValue(
					RegistryHive.LocalMachine,
					@"SOFTWARE\Mozilla\Mozilla Thunderbird",
					"CurrentVersion",
					view);
				if (productVersion != null)
				{
					string exePath = RegistryReader.GetStringValue(
						RegistryHive.LocalMachine,
						@"SOFTWARE\Mozilla\Mozilla Thunderbird\" + productVersion + @"\Main",
						"PathToExe",
						view);

					if (exePath != null && File.Exists(exePath))
						return exePath;
				}
			}
			return null;
		}
		catch
		{
			return null;
		}
	}

	#endregion
}
