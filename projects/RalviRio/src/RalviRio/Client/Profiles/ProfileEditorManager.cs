/*
 * Builds a fixed lookup from each import, batch import and export profile type to the type of the
 * editor that edits its settings. The static constructor fills the table once, before the first
 * read of Table, so callers always see the complete mapping. Several profile types share one
 * editor type, so that editor must accept every profile type mapped to it. Entries are keyed by
 * exact type: a profile subclass has no entry unless it is registered itself.
 */
using System;
using System.Collections.Generic;

namespace RalviRio.Client.Profiles
{
	public static class ProfileEditorManager
	{
		/// <summary>
		/// Maps a profile's Type to its editor's Type. A lookup for a type that was never
		/// registered finds no entry, and an indexer read of such a type throws
		/// KeyNotFoundException.
		/// </summary>
		public static Dictionary<Type, Type> Table;

		/// <summary>
		/// Runs once, the first time the class is used, so Table is created before any Register
		/// call writes to it.
		/// </summary>
		static ProfileEditorManager()
		{
			Table = new Dictionary<Type, Type>();

			// Import
			Register(typeof(OutlookProfileSettings), typeof(OutlookImportProfileEditor));
			Register(typeof(OutlookMsgImportSource), typeof(OutlookMsgImportProfileEditor));
			// The Global and China variants point to the same editor type, so only the profile
			// type tells them apart.
			Register(typeof(Microsoft365GlobalImportProfile), typeof(Microsoft365ImportProfileEditor));
			Register(typeof(Microsoft365ChinaImportProfile), typeof(Microsoft365ImportProfileEditor));

			// The variants ending in 2 use a different editor from the older ones above them, so
			// both sets must stay registered.
			Register(typeof(Microsoft365GlobalImportProfile2), typeof(M365ImportProfileEditor));
			Register(typeof(Microsoft365ChinaImportProfile2), typeof(M365ImportProfileEditor));

			Register(typeof(ExchangeProfile), typeof(ExchangeImportProfileEditor));
			
			
			Register(typeof(ExchangeJournalImportProfile), typeof(ExchangeJournalImportProfileEditor));
			Register(typeof(OutlookComImportProfile), typeof(OutlookComImportProfileEditor));
			Register(typeof(ThunderbirdImportProfile), typeof(ThunderbirdImportProfileEditor));
			Register(typeof(SeaMonkeyImportProfile), typeof(SeaMonkeyImportProfileEditor));
			Register(typeof(ImapImportProfile), typeof(ImapImportProfileEditor));
			Register(typeof(Pop3ImportProfile), typeof(Pop3ImportProfileEditor));
			Register(typeof(FileSystemImportProfile), typeof(FileSystemImportProfileEditor));
			Register(typeof(MultipleMailboxProfile), typeof(FileSystemMultidropImportProfileEditor));
			Register(typeof(MboxImportProfile), typeof(MboxImportProfileEditor));
			Register(typeof(ProxyImportProfile), typeof(ProxyImportProfileEditor));
			Register(typeof(EmailGeneratorImportProfile), typeof(EmailGeneratorImportProfileEditor));
			Register(typeof(MultidropMailboxProfile), typeof(MultidropImportProfileEditor));

			Register(typeof(GatewayImportProfile), typeof(GatewayImportProfileEditor));
			Register(typeof(GoogleAppsImportProfile), typeof(GoogleAppsImportProfileEditor));


			// Batch import
			Register(typeof(Microsoft365GlobalBatchImportProfile), typeof(Microsoft365BatchImportProfileEditor));
			Register(typeof(Microsoft365ChinaBatchImportProfile), typeof(Microsoft365BatchImportProfileEditor));
			Register(typeof(Microsoft365GlobalBatchImportProfile2), typeof(M365BatchImportProfileEditor));
			Register(typeof(Microsoft365ChinaBatchImportProfile2), typeof(M365BatchImportProfileEditor));

			
			// Batch import types are kept apart from the plain import types by their profile type
			// alone; the same source can appear in both groups.
			Register(typeof(MultiMailboxProfileSetup), typeof(ExchangeBatchImportProfileEditor));
			Register(typeof(ImapBatchImportProfile), typeof(ImapBatchImportProfileEditor));
			Register(typeof(MultiMailboxImportProfile), typeof(MultiMailboxImportProfileEditor));
			Register(typeof(GoogleAppsBatchImportProfile), typeof(GoogleAppsBatchImportProfileEditor));

			// Export
			Register(typeof(OutlookExportProfile), typeof(OutlookExportProfileEditor));
			Register(typeof(Microsoft365GlobalExportProfile), typeof(Microsoft365ExportProfileEditor));
			Register(typeof(Microsoft365ChinaExportProfile), typeof(Microsoft365ExportProfileEditor));

			Register(typeof(Microsoft365GlobalExportProfile2), typeof(M365ExportProfileEditor));
			Register(typeof(Microsoft365ChinaExportProfile2), typeof(M365ExportProfileEditor));

			
			Register(typeof(ExchangeExportProfile), typeof(ExchangeExportProfileEditor));
			Register(typeof(GoogleAppsExportProfile), typeof(GoogleAppsExportProfileEditor));


			Register(typeof(ImapExportProfile), typeof(ImapExportProfileEditor));
            Register(typeof(FileSystemExportProfile), typeof(FileSystemExportProfileEditor));
			Register(typeof(ThunderbirdExportProfile), typeof(ThunderbirdExportProfileEditor));
			Register(typeof(SeaMonkeyExportProfile), typeof(SeaMonkeyExportProfileEditor));
			
			Register(typeof(ExportProfile2), typeof(BelvarexBulkExportProfileEditor));
		}

		/// <summary>
		/// Register is the only writer inside this class, and it is called only from the static
		/// constructor.
		/// </summary>
		private static void Register(Type profileType, Type profileEditorType)
		{
			// The indexer assignment replaces an existing entry instead of throwing. If one
			// profile type is registered twice, the later editor wins, where Add would raise
			// ArgumentException.
			Table[profileType] = profileEditorType;
		}
	}
}
