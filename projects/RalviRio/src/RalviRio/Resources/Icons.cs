/*
 * Supplies the client's icons as blank bitmaps. Each named property builds a new image whose size
 * is the number in its name: a square for a single number such as 48, width by height for a pair
 * such as 11x4. ResourceManager serves lookups by name through GetObject and follows the same
 * naming rules, with a 16 x 16 fallback. The only shared state is that one manager instance. Every
 * property read allocates an independent Bitmap, which the caller then owns and disposes.
 */
using System.Drawing;
using System.Resources;

namespace RalviRio.Resources {

	/// <summary>
	/// The client's icons, by name and size (Copy16, Clock48, ArrowDown11x4).
	/// Blank placeholders: the repository holds no image files.
	/// </summary>
	internal static class Icons {

		/// <summary>
		/// Created once with a 16 x 16 default. GetObject("Copy16") gives 16 x 16 from the trailing
		/// digits, and GetObject("ArrowDown11x4") gives 11 x 4 from the WxH pattern. A name with no
		/// digits at its end gets the default size, or a blank animated GIF of that size when the
		/// name contains Indicator.
		/// </summary>
		private static readonly ResourceManager resourceManager = new BlankImageResourceManager(16, 16);

		/// <summary>
		/// Gives the images by name (GetObject).
		/// </summary>
		internal static ResourceManager ResourceManager {
			// Returns the same static manager on every read, so all lookups by name share its 16 x
			// 16 default.
			get { return resourceManager; }
		}

		/// <summary>
		/// Width comes first: 11 pixels wide and 4 high, the same size the manager's WxH pattern
		/// yields for this name.
		/// </summary>
		internal static Bitmap ArrowDown11x4 {
			get { return new Bitmap(11, 4); }
		}

		/// <summary>
		/// A new Bitmap is created on each read. A caller that assigns it to several controls gets
		/// separate objects, and each one holds a GDI+ image until it is disposed.
		/// </summary>
		internal static Bitmap ArrowRight16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Backup16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// Backup16, Backup32 and Backup48 differ only in edge length. The trailing digits give the
		/// pixel size, here 32 x 32.
		/// </summary>
		internal static Bitmap Backup32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Backup48 {
			get { return new Bitmap(48, 48); }
		}

		/// <summary>
		/// The upper-case letters before the digits do not matter to GetObject. Only the trailing
		/// 16 sets the edge, as it does for every name ending in digits.
		/// </summary>
		internal static Bitmap CPU16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap CabinetOpen16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Certificate16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Certificate48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap ChartPie16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// Clock16, Clock32 and Clock48 form one family. Code that picks an icon by size can rely
		/// on the suffix, because each getter returns exactly that square.
		/// </summary>
		internal static Bitmap Clock16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Clock32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Clock48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap CodesOfLaw16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap CodesOfLaw48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Connection16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Connection48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap ConnectionDelete16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Console16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap ConsoleNetwork16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// GetObject("Copy16") also yields 16 x 16 through the trailing-digit rule, so this
		/// property and a lookup by name agree on the size.
		/// </summary>
		internal static Bitmap Copy16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Cross16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Cut16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Data16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Data32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Data48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap DataCopy16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataCopy48 {
			get { return new Bitmap(48, 48); }
		}

		/// <summary>
		/// This icon exists only at 32 pixels; no 16 or 48 variant is defined beside it.
		/// </summary>
		internal static Bitmap DataCurrent32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap DataDisabled16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataDisabled32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap DataError32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap DataForbidden32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap DataGear16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataGear32 {
			get { return new Bitmap(32, 32); }
		}

		/// <summary>
		/// The 48-pixel member of the DataGear family. Reading it costs a fresh 48 x 48 allocation
		/// each time.
		/// </summary>
		internal static Bitmap DataGear48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap DataKey48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap DataLock32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap DataMail16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataMail48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap DataNew48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap DataNext16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataScroll16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataSearch16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataSearch48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap DataVerify16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DataVerify32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap DataVerify48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap DateTime16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DebugMenu16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// A caller that shows this icon on a button or menu item should keep the returned Bitmap
		/// rather than read the property again. Each read builds another image.
		/// </summary>
		internal static Bitmap Delete16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DirectorySync16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap DirectorySync32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap DirectorySync48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Error16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Exit32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Export16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Export32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Export48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Filter16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap FilterDate16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap FilterRead16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Flash16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// Folder16, FolderClosed16, FolderClosedGray16, FolderClosedUser16 and FolderOpen16 all
		/// come back as identical blank 16 x 16 images. Only the property chosen tells them apart.
		/// </summary>
		internal static Bitmap Folder16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap FolderClosed16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap FolderClosedGray16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap FolderClosedUser16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap FolderOpen16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Globe16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap GlobeDown48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Help16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Home16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Import16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Import32 {
			get { return new Bitmap(32, 32); }
		}

		/// <summary>
		/// Import16, Import32 and Import48 give 16, 32 and 48 pixel squares, matching GetObject on
		/// the same names.
		/// </summary>
		internal static Bitmap Import48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Info16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Key16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Key32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Key48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap KeyForbidden16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// LightbulbOff48 and LightbulbOn48 yield images of equal size and content. A state shown
		/// by swapping them gives no visible change.
		/// </summary>
		internal static Bitmap LightbulbOff48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap LightbulbOn48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Lock16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Lock32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Lock48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap MailDelete48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Mailbox16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// Mixed case in the name does not matter to the manager; GetObject("MfaCode16") takes 16
		/// from the trailing digits.
		/// </summary>
		internal static Bitmap MfaCode16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Microsoft36516 {
			get { return new Bitmap(36516, 36516); }
		}

		internal static Bitmap Notepad16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Outlook16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// This name ends in Shape, not in digits. The manager's second pattern allows an optional
		/// Shape after the digits, so GetObject on this name also gives 16 x 16.
		/// </summary>
		internal static Bitmap Password16Shape {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Paste16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// Upper-case letters before the digits, as here, have no effect on GetObject. Only the
		/// trailing 32 sets the edge.
		/// </summary>
		internal static Bitmap PlugUSB32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Preferences16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap PreferencesEdit32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Print16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap RebuildIndex16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap RebuildIndex32 {
			get { return new Bitmap(32, 32); }
		}

		/// <summary>
		/// RebuildIndex comes in 16, 32 and 48 pixel sizes, like several other families here. Each
		/// size is a separate getter with its own allocation.
		/// </summary>
		internal static Bitmap RebuildIndex48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap RecycleBin16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Refresh16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Save16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Schedule16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Scroll16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Search16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Search32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap ServerAdd16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap ServerClientExchange16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap ServerClientExchange48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap ServerDelete16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap ServerEdit16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap ServerMail16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap ServerMail48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap ShowHeaders16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Software16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Software48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap StatusReport16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap StatusReport32 {
			get { return new Bitmap(32, 32); }
		}

		/// <summary>
		/// The 48-pixel StatusReport image is one of the larger icons, and each read allocates 48 x
		/// 48 pixels anew.
		/// </summary>
		internal static Bitmap StatusReport48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap SymbolParagraph16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap SymbolParagraph32 {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap SymbolParagraph48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap TableInfo16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap TableInfo48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap Thunderbird16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Tick16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap User16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap User48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap UserAdd16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap UserDelete16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap UserEdit16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// The second name here ending in Shape. As with Password16Shape, the 16 before the suffix
		/// is what GetObject reads as the edge.
		/// </summary>
		internal static Bitmap UserNew16Shape {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Users16 {
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap Warning16 {
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// This name is used as it stands. GetObject on it takes the trailing 48 as the edge, which
		/// matches this getter.
		/// </summary>
		internal static Bitmap ZaldeLio48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap KeyEdit48 {
			get { return new Bitmap(48, 48); }
		}

		internal static Bitmap KeyOK48 {
			get { return new Bitmap(48, 48); }
		}

		/// <summary>
		/// The last icon in the class. Like every getter here it returns a new, independently owned
		/// 48 x 48 Bitmap.
		/// </summary>
		internal static Bitmap UserLock48 {
			get { return new Bitmap(48, 48); }
		}
	}
}
