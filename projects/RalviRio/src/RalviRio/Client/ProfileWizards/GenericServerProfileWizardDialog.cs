/*
 * Shows a modal choice of mail-import profile kinds and returns a new profile for the chosen kind,
 * or null. ShowDialogEx hides every option and then re-shows and stacks only the ones the current
 * user may use. Everyone gets two options. Admins get up to three more, and the CSV option is left
 * out in the service provider edition. The side panel is then filled with one button per
 * implementation guide, and each button opens help by its stored key. For two of the options, the
 * OK handler keeps the dialog open until a configuration check passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Client.ProfileWizards;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards
{
	public class GenericServerProfileWizardDialog : MSForm, IHelpTopicProvider
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private MSButton btnOK;
		private MSButton btnCancel;
		private PictureBox picture;
		private MSLabel lblTitle;
		private ResourceLocalizer localizer;
		private MSButton btnHelp;
		private RadioButton rdbMailboxSingle;
		private MSLabel lblMailboxSingle;
		private MSLabel lblMultiMailboxCsv;
		private RadioButton rdbMultiMailboxCsv;
		private MSLabel lblMailboxMultidrop;
		private RadioButton rdbMailboxMultidrop;
		private MSLabel lblMailboxSinglePop3;
		private RadioButton rdbMailboxSinglePop3;
		private Panel line;
		private MSLabel lblOnlineHelp;
		private Panel panel1;
		private MSLabel lblOnlineHelpHelpText;
		private Panel pnlImplementationGuides;
		private MSLabel lblMultiMailbox;
		private RadioButton rdbMultiMailbox;

		public GenericServerProfileWizardDialog()
		{
			InitializeComponent();
			// The localizer is created inside InitializeComponent, so it can only run after that
			// call.
			localizer.Execute(GetType().Assembly);

			picture.Image = IconLoader.Load( "GlobeDown", 48 );
		}

		public static Profile2 ShowDialogEx( IWin32Window owner )
		{
			using( GenericServerProfileWizardDialog frm = new GenericServerProfileWizardDialog() )
			{
				// Radio buttons and their description labels alternate here. The lookup below
				// finds an option's label at the option's index plus one, so new entries must keep
				// this pairing.
				Control[] optionControls =
				{
					frm.rdbMailboxSingle,
					frm.lblMailboxSingle,
					frm.rdbMailboxSinglePop3,
					frm.lblMailboxSinglePop3,
					frm.rdbMultiMailbox,
					frm.lblMultiMailbox,
					frm.rdbMultiMailboxCsv,
					frm.lblMultiMailboxCsv,
					frm.rdbMailboxMultidrop,
					frm.lblMailboxMultidrop,
				};

				foreach( Control ctl in optionControls )
				{
					ctl.Visible = false;
				}

				List<Control> shownControls = new List< Control >();
				shownControls.Add( frm.rdbMailboxSingle );
				shownControls.Add( frm.rdbMailboxSinglePop3 );
				if( ClientContext.Current.UserInfo.IsAdmin )
				{
					shownControls.Add( frm.rdbMultiMailbox );
					if( ClientContext.Current.ProductType != ProductType.ServiceProviderEdition )
					{
						shownControls.Add( frm.rdbMultiMailboxCsv );
					}
					shownControls.Add( frm.rdbMailboxMultidrop );
				}

				// Stacking starts at the first option's designer position. Each shown option's
				// label sits 20 scaled pixels below its radio button, and the next option follows
				// 46 scaled pixels lower. For example, with three options the radio buttons land
				// at top, top+46 and top+92.
				int top = frm.rdbMailboxSingle.Top;
				foreach( Control option in shownControls )
				{
					Control description = optionControls[ Array.IndexOf( optionControls, option ) + 1 ];

					option.Top = top;
					option.Visible = true;

					description.Top = top + DpiScaler.Apply(20);
					description.Visible = true;

					top += DpiScaler.Apply( 46 );
				}

				// wird bewusst am Ende gemacht, da hier die maximale Größe der Dialogelemente feststeht
				frm.InitializeImplementationGuides();

				// OK is set only by btnOK_Click. Cancel or closing the window ends up here and
				// yields null.
				if( frm.ShowDialog( owner ) != DialogResult.OK )
				{
					return null;
				}

				// Hidden radio buttons cannot be checked by the user, so only a shown option can
				// match. Each profile gets its own new RpcProfileAdapter over the current client
				// context.
				if( frm.rdbMailboxSingle.Checked )
				{
					return new ImapImportProfile( new RpcProfileAdapter( ClientContext.Current ) );
				}
				if ( frm.rdbMailboxSinglePop3.Checked )
				{
					 return new Pop3ImportProfile( new RpcProfileAdapter( ClientContext.Current ) );
				}
				if( frm.rdbMultiMailbox.Checked )
				{
					return new MultiMailboxImportProfile( new RpcProfileAdapter( ClientContext.Current ) );
				}
				if( frm.rdbMultiMailboxCsv.Checked )
				{
					return new ImapBatchImportProfile( new RpcProfileAdapter( ClientContext.Current ) );
				}
				if( frm.rdbMailboxMultidrop.Checked )
				{
					return new MultidropMailboxProfile( new RpcProfileAdapter( ClientContext.Current ) );
				}

				// Reached only when no radio button is checked.
				return null;
			}
		}

		private void btnHelp_Click( object sender, EventArgs e )
		{
			HelpService.ProcessHelpRequest( this );
		}

		#region IHelpTopicProvider Members

		/// <summary>
		/// Fixed topic id reported through IHelpTopicProvider.
		/// </summary>
		public string GetHelpTopicId()
		{
			return "arch_mailboxes";
		}

		#endregion
		private void InitializeImplementationGuides()
		{
			// Builds one button per pair from the IMAP guide list. The value becomes the caption
			// and the key goes into Tag, where ImplementationGuideButtonClick reads it. Each
			// button is as wide as the panel's client area.
			PropertyBag implementationGuidesPropSet = ImplementationGuideReader.LoadImplementationGuideListResource( ImplementationGuideReader.GuideListKind.Imap );
			List< GalleryButton > buttons = new List< GalleryButton >();

			foreach( KeyValuePair< string , string > guidesConfig in ImplementationGuideReader.ParseImplementationGuidePropertySet( implementationGuidesPropSet ) )
			{
				GalleryButton button = new GalleryButton();
				button.Image = IconLoader.Load( "GlobeDown" , 16 );
				button.Height = button.GetPreferredSize().Height;
				button.Width = pnlImplementationGuides.ClientSize.Width;

				button.Text = guidesConfig.Value;
				button.Tag = guidesConfig.Key;
				button.Click += ImplementationGuideButtonClick;
				buttons.Add( button );
			}

			// Auto-scroll is switched off and the scroll position reset before aligning, so the
			// new buttons are not offset by an earlier scroll. It is turned back on afterwards.
			pnlImplementationGuides.Controls.Clear();
			pnlImplementationGuides.AutoScroll = false;
			pnlImplementationGuides.AutoScrollPosition = Point.Empty;
			ImageListFactory.AlignControlsVertically( pnlImplementationGuides , buttons );
			pnlImplementationGuides.AutoScroll = true;
		}

		private void ImplementationGuideButtonClick( object sender , EventArgs e )
		{
			// Tag holds the guide key set in InitializeImplementationGuides.
			HelpService.ProcessHelpRequest( (sender as Control).Tag as string );
		}

		private void btnOK_Click( object sender , EventArgs e )
		{
			// For the multi-mailbox and multidrop options, the radio button's caption is passed to
			// a configuration check. If the check fails, DialogResult is left unset and the dialog
			// stays open.
			if( rdbMultiMailbox.Checked || rdbMailboxMultidrop.Checked )
			{
				string archiveJobGroupTypeName = rdbMultiMailbox.Checked
					? rdbMultiMailbox.Text
					: rdbMailboxMultidrop.Text;

				if( !UsersAndEmailAddressesConfiguration.CheckConfig( this , archiveJobGroupTypeName ) )
				{
					return;
				}
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container owns designer-created components such as the localizer, so it is
			// disposed only on an explicit Dispose.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnOK = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.picture = new System.Windows.Forms.PictureBox();
			this.lblTitle = new RalviRio.Controls.MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.rdbMailboxSingle = new System.Windows.Forms.RadioButton();
			this.lblMailboxSingle = new RalviRio.Controls.MSLabel();
			this.lblMultiMailboxCsv = new RalviRio.Controls.MSLabel();
			this.rdbMultiMailboxCsv = new System.Windows.Forms.RadioButton();
			this.lblMailboxMultidrop = new RalviRio.Controls.MSLabel();
			this.rdbMailboxMultidrop = new System.Windows.Forms.RadioButton();
			this.lblMailboxSinglePop3 = new RalviRio.Controls.MSLabel();
			this.rdbMailboxSinglePop3 = new System.Windows.Forms.RadioButton();
			this.line = new System.Windows.Forms.Panel();
			this.lblOnlineHelp = new RalviRio.Controls.MSLabel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlImplementationGuides = new System.Windows.Forms.Panel();
			this.lblOnlineHelpHelpText = new RalviRio.Controls.MSLabel();
			this.lblMultiMailbox = new RalviRio.Controls.MSLabel();
			this.rdbMultiMailbox = new System.Windows.Forms.RadioButton();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(216, 322);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(302, 322);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 6;
			// 
			// picture
			// 
			this.picture.Location = new System.Drawing.Point(13, 13);
			this.picture.Name = "picture";
			this.localizer.SetPropertyName(this.picture, "");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Size = new System.Drawing.Size(48, 48);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 13;
			this.picture.TabStop = false;
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(81, 18);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "");
			this.localizer.SetResourceName(this.lblTitle, "Title");
			this.lblTitle.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
			this.lblTitle.Size = new System.Drawing.Size(79, 22);
			this.lblTitle.TabIndex = 14;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "GenericServerProfileWizardDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp.Location = new System.Drawing.Point(388, 322);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 7;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// rdbMailboxSingle
			// 
			this.rdbMailboxSingle.AutoSize = true;
			this.rdbMailboxSingle.Checked = true;
			this.rdbMailboxSingle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbMailboxSingle.Location = new System.Drawing.Point(85, 70);
			this.rdbMailboxSingle.Name = "rdbMailboxSingle";
			this.localizer.SetPropertyName(this.rdbMailboxSingle, "");
			this.localizer.SetResourceName(this.rdbMailboxSingle, "MailboxSingle");
			this.rdbMailboxSingle.Size = new System.Drawing.Size(121, 17);
			this.rdbMailboxSingle.TabIndex = 0;
			this.rdbMailboxSingle.TabStop = true;
			// 
			// lblMailboxSingle
			// 
			this.lblMailboxSingle.AutoSize = true;
			this.lblMailboxSingle.Location = new System.Drawing.Point(114, 90);
			this.lblMailboxSingle.Name = "lblMailboxSingle";
			this.localizer.SetPropertyName(this.lblMailboxSingle, "");
			this.localizer.SetResourceName(this.lblMailboxSingle, "MailboxSingleDesc");
			this.lblMailboxSingle.Size = new System.Drawing.Size(110, 13);
			this.lblMailboxSingle.TabIndex = 20;
			// 
			// lblMultiMailboxCsv
			// 
			this.lblMultiMailboxCsv.AutoSize = true;
			this.lblMultiMailboxCsv.Location = new System.Drawing.Point(114, 226);
			this.lblMultiMailboxCsv.Name = "lblMultiMailboxCsv";
			this.localizer.SetPropertyName(this.lblMultiMailboxCsv, "");
			this.localizer.SetResourceName(this.lblMultiMailboxCsv, "MultiMailboxCsvDesc");
			this.lblMultiMailboxCsv.Size = new System.Drawing.Size(122, 13);
			this.lblMultiMailboxCsv.TabIndex = 22;
			// 
			// rdbMultiMailboxCsv
			// 
			this.rdbMultiMailboxCsv.AutoSize = true;
			this.rdbMultiMailboxCsv.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbMultiMailboxCsv.Location = new System.Drawing.Point(85, 206);
			this.rdbMultiMailboxCsv.Name = "rdbMultiMailboxCsv";
			this.localizer.SetPropertyName(this.rdbMultiMailboxCsv, "");
			this.localizer.SetResourceName(this.rdbMultiMailboxCsv, "MultiMailboxCsv");
			this.rdbMultiMailboxCsv.Size = new System.Drawing.Size(135, 17);
			this.rdbMultiMailboxCsv.TabIndex = 3;
			// 
			// lblMailboxMultidrop
			// 
			this.lblMailboxMultidrop.AutoSize = true;
			this.lblMailboxMultidrop.Location = new System.Drawing.Point(114, 272);
			this.lblMailboxMultidrop.Name = "lblMailboxMultidrop";
			this.localizer.SetPropertyName(this.lblMailboxMultidrop, "");
			this.localizer.SetResourceName(this.lblMailboxMultidrop, "MailboxMultidropDesc");
			this.lblMailboxMultidrop.Size = new System.Drawing.Size(126, 13);
			this.lblMailboxMultidrop.TabIndex = 24;
			// 
			// rdbMailboxMultidrop
			// 
			this.rdbMailboxMultidrop.AutoSize = true;
			this.rdbMailboxMultidrop.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbMailboxMultidrop.Location = new System.Drawing.Point(85, 252);
			this.rdbMailboxMultidrop.Name = "rdbMailboxMultidrop";
			this.localizer.SetPropertyName(this.rdbMailboxMultidrop, "");
			this.localizer.SetResourceName(this.rdbMailboxMultidrop, "MailboxMultidrop");
			this.rdbMailboxMultidrop.Size = new System.Drawing.Size(141, 17);
			this.rdbMailboxMultidrop.TabIndex = 4;
			// 
			// lblMailboxSinglePop3
			// 
			this.lblMailboxSinglePop3.AutoSize = true;
			this.lblMailboxSinglePop3.Location = new System.Drawing.Point(114, 136);
			this.lblMailboxSinglePop3.Name = "lblMailboxSinglePop3";
			this.localizer.SetPropertyName(this.lblMailboxSinglePop3, "");
			this.localizer.SetResourceName(this.lblMailboxSinglePop3, "MailboxSinglePop3Desc");
			this.lblMailboxSinglePop3.Size = new System.Drawing.Size(134, 13);
			this.lblMailboxSinglePop3.TabIndex = 26;
			// 
			// rdbMailboxSinglePop3
			// 
			this.rdbMailboxSinglePop3.AutoSize = true;
			this.rdbMailboxSinglePop3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbMailboxSinglePop3.Location = new System.Drawing.Point(85, 116);
			this.rdbMailboxSinglePop3.Name = "rdbMailboxSinglePop3";
			this.localizer.SetPropertyName(this.rdbMailboxSinglePop3, "");
			this.localizer.SetResourceName(this.rdbMailboxSinglePop3, "MailboxSinglePop3");
			this.rdbMailboxSinglePop3.Size = new System.Drawing.Size(149, 17);
			this.rdbMailboxSinglePop3.TabIndex = 1;
			// 
			// line
			// 
			this.line.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.line.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.line.Location = new System.Drawing.Point(486, 13);
			this.line.Name = "line";
			this.localizer.SetPropertyName(this.line, "");
			this.localizer.SetResourceName(this.line, "");
			this.line.Size = new System.Drawing.Size(4, 332);
			this.line.TabIndex = 27;
			// 
			// lblOnlineHelp
			// 
			this.lblOnlineHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblOnlineHelp.BackColor = System.Drawing.Color.Gainsboro;
			this.lblOnlineHelp.Location = new System.Drawing.Point(496, 13);
			this.lblOnlineHelp.Name = "lblOnlineHelp";
			this.localizer.SetPropertyName(this.lblOnlineHelp, "");
			this.localizer.SetResourceName(this.lblOnlineHelp, "OnlineHelp");
			this.lblOnlineHelp.Size = new System.Drawing.Size(265, 22);
			this.lblOnlineHelp.TabIndex = 51;
			this.lblOnlineHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.pnlImplementationGuides);
			this.panel1.Controls.Add(this.lblOnlineHelpHelpText);
			this.panel1.Location = new System.Drawing.Point(496, 38);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new System.Windows.Forms.Padding(8);
			this.localizer.SetPropertyName(this.panel1, "");
			this.localizer.SetResourceName(this.panel1, "");
			this.panel1.Size = new System.Drawing.Size(265, 307);
			this.panel1.TabIndex = 8;
			// 
			// pnlImplementationGuides
			// 
			this.pnlImplementationGuides.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlImplementationGuides.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlImplementationGuides.Location = new System.Drawing.Point(8, 51);
			this.pnlImplementationGuides.Name = "pnlImplementationGuides";
			this.localizer.SetPropertyName(this.pnlImplementationGuides, "");
			this.localizer.SetResourceName(this.pnlImplementationGuides, "");
			this.pnlImplementationGuides.Size = new System.Drawing.Size(247, 243);
			this.pnlImplementationGuides.TabIndex = 0;
			// 
			// lblOnlineHelpHelpText
			// 
			this.lblOnlineHelpHelpText.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblOnlineHelpHelpText.Location = new System.Drawing.Point(8, 8);
			this.lblOnlineHelpHelpText.Name = "lblOnlineHelpHelpText";
			this.localizer.SetPropertyName(this.lblOnlineHelpHelpText, "");
			this.localizer.SetResourceName(this.lblOnlineHelpHelpText, "OnlineHelpHelpText");
			this.lblOnlineHelpHelpText.Size = new System.Drawing.Size(247, 40);
			this.lblOnlineHelpHelpText.TabIndex = 0;
			// 
			// lblMultiMailbox
			// 
			this.lblMultiMailbox.AutoSize = true;
			this.lblMultiMailbox.Location = new System.Drawing.Point(114, 182);
			this.lblMultiMailbox.Name = "lblMultiMailbox";
			this.localizer.SetPropertyName(this.lblMultiMailbox, "");
			this.localizer.SetResourceName(this.lblMultiMailbox, "MultiMailboxDesc");
			this.lblMultiMailbox.Size = new System.Drawing.Size(104, 13);
			this.lblMultiMailbox.TabIndex = 54;
			// 
			// rdbMultiMailbox
			// 
			this.rdbMultiMailbox.AutoSize = true;
			this.rdbMultiMailbox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbMultiMailbox.Location = new System.Drawing.Point(85, 162);
			this.rdbMultiMailbox.Name = "rdbMultiMailbox";
			this.localizer.SetPropertyName(this.rdbMultiMailbox, "");
			this.localizer.SetResourceName(this.rdbMultiMailbox, "MultiMailbox");
			this.rdbMultiMailbox.Size = new System.Drawing.Size(115, 17);
			this.rdbMultiMailbox.TabIndex = 2;
			// 
			// GenericServerProfileWizardDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(774, 358);
			this.Controls.Add(this.lblMultiMailbox);
			this.Controls.Add(this.rdbMultiMailbox);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.lblOnlineHelp);
			this.Controls.Add(this.line);
			this.Controls.Add(this.lblMailboxSinglePop3);
			this.Controls.Add(this.rdbMailboxSinglePop3);
			this.Controls.Add(this.lblMailboxMultidrop);
			this.Controls.Add(this.rdbMailboxMultidrop);
			this.Controls.Add(this.lblMultiMailboxCsv);
			this.Controls.Add(this.rdbMultiMailboxCsv);
			this.Controls.Add(this.lblMailboxSingle);
			this.Controls.Add(this.rdbMailboxSingle);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picture);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GenericServerProfileWizardDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "Title");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
