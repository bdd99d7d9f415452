/*
 * Shows one archived message in a modal window whose whole client area is a MessageInspector. The
 * static ShowDialog first refuses an administrator whose preview of the message is blocked. It
 * then creates the dialog, stores the caller's page host, opens the message, and disposes the
 * inspector once the window closes. As IMessageListView, the dialog closes itself when the message
 * is deleted, and it hands folder navigation back to the stored page host.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Modules;
using RalviRio.Common.Types;

namespace RalviRio.Client
{
	public class MessageInspectorDialog : RalviRio.Controls.MSForm, IMessageListView
	{
		#region Fields

		private IPageHost _originalPageHost;
		private MessageInspector _inspector;
		private System.ComponentModel.IContainer components;

		#endregion Fields

		#region Constructors and Destructors

		public MessageInspectorDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion Constructors and Destructors

		#region Properties

		public InternetCache2 InternetCache
		{
			get { return _originalPageHost.InternetCache; }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Throws ServerAccessDeniedException before any window exists when the user is an admin
		/// and the server reports the message as preview-blocked; non-admins skip that server call
		/// entirely.
		/// </summary>
		public static void ShowDialog(IWin32Window owner, IPageHost originalPageHost, int gid, long mid)
		{
			if (ClientContext.Current.UserInfo.IsAdmin && ClientContext.Current.Intf.MessageIsAdminPreviewBlocked(gid, mid))
			{
				throw new ServerAccessDeniedException("Access denied.");
			}

			using (MessageInspectorDialog dialog = new MessageInspectorDialog())
			{
				// Must be set before Initialize and before the window shows, because InternetCache
				// and OpenFolderAndSelectMail read it.
				dialog._originalPageHost = originalPageHost;
				dialog.Initialize(gid, mid);
				try
				{
					dialog.ShowDialog(owner);
				}
				finally
				{
					// Runs even when ShowDialog throws, so the inspector is disposed before the
					// using block disposes the form.
					dialog.Uninitialize();
				}
			}
		}

		private void Initialize(int gid, long mid)
		{
			// The caption joins gid and mid with a colon, so gid 3 and mid 42 give 3:42.
			this.Text = gid.ToString() + ":" + mid.ToString();
			_inspector = new MessageInspector(this);
			_inspector.Open(gid, mid, false);
			_inspector.Dock = DockStyle.Fill;
			this.Controls.Add(_inspector);
		}

		private void Uninitialize()
		{
			DisposeHelper.DisposeAndNull(ref _inspector);
		}

		public void NotifyMessageDeleted(int gid, long mid)
		{
			Close();
		}

		public void OpenFolderAndSelectMail(ArchivedMessage msg)
		{
			_originalPageHost.SelectFolder(msg.ArchiveInfo.Folder);
		}

		public void ShowRetentionDetails(MessageArchiveInfo archiveInfo)
		{
			RetentionPolicy rentInfo;
			RetentionPolicy autoInfo;
			RetentionPolicy delInfos;
			ClientContext.Current.Intf.RetentionPoliciesGetRetentionDetails(archiveInfo.Gid, archiveInfo.Mid, out rentInfo, out autoInfo, out delInfos);
			AdminTools.MessageRetentionDetailsDialog.ShowDialog(this, rentInfo, autoInfo, delInfos, archiveInfo);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(734, 512);
			this.MinimizeBox = false;
			this.Name = "MessageInspectorDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "MessageInspectorDialog";
			this.ResumeLayout(false);
		}

		#endregion Methods
    }
}
