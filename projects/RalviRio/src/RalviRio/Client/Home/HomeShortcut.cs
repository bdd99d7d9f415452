/*
 * Creates a desktop shortcut that starts the application and archives the given profiles, with
 * arguments such as /portable /c archive --id="3,17".
 */
using System.Globalization;
using System.Text;
using RalviRio.Core;

namespace RalviRio.Client.Home {

	public static class HomeShortcut {

		public static string CreateOnDesktop(string name, long[] profileIDs) {
			var sb = new StringBuilder();
			if (PortableMode.IsPortable) {
				sb.Append("/portable ");
			}
			sb.Append("/c archive --id=\"");
			for (int i = 0; i < profileIDs.Length; ++i) {
				if (i != 0) {
					sb.Append(',');
				}
				// Invariant culture keeps the IDs free of group separators; an empty array gives
				// --id="".
				sb.Append(profileIDs[i].ToString(CultureInfo.InvariantCulture));
			}
			sb.Append("\"");

			// We always point to the current Program Files directory (or portable).
			return BrowserLauncher.CreateShortcutOnDesktop(name, MSEnv.AppFileName, sb.ToString());
		}

	}

}
