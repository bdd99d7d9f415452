/*
 * Gives typed access to the localized strings for this namespace, looked up by key in the embedded
 * resource "RalviRio.FileGroups.SqlServer.SR". The nested ResourceStrings class owns the
 * ResourceManager and the culture, and the outer SR members forward to it. The two methods that
 * take a database name format it into the resource text as argument {0}.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace RalviRio.FileGroups.SqlServer
{
	/// <summary>
	///   Utility class for accessing culture-specific resources.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal sealed class SR
	{
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
		public class ResourceStrings
		{
			private static global::System.Resources.ResourceManager resourceManager = new ResourceManager("RalviRio.FileGroups.SqlServer.SR", typeof(SR).Assembly);

			/// <summary>
			/// Null lets ResourceManager use the current thread's UI culture. Because the field is
			/// static, setting it changes every lookup through this class.
			/// </summary>
			private static global::System.Globalization.CultureInfo _culture = null;

			/// <summary>
			///   Overrides the current thread's CurrentUICulture property for all
			///   resource lookups using this strongly typed resource class.
			/// </summary>
			public static global::System.Globalization.CultureInfo Culture
			{
				get
				{
					return _culture;
				}
				set
				{
					_culture = value;
				}
			}

			/// <summary>
			/// These constants match the key literals that the outer SR members pass in.
			/// </summary>
			public const string DatabaseContainsRalvirioTables = "DatabaseContainsRalvirioTables";
			public const string DatabaseDoesNotExistOnThisServer = "DatabaseDoesNotExistOnThisServer";
			public const string IncompleteFileGroupProperties = "IncompleteFileGroupProperties";

			public static string GetString(string key)
			{
				return resourceManager.GetString(key, _culture);
			}

			public static string GetString(string key, object[] args)
			{
				// The resource text acts as a composite format string. For example, a text
				// containing "{0}" with args ["Mail"] comes back with Mail in that place.
				return string.Format(resourceManager.GetString(key, _culture), args);
			}
		}

		/// <summary>
		///   The overridden CurrentUICulture property of the current, thread for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return global::RalviRio.FileGroups.SqlServer.SR.ResourceStrings.Culture;
			}
			set
			{
				// This reads and writes the same static field as ResourceStrings.Culture.
				global::RalviRio.FileGroups.SqlServer.SR.ResourceStrings.Culture = value;
			}
		}

		public static string IncompleteFileGroupProperties
		{
			get
			{
				return global::RalviRio.FileGroups.SqlServer.SR.ResourceStrings.GetString("IncompleteFileGroupProperties");
			}
		}
		
		public static string DatabaseContainsRalvirioTables(string dbname)
		{
			return global::RalviRio.FileGroups.SqlServer.SR.ResourceStrings.GetString("DatabaseContainsRalvirioTables", new object[] {
				dbname});
		}

		public static string DatabaseDoesNotExistOnThisServer(string dbname)
		{
			return global::RalviRio.FileGroups.SqlServer.SR.ResourceStrings.GetString("DatabaseDoesNotExistOnThisServer", new object[] {
				dbname});
		}
	}
}
