/*
 * Maps job command names, the first word of a command line, to the KnownJob enum and back. It also
 * builds default command lines for new jobs and checks that a command line carries the parameter
 * names each job accepts. The reverse dictionary is built from the forward one, so adding one
 * entry updates both directions. Validation resolves the command word through
 * ExtractCommandFromCommandLine and then checks the parameter names returned by CommandLineParser.
 * An unknown command word resolves to None and fails validation.
 */
using System.Collections.Generic;
using System.Linq;
using RalviRio.Core;

namespace RalviRio.Client.AdminTools
{
	public static class KnownJobsMapping
	{
		#region Enum for known jobs

		public enum KnownJob
		{
			None,
			CreateBackup,
			MaintainFileSystemDatabases,
			RebuildSelectedStoreIndexes,
			VerifyStores,
			RunProfile,
			DirectorySync,
			SendStatusReport,
			ProcessRetentionPolicies,
		}

		#endregion

		#region Mapping

		/// <summary>
		/// Keys are the command words used in command lines and need not equal the enum names. For
		/// example, "SyncUsersWithDirectoryServices" maps to DirectorySync. Lookup uses the default
		/// case-sensitive string comparer.
		/// </summary>
		private static readonly Dictionary<string, KnownJob> mapCommandToEnum = new Dictionary<string, KnownJob> {
			{ "CreateBackup", KnownJob.CreateBackup },
			{ "MaintainFileSystemDatabases", KnownJob.MaintainFileSystemDatabases },
			{ "RebuildSelectedStoreIndexes", KnownJob.RebuildSelectedStoreIndexes },
			{ "VerifyStores", KnownJob.VerifyStores },
			{ "RunProfile", KnownJob.RunProfile },
			{ "SyncUsersWithDirectoryServices", KnownJob.DirectorySync },
			{ "SendStatusReport", KnownJob.SendStatusReport },
			{ "ProcessRetentionPolicies", KnownJob.ProcessRetentionPolicies },
		};

		/// <summary>
		/// ToDictionary throws if two commands map to the same enum value, so each KnownJob may
		/// appear at most once in the forward map.
		/// </summary>
		private static readonly Dictionary<KnownJob, string> mapEnumToCommand =
			mapCommandToEnum.ToDictionary(x => x.Value, x => x.Key);

		/// <summary>
		/// On a miss, TryGetValue leaves default(KnownJob), which is None because None is the first
		/// member. A null command throws from the dictionary.
		/// </summary>
		public static KnownJob GetKnownJobForCommand(string command)
		{
			KnownJob knownJob;
			mapCommandToEnum.TryGetValue(command, out knownJob);

			return knownJob;
		}

		/// <summary>
		/// Returns null for None or any value without an entry.
		/// </summary>
		public static string GetCommandForKnownJob(KnownJob knownJob)
		{
			string command;
			mapEnumToCommand.TryGetValue(knownJob, out command);

			return command;
		}

		/// <summary>
		/// Appends placeholder parameters for jobs that need them, so the result passes
		/// ValidateCommandLine. SendStatusReport is seeded with the local time zone ID and the
		/// default recipient addresses from the global properties.
		/// </summary>
		public static string GetCommandAndInitialParametersForKnownJob(KnownJob knownJob)
		{
			string command = GetCommandForKnownJob(knownJob);
			switch (knownJob) {
				case KnownJob.CreateBackup:
					return command + " --path=\"\"";
				case KnownJob.VerifyStores:
					return command + " --includeIndexes=false";
				case KnownJob.RunProfile:
					return command + " --id=0";
				case KnownJob.SendStatusReport:
					return command + " --timespan=" + DateRangeConverter.GetStatusReportParamValue(DateRangeConverter.StatusReportDefaultIndex) + " --timeZoneId=\"" + System.TimeZoneInfo.Local.Id + "\" --recipients=\"" + ClientContext.Current.GlobalProperties["smtp.default.rcptEmailAddresses"] + "\"";
				default:
					return command;
			}
		}

		#endregion

		#region Parsing & Validation

		/// <summary>
		/// Only the first space separates the command. For "RunProfile --id=5" the command is
		/// "RunProfile". A leading space yields an empty command, and so None.
		/// </summary>
		public static KnownJob ExtractCommandFromCommandLine(string commandline)
		{
			if (string.IsNullOrWhiteSpace(commandline)) {
				return KnownJob.None;
			}

			int spacePosition = commandline.IndexOf(' ');
			string command;
			if (spacePosition >= 0) {
				command = commandline.Substring(0, spacePosition);
			} else {
				command = commandline;
			}

			return GetKnownJobForCommand(command);
		}

		public static KnownJob ExtractValidatedCommandFromCommandLine(string commandline)
		{
			if (!ValidateCommandLine(commandline)) {
				return KnownJob.None;
			}

			return ExtractCommandFromCommandLine(commandline);
		}

		/// <summary>
		/// CreateBackup needs path and may add excludeSearchIndexes. SendStatusReport needs its
		/// three parameters but accepts extra ones. Unknown commands return false.
		/// </summary>
		public static bool ValidateCommandLine(string commandline)
		{
			KnownJob command = ExtractCommandFromCommandLine(commandline);
			var parameters = CommandLineParser.ExtractParameterValues(commandline);

			switch (command) {
				case KnownJob.CreateBackup:
					return (parameters.Count == 1 && parameters.ContainsKey("path")) || (parameters.Count == 2 && parameters.ContainsKey("path") && parameters.ContainsKey("excludeSearchIndexes"));
				case KnownJob.VerifyStores:
					return parameters.Count == 0 || (parameters.Count == 1 && parameters.ContainsKey("includeIndexes"));
				case KnownJob.RunProfile:
					return parameters.Count == 1 && parameters.ContainsKey("id");
				case KnownJob.SendStatusReport:
					return parameters.ContainsKey("timespan") && parameters.ContainsKey("timeZoneId") && parameters.ContainsKey("recipients");
				case KnownJob.MaintainFileSystemDatabases:
				case KnownJob.RebuildSelectedStoreIndexes:
				case KnownJob.DirectorySync:
				case KnownJob.ProcessRetentionPolicies:
					return parameters.Count == 0;
				default:
					break;
			}

			return false;
		}

		#endregion
	}
}
