/*
 * Maps mail-provider names to icon resource keys and loads bitmaps of a given size from the Icons
 * resources.
 */
using System.Drawing;
using RalviRio.Resources;

internal static class IconLoader
{
	public static class ProviderNames
	{
		public const string Exchange = "Exchange";

		public const string FileSystem = "FileSystem";

		public const string GoogleMail = "GoogleMail";

		public const string IceWarp = "IceWarp";

		/// <summary>
		/// Imap and Pop share the key "GlobeDown", so All contains it twice and anything that
		/// iterates All meets that key twice.
		/// </summary>
		public const string Imap = "GlobeDown";

		public const string Kerio = "Kerio";

		public const string Mbox = "Mbox";

		public const string MDaemon = "MDaemon";

		public const string NoSpamProxy = "NoSpamProxy";

		public const string Outlook = "Outlook";

		public const string Pop = "GlobeDown";

		public const string Proxy = "ZaldeLio";

		public const string SeaMonkey = "SeaMonkey";

		public const string Smtp = "Globe";

		public const string Thunderbird = "Thunderbird";

		public const string Microsoft365 = "Microsoft365";

		public const string RalviRioCloud = "RalviRioCloud";

		public static readonly string[] All = new string[17]
		{
			"Exchange", "FileSystem", "GoogleMail", "IceWarp", "GlobeDown", "Kerio", "Mbox", "MDaemon", "NoSpamProxy", "Outlook",
			"GlobeDown", "ZaldeLio", "SeaMonkey", "Globe", "Thunderbird", "Microsoft365", "RalviRioCloud"
		};
	}

	/// <summary>
	/// Builds the resource name from the key followed by the size: ("Outlook", 32) looks up
	/// "Outlook32". A missing resource yields null, and a resource that is not a bitmap makes the
	/// cast throw.
	/// </summary>
	public static Bitmap Load(string key, int size)
	{
		return (Bitmap)Icons.ResourceManager.GetObject(key + size.ToString());
	}
}
