using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IStaySharp.WebBrowser;
using RalviRio.Common.Types;

namespace RalviRio.Common.Modules {
	/// <summary>
	/// Eine herunter gerüstete Version der Microsoft WebBrowser-Klasse.
	/// </summary>
	internal sealed class MessageInspectorBodyHtmlViewer : IEBrowser {
		/// <summary>
		/// Erzeugt ein neues SafeHtmlViewer-Steuerelement.
		/// </summary>
		public MessageInspectorBodyHtmlViewer()
			: base() {
			this.BeforeNavigate += new BeforeNavigateEventHandler(SafeHtmlViewer_BeforeNavigate);
			this.DocumentComplete += new DocumentCompleteEventHandler(SafeHtmlViewer_DocumentComplete);
		}

		/// <summary>
		/// The viewer's host needs to know about this event because everything seems to
		/// be running directly on the requesting thread.
		/// </summary>
		public class TranslateImageSrcEventArgs : EventArgs {
			private string src;
			private bool srcChanged;

			public TranslateImageSrcEventArgs() {
			}

			public string Src {
				get { return src; }
				set {
					src = value;
					srcChanged = true;
				}
			}

			/// <summary>
			/// can be overwritten to prohibit the src change from being applied
			/// </summary>
			public bool SrcChanged {
				get { return srcChanged; }
				set { srcChanged = value; }
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (documentHtmlToSetOnLoad != null) {
					HtmlDocument disposable = documentHtmlToSetOnLoad;
					documentHtmlToSetOnLoad = null;
					if (disposable != null) {
						disposable.Dispose();
					}
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Cancels every navigation except to "about:blank" and raises CustomNavigate instead.
		/// </summary>
		private void SafeHtmlViewer_BeforeNavigate(object sender, BeforeNavigateEventArgs e) {
			if (e.Url == "about:blank") {
				return;
			}

			e.Cancel = true;

			CustomNavigateEventArgs ce = new CustomNavigateEventArgs();
			ce.Url = e.Url;
			OnCustomNavigate(ce);
		}

		protected override IEBrowserSiteBase CreateIEBrowserSiteBase() {
			return new SafeHtmlViewerSite(this);
		}

		/// <summary>
		/// false by default, set to true before setting text.
		/// </summary>
		public bool EnableImages {
			get { return enableImages; }
			set { enableImages = value; }
		}

		private bool enableImages = false;

		/// <summary>
		/// This disposable content in UTF16/Unicode will be set via DOM API after the
		/// HTML viewer has been loaded. This is necessary because the .NET WebBrowser has been
		/// designed around a different embedding model than the COM interface exposes.
		///
		/// Uses document.write and document.clear().
		///
		/// </summary>
		public void SetDocumentHtml(HtmlDocument htmlDisposable) {
			if (documentHtmlToSetOnLoad != null) {
				HtmlDocument old = documentHtmlToSetOnLoad;
				documentHtmlToSetOnLoad = null;
				if (old != null) {
					old.Dispose();
				}
			}

			documentHtmlToSetOnLoad = htmlDisposable;
			Navigate("about:blank");
		}

		private volatile HtmlDocument documentHtmlToSetOnLoad;

		/// <summary>
		/// Wird ausgelöst, nachdem das Dokument abgeschlossen wurde.
		/// </summary>
		private void SafeHtmlViewer_DocumentComplete(object sender, DocumentCompleteEventArgs e) {
			if (documentHtmlToSetOnLoad != null) {
				HtmlDocument toLoad = documentHtmlToSetOnLoad;

				object document = Document;
				if (document == null) {
					MessageDisplay.Error(this, "Internet Explorer HTML viewer: Unable to load HTML.");
					return;
				}

				ComHelper.ComInvoke(document, "clear", new object[0]);

				char[] buf = new char[4096];
				using (TextReader reader = toLoad.OpenRead()) {
					int r2;
					while ((r2 = reader.Read(buf, 0, buf.Length)) != 0) {
						ComHelper.ComInvoke(document, "write", new object[] { new string(buf, 0, r2) });
					}
				}

				if (enableImages) {
					TranslateImageSrcEventArgs e2 = new TranslateImageSrcEventArgs();

					object images = ComHelper.ComGet(document, "images");
					int length1 = (int)ComHelper.ComGet(images, "length");
					for (int iImage = 0; iImage < length1; iImage++) {
						object image = ComHelper.ComInvoke(images, "item", new object[] { iImage });
						e2.Src = (string)ComHelper.ComGet(image, "src");
						if (e2.Src != null) {
							e2.SrcChanged = false;
							OnTranslateImageSrc(e2);
							if (e2.SrcChanged) {
								ComHelper.ComSet(image, "src", e2.Src);
							}
						}
					}

					object allElements = ComHelper.ComGet(document, "all");
					int length2 = (int)ComHelper.ComGet(allElements, "length");
					for (int iElement = 0; iElement < length2; iElement++) {
						object element = ComHelper.ComInvoke(allElements, "item", new object[] { iElement });

						object o = ComHelper.ComInvoke(element, "getAttribute", new object[] { "background", 0 });
						if (o != null && o != DBNull.Value) {
							e2.Src = o.ToString();
							if (e2.Src != null) {
								e2.SrcChanged = false;
								OnTranslateImageSrc(e2);
								if (e2.SrcChanged) {
									ComHelper.ComInvoke(element, "setAttribute", new object[] { "background", e2.Src, 0 });
								}
							}
						}

						o = ComHelper.ComInvoke(element, "getAttribute", new object[] { "target" });
						if (o != null && o != DBNull.Value) {
							ComHelper.ComInvoke(element, "removeAttribute", new object[] { "target" });
						}
					}
				}

				ComHelper.ComInvoke(document, "close", new object[0]);
			}
		}

		/// <summary>
		/// Wird ausgelöst, wenn eine TranslateImageSrc-Ereignis ausgelöst wird.
		/// </summary>
		public event EventHandler<TranslateImageSrcEventArgs> TranslateImageSrc {
			add {
				EventHandler<TranslateImageSrcEventArgs> handler = translateImageSrc;
				EventHandler<TranslateImageSrcEventArgs> comparison;
				do {
					comparison = handler;
					EventHandler<TranslateImageSrcEventArgs> value2 = (EventHandler<TranslateImageSrcEventArgs>)Delegate.Combine(comparison, value);
					handler = Interlocked.CompareExchange(ref translateImageSrc, value2, comparison);
				} while (handler != comparison);
			}

			remove {
				EventHandler<TranslateImageSrcEventArgs> handler = translateImageSrc;
				EventHandler<TranslateImageSrcEventArgs> comparison;
				do {
					comparison = handler;
					EventHandler<TranslateImageSrcEventArgs> value2 = (EventHandler<TranslateImageSrcEventArgs>)Delegate.Remove(comparison, value);
					handler = Interlocked.CompareExchange(ref translateImageSrc, value2, comparison);
				} while (handler != comparison);
			}
		}

		private EventHandler<TranslateImageSrcEventArgs> translateImageSrc;

		/// <summary>
		/// Raises the TranslateImageSrc event.
		/// </summary>
		/// <param name="e">A TranslateImageSrcEventArgs that contains the event data.</param>
		protected void OnTranslateImageSrc(TranslateImageSrcEventArgs e) {
			EventHandler<TranslateImageSrcEventArgs> handler = translateImageSrc;
			if (handler != null) {
				handler(this, e);
			}
		}

		public class CustomNavigateEventArgs : EventArgs {
			private string url;

			public CustomNavigateEventArgs() {
			}

			public string Url {
				get { return url; }
				set { url = value; }
			}
		}

		/// <summary>
		/// Wird ausgelöst, wenn ein benutzerdefiniertes Navigations-Ereignis ausgelöst wird.
		/// </summary>
		public event EventHandler<CustomNavigateEventArgs> CustomNavigate {
			add {
				EventHandler<CustomNavigateEventArgs> handler = customNavigate;
				EventHandler<CustomNavigateEventArgs> comparison;
				do {
					comparison = handler;
					EventHandler<CustomNavigateEventArgs> value2 = (EventHandler<CustomNavigateEventArgs>)Delegate.Combine(comparison, value);
					handler = Interlocked.CompareExchange(ref customNavigate, value2, comparison);
				} while (handler != comparison);
			}

			remove {
				EventHandler<CustomNavigateEventArgs> handler = customNavigate;
				EventHandler<CustomNavigateEventArgs> comparison;
				do {
					comparison = handler;
					EventHandler<CustomNavigateEventArgs> value2 = (EventHandler<CustomNavigateEventArgs>)Delegate.Remove(comparison, value);
					handler = Interlocked.CompareExchange(ref customNavigate, value2, comparison);
				} while (handler != comparison);
			}
		}

		private EventHandler<CustomNavigateEventArgs> customNavigate;

		/// <summary>
		/// Raises the CustomNavigate event.
		/// </summary>
		/// <param name="e">A CustomNavigateEventArgs that contains the event data.</param>
		protected void OnCustomNavigate(CustomNavigateEventArgs e) {
			EventHandler<CustomNavigateEventArgs> handler = customNavigate;
			if (handler != null) {
				handler(this, e);
			}
		}
	}

	[ComVisible(true)]
	internal sealed class SafeHtmlViewerSite : IEBrowserSiteBase, IDocHostUIHandler, IOleClientSite, IDocHostShowUI, IOleCommandTarget {
		/// <summary>
		/// Erzeugt ein neues IEBrowserSite.
		/// </summary>
		/// <param name="host">The web browser control that hosts this COM-Site.</param>
		public SafeHtmlViewerSite(IEBrowser host)
			: base(host) {
		}

		// Allow onscreen images.
		// http://msdn.microsoft.com/en-us/library/aa770041(VS.85).aspx

		private const int DISPID_AMBIENT_DLCONTROL = -5512;

		private const int DLCTL_DLIMAGES = 0x00000010;

		/// <summary>
		/// This flag instructs the control to download and display videos. 
		/// The control downloads videos by default.
		/// </summary>
		private const int DLCTL_VIDEOS = 0x00000020;

		/// <summary>
		/// This flag instructs the control to play background sounds, namely those played 
		/// through the &lt;BGSOUND&gt; tag. The control plays embedded sounds by default.
		/// </summary>
		private const int DLCTL_BGSOUNDS = 0x00000040;

		private const int DLCTL_NO_SCRIPTS = 0x00000080;

		/// <summary>
		/// This flag instructs the control to not download and automatically execute Java applets.
		/// </summary>
		private const int DLCTL_NO_JAVA = 0x00000100;

		/// <summary>
		/// This flag instructs the control to not run ActiveX Controls, Java applets 
		/// and plug-ins that need scripting. The control defaults to running ActiveX Controls, 
		/// Java applets and plug-ins when available.
		/// </summary>
		private const int DLCTL_NO_RUNACTIVEXCTLS = 0x00000200;

		/// <summary>
		/// This flag instructs the control to not download ActiveX Controls.
		/// The control downloads ActiveX Controls by default.
		/// </summary>
		private const int DLCTL_NO_DLACTIVEXCTLS = 0x00000400;

		private const int DLCTL_DOWNLOADONLY = 0x00000800;

		private const int DLCTL_NO_FRAMEDOWNLOAD = 0x00001000;

		private const int DLCTL_RESYNCHRONIZE = 0x00002000;

		/// <summary>
		/// This flag instructs the control to bypass the specified page cache for the top-level 
		/// or framed document. No resynchronization is performed; however, the protocol used can interpret the 
		/// request for a object retrieval as a Pragma: no-cache request if it so chooses.
		/// </summary>
		private const int DLCTL_PRAGMA_NO_CACHE = 0x00004000;

		/// <summary>
		/// This flag instructs the control to not download or render behaviors, overriding the default. 
		/// The control downloads and renders behaviors by default. 
		/// </summary>
		private const int DLCTL_NO_BEHAVIORS = 0x00008000;

		/// <summary>
		/// This flag instructs the control to ignore any meta-charset tags present on the document. 
		/// The control uses meta-charset tags by default
		/// </summary>
		private const int DLCTL_NO_METACHARSET = 0x00010000;

		private const int DLCTL_URL_ENCODING_DISABLE_UTF8 = 0x00020000;

		private const int DLCTL_URL_ENCODING_ENABLE_UTF8 = 0x00040000;

		private const int DLCTL_NOFRAMES = 0x00080000;
		private const int DLCTL_FORCEOFFLINE = 0x10000000;
		private const int DLCTL_NO_CLIENTPULL = 0x20000000;
		private const int DLCTL_SILENT = 0x40000000;

		[DispId(DISPID_AMBIENT_DLCONTROL)]
		public int AmbientDlControl() {
			int value = DLCTL_NO_FRAMEDOWNLOAD | DLCTL_NO_SCRIPTS | DLCTL_NO_JAVA | DLCTL_NO_RUNACTIVEXCTLS
			            | DLCTL_NO_DLACTIVEXCTLS | DLCTL_NO_BEHAVIORS | DLCTL_NO_CLIENTPULL;

			if (((MessageInspectorBodyHtmlViewer)Host).EnableImages) {
				value |= DLCTL_DLIMAGES;
			}

			return value;
		}

		/// <summary>
		/// Ruft UI-Informationen für den Host ab.
		/// </summary>
		/// <param name="info">Ein DocHostUIInfo, das die statischen UI-Informationen des Hosts enthält.</param>
		public override void GetHostInfo(ref DocHostUIInfo info) {
			base.GetHostInfo(ref info);
			info.flags |= DocHostUIFlag.NO3DBORDER | DocHostUIFlag.FLAT_SCROLLBAR;
		}

		/// <summary>
		/// Ruft eine Übersetzung für den Zielort ab.
		/// </summary>
		/// <param name="translate">Das Übersetzungsflag, das entscheidet, ob das Dokument übersetzt werden soll.</param>
		/// <param name="urlIn">Die ursprüngliche URL.</param>
		/// <param name="urlOut">Die übersetzte URL.</param>
		/// <returns>Ein HRESULT-Wert.</returns>
		public override int TranslateUrl(int translate, string urlIn, out string urlOut) {
			return base.TranslateUrl(translate, urlIn, out urlOut);
		}

		/// <summary>
		/// Zeigt statt des IE-Browser-Kontextmenüs das Kontextmenü des Hosts an.
		/// </summary>
		/// <param name="dwID">Die Kontextmenü-ID der angezeigten Liste.</param>
		/// <param name="point">Die Position, an der das Kontextmenü angezeigt wird.</param>
		/// <param name="commandTarget">Die Schnittstelle, die erforderlich ist, wenn das Kontextmenü verwendet wird.</param>
		/// <param name="dispatchReserved">Ein reservierter Vorgang.</param>
		/// <returns>Ein HRESULT-Wert.</returns>
		public override int ShowContextMenu(uint dwID, ref POINT point, object commandTarget, object dispatchReserved) {
			if (Host.ContextMenuStrip != null) {
				Host.ContextMenuStrip.Show((int) point.x, (int) point.y);
			}

			// by default, don't show the context menu
			return 0;
		}
	}
}
