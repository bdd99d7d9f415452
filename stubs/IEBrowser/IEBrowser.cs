/*
 * Stand-in for the IStaySharp.WebBrowser library: a Windows Forms control hosting Internet Explorer (the WebBrowser
 * ActiveX control) with its own client site (IEBrowserSiteBase: IDocHostUIHandler, IOleClientSite, IDocHostShowUI,
 * IOleCommandTarget). Internet Explorer is Windows only; this control keeps the library's members and events and holds
 * a small document of its own (clear, write, close, images, all — what the message viewer scripts through late binding)
 * whose text it shows read-only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace IStaySharp.WebBrowser
{
    public delegate void BeforeNavigateEventHandler(object sender, BeforeNavigateEventArgs e);

    public delegate void DocumentCompleteEventHandler(object sender, DocumentCompleteEventArgs e);

    public class BeforeNavigateEventArgs : EventArgs
    {
        public BeforeNavigateEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public bool Cancel { get; set; }
    }

    public class DocumentCompleteEventArgs : EventArgs
    {
        public DocumentCompleteEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    [Flags]
    public enum DocHostUIFlag
    {
        DIALOG = 0x1,
        DISABLE_HELP_MENU = 0x2,
        NO3DBORDER = 0x4,
        SCROLL_NO = 0x8,
        DISABLE_SCRIPT_INACTIVE = 0x10,
        OPENNEWWIN = 0x20,
        DISABLE_OFFSCREEN = 0x40,
        FLAT_SCROLLBAR = 0x80,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DocHostUIInfo
    {
        public int cbSize;
        public DocHostUIFlag flags;
        public int doubleClick;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    public interface IDocHostUIHandler
    {
        int ShowContextMenu(uint dwID, ref POINT point, object commandTarget, object dispatchReserved);

        void GetHostInfo(ref DocHostUIInfo info);

        int TranslateUrl(int translate, string urlIn, out string urlOut);
    }

    public interface IOleClientSite
    {
    }

    public interface IDocHostShowUI
    {
    }

    public interface IOleCommandTarget
    {
    }

    /// <summary>
    /// The client site through which the browser asks its host (host info, URL translation, context menu).
    /// </summary>
    public class IEBrowserSiteBase : IDocHostUIHandler, IOleClientSite, IDocHostShowUI, IOleCommandTarget
    {
        public IEBrowserSiteBase(IEBrowser host)
        {
            Host = host;
        }

        public IEBrowser Host { get; }

        public virtual void GetHostInfo(ref DocHostUIInfo info)
        {
            info.cbSize = Marshal.SizeOf(typeof(DocHostUIInfo));
        }

        public virtual int TranslateUrl(int translate, string urlIn, out string urlOut)
        {
            urlOut = urlIn;
            return 1; // S_FALSE: not translated
        }

        public virtual int ShowContextMenu(uint dwID, ref POINT point, object commandTarget, object dispatchReserved)
        {
            return 1; // S_FALSE: the browser's own menu
        }
    }

    /// <summary>
    /// Internet Explorer's commands (OLECMDID) the viewer asks for.
    /// </summary>
    public enum Command
    {
        Print = 6,
        PrintPreview = 7,
        Copy = 12,
        SelectAll = 17,
    }

    /// <summary>
    /// How a command runs (OLECMDEXECOPT).
    /// </summary>
    public enum CommandOptions
    {
        DoDefault = 0,
        PromptUser = 1,
        DontPromptUser = 2,
    }

    public class IEBrowser : Control
    {
        // OLECMDF: the command is supported, and enabled
        private const int CommandSupported = 1;
        private const int CommandEnabled = 2;

        private readonly TextBox view = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
        private IEBrowserSiteBase site;
        private BrowserDocument document;

        public IEBrowser()
        {
            Controls.Add(view);
        }

        public event BeforeNavigateEventHandler BeforeNavigate;

        public event DocumentCompleteEventHandler DocumentComplete;

        /// <summary>
        /// The document shown (late bound as Internet Explorer's document is).
        /// </summary>
        public object Document
        {
            get { return document; }
        }

        protected virtual IEBrowserSiteBase CreateIEBrowserSiteBase()
        {
            return new IEBrowserSiteBase(this);
        }

        public void Navigate(string url)
        {
            if (site == null)
            {
                site = CreateIEBrowserSiteBase();
            }
            var before = new BeforeNavigateEventArgs(url);
            BeforeNavigate?.Invoke(this, before);
            if (before.Cancel)
            {
                return;
            }
            // only documents written through the document object can be shown
            document = new BrowserDocument(this);
            view.Text = string.Empty;
            DocumentComplete?.Invoke(this, new DocumentCompleteEventArgs(url));
        }

        internal void ShowDocumentText(string text)
        {
            view.Text = text;
        }

        /// <summary>
        /// Whether the command can run now (OLECMDF flags): Copy with text selected, Select all and printing always.
        /// </summary>
        public int QueryStatusWB(Command command)
        {
            switch (command)
            {
                case Command.Copy:
                    return CommandSupported | (view.SelectionLength > 0 ? CommandEnabled : 0);
                case Command.SelectAll:
                case Command.Print:
                case Command.PrintPreview:
                    return CommandSupported | CommandEnabled;
                default:
                    return 0;
            }
        }

        public void ExecWB(Command command, CommandOptions options)
        {
            switch (command)
            {
                case Command.Copy:
                    if (view.SelectionLength > 0)
                        Clipboard.SetText(view.SelectedText);
                    break;
                case Command.SelectAll:
                    view.SelectAll();
                    break;
                case Command.Print:
                case Command.PrintPreview:
                    ShowPrintPreviewDialog();
                    break;
            }
        }

        /// <summary>
        /// The print preview of the document's text.
        /// </summary>
        public void ShowPrintPreviewDialog()
        {
            string[] lines = view.Lines;
            int next = 0;
            using (var printDocument = new System.Drawing.Printing.PrintDocument())
            using (var font = new System.Drawing.Font("Courier New", 10f))
            using (var dialog = new PrintPreviewDialog { Document = printDocument })
            {
                printDocument.BeginPrint += (sender, e) => next = 0;
                printDocument.PrintPage += (sender, e) =>
                {
                    float y = e.MarginBounds.Top;
                    float lineHeight = font.GetHeight(e.Graphics);
                    while (next < lines.Length && y + lineHeight <= e.MarginBounds.Bottom)
                    {
                        e.Graphics.DrawString(lines[next++], font, System.Drawing.Brushes.Black, e.MarginBounds.Left, y);
                        y += lineHeight;
                    }
                    e.HasMorePages = next < lines.Length;
                };
                dialog.ShowDialog(FindForm());
            }
        }

        /// <summary>
        /// The part of the document object model the message viewer uses.
        /// </summary>
        public sealed class BrowserDocument
        {
            private readonly IEBrowser browser;
            private readonly StringBuilder html = new StringBuilder();

            internal BrowserDocument(IEBrowser browser)
            {
                this.browser = browser;
            }

            public ElementCollection images { get; private set; } = new ElementCollection(new List<object>());

            public ElementCollection all { get; private set; } = new ElementCollection(new List<object>());

            public void clear()
            {
                html.Clear();
            }

            public void write(string text)
            {
                html.Append(text);
            }

            public void close()
            {
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(html.ToString());
                browser.ShowDocumentText(HtmlAgilityPack.HtmlEntity.DeEntitize(doc.DocumentNode.InnerText ?? string.Empty).Trim());
            }
        }

        public sealed class ElementCollection
        {
            private readonly List<object> items;

            internal ElementCollection(List<object> items)
            {
                this.items = items;
            }

            public int length
            {
                get { return items.Count; }
            }

            public object item(int index)
            {
                return items[index];
            }
        }
    }
}
