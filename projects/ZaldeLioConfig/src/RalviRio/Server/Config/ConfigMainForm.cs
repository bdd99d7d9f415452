/*
 * The main window puts each page passed in on a tab of its own and is the host those pages call
 * back into. Pages report edits through ConfigModified, which sets a ConfigStatus flag.
 * SaveChanges clears that flag after saving the server configuration.
 */
namespace RalviRio.Server.Config;

using System;
using System.ServiceProcess;
using System.Windows.Forms;

using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Core;

/// <summary>
/// The configuration program's window: hosts the configuration pages and gives them the server's product key,
/// service state and configuration.
/// </summary>
public class ConfigMainForm : MSForm, IConfigPageHost
{
	private readonly TabControl tabPages = new TabControl();
	private string? productKey;

	public ConfigMainForm( params IConfigPage[] pages )
	{
		this.Text = UI.ConfigMainForm_Title1;
		this.ClientSize = new System.Drawing.Size( 660, 600 );
		this.tabPages.Dock = DockStyle.Fill;
		this.Controls.Add( this.tabPages );

		foreach ( var page in pages )
		{
			// A page that is not a Control makes this cast throw InvalidCastException.
			var control = (Control)page;
			control.Dock = DockStyle.Fill;
			var tabPage = new TabPage( control.Name );
			tabPage.Controls.Add( control );
			this.tabPages.TabPages.Add( tabPage );
			// Host is set before Initialize, so a page can already reach the host while it
			// initializes.
			page.Host = this;
			page.Initialize();
		}
	}

	public void ConfigModified()
	{
		this.ConfigStatus |= ConfigStatus.ConfigModified;
	}

	public string ProductKey
	{
		// This is null until RefreshProductKey finds an existing license, despite the non-nullable
		// type.
		get { return this.productKey!; }
	}

	public void RefreshProductKey()
	{
		var license = LicenseFile.GetProductSpecificLicenseInfo( ProductType.Server );
		this.productKey = license.Exists ? license.ProductKey : null;
	}

	public event EventHandler? ServiceIsRunning;

	public event EventHandler? ServiceIsStopped;

	public ServiceControllerStatus? GetServiceStatus()
	{
		try
		{
			using ( var service = new ServiceController( ProductInfo.GetServerServiceName() ) )
			{
				return service.Status;
			}
		}
		catch ( Exception ex ) when ( ex is InvalidOperationException || ex is NotImplementedException )
		{
			// ServiceController reports a service that is not installed by throwing
			// InvalidOperationException, which ends here as null.
			return null;
		}
	}

	public ConfigStatus ConfigStatus { get; set; }

	public void SaveChanges()
	{
		ServerConfiguration.Instance.Save();
		this.ConfigStatus &= ~ConfigStatus.ConfigModified;
	}
}
