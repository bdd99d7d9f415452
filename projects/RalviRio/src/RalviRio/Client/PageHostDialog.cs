using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Client;

/// <summary>
/// Represents the host for embedded pages as a dialog.
/// </summary>
public class PageHostDialog : MSForm, IPageHost
{
    //
    // Fields
    //
    private IPageHost _originalPageHost;
    private Control _control;
    private IContainer components;

    //
    // Constructors
    //

    /// <summary>
    /// Initializes a new instance of the <see cref="PageHostDialog"/> class.
    /// </summary>
    public PageHostDialog()
    {
        InitializeComponent();
    }

    //
    // Methods
    //

    /// <summary>
    /// Show a page as a modal dialog.
    /// </summary>
    /// <param name="owner">The owner window of the page host dialog.</param>
    /// <param name="originalPageHost">The original host window of the page.</param>
    /// <param name="pageType">The type of the page.</param>
    /// <param name="title">The title of the page host dialog.</param>
    /// <param name="size">The size of the page host dialog in pixels.</param>
    /// <param name="args">Arguments to pass to <see cref="IPage"/> and <see cref="IPage2"/>.</param>
    public static void ShowDialog(IWin32Window? owner, IPageHost? originalPageHost, Type pageType, string title, Size? size = null, params object?[] args)
    {
        using (var form = new PageHostDialog())
        {
            if (size != null)
            {
                form.Size = size.Value;
            }

            form.Text = title;

            form._originalPageHost = originalPageHost!;
            var control = (Control)Activator.CreateInstance(pageType)!;
            var page1 = control as IPage;
            var page2 = control as IPage2;

            if (originalPageHost is null && (page2 is null || !FlagsHelper.IsSet(page2.Options, PageOptions.HostOptional)))
            {
                throw new ArgumentNullException(nameof(originalPageHost));
            }

            if (page1 != null && originalPageHost != null)
            {
                page1.Host = form;
            }

            if (page2 != null)
            {
                page2.Initialize(args!);
            }
            else
            {
                if (args.Length > 0)
                {
                    throw new InvalidOperationException("Control does not support IPage2, but args are specified.");
                }

                page1!.Initialize();
            }

            control.Location = Point.Empty;
            control.Size = form.ClientRectangle.Size;
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form._control = control; // MUST happen after Controls.Add is called

            form.ShowDialog(owner);
        }
    }

    //
    // IPageHost
    //

    void IPageHost.RefreshFolders() => _originalPageHost.RefreshFolders();
    void IPageHost.SelectFolder(string folderPath) => _originalPageHost.SelectFolder(folderPath);
    void IPageHost.Restart(string? fileName, string? arguments) { }
    void IPageHost.RunWorker(ProfileWorker worker, long? profileID) => _originalPageHost.RunWorker(worker, profileID);
    void IPageHost.RunTemporaryExportProfile(ExportProfile profile) => _originalPageHost.RunTemporaryExportProfile(profile);
    void IPageHost.RegisterRunningServerWorker(MSBinaryString serverWorkerID, long? profileID) => _originalPageHost.RegisterRunningServerWorker(serverWorkerID, profileID);
    void IPageHost.PostProcessProfileStatusList(ProfileStatus[]? profileStatusList) => _originalPageHost.PostProcessProfileStatusList(profileStatusList);
    bool IPageHost.OpenPage(WellKnownPage page) => false;
    bool IPageHost.OpenPage(WellKnownPage page, object?[]? overrideArgs) => false;
    bool IPageHost.ExpandAll(WellKnownPage page) => false;
    bool IPageHost.IsPageAvailable(WellKnownPage page) => false;
    void IPageHost.SetStatusBarText(string? text) { }
    MessageSearchCriteria IPageHost.SearchResultFolderCriteria
    {
        get => null!;
        set { }
    }

    InternetCache2 IPageHost.InternetCache => _originalPageHost.InternetCache;

    IEnumerable<IExportWizard>? IPageHost.EnumExportWizards() => _originalPageHost.EnumExportWizards();

    //
    // Events
    //
    private void PageHostDialog_FormClosing(object? sender, FormClosingEventArgs e)
    {
        if (_control is IPage2 page && !page.CloseQuery())
        {
            e.Cancel = true;
        }
    }

    private void PageHostDialog_Shown(object? sender, EventArgs e)
    {
        if (_control is IPage2 page)
        {
            page.InitializedAndShown();
        }
    }

    //
    // Dispose
    //
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    //
    // Designer
    //

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.AutoScaleDimensions = new SizeF(96f, 96f);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.ClientSize = new Size(734, 612);
        this.MinimizeBox = false;
        this.Name = "PageHostDialog";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "PageHostDialog";
        Shown += new EventHandler(PageHostDialog_Shown);
        FormClosing += new FormClosingEventHandler(PageHostDialog_FormClosing);
        this.ResumeLayout(false);
    }
}
