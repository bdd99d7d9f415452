/*
 * Keeps archiving profiles, per-owner preferences and lists, scheduled tasks, reports and worker
 * results in a Firebird database, and runs periodic license and web client update checks. Every
 * database method works the same way: it enters xle with a 15000 timeout, opens a read-committed
 * transaction from xlf, builds commands bound to that transaction and commits only after all
 * statements succeed. Owners are stored as numbers that GetOrCreateProfileOwnerNumber resolves
 * inside the caller's transaction. DisposeSlowly drives the timed work, and the web client methods
 * share the UpdateStatusWebClient state. BuildWebClientUpdateStatus must refresh that state before
 * WebClientVersionMatches and DownloadWebClientFile read it.
 */
namespace RalviRio.Storage
{
    using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Net;
	using System.Threading;

	using FirebirdSql.Data.FirebirdClient;
	using RalviRio.Common;
	using RalviRio.Common.Interfaces;
	using RalviRio.Common.IO;
	using RalviRio.Common.Types;
	using RalviRio.Common.WorkerFramework;
    using RalviRio.Core;
	using Microsoft.Win32;

	public sealed partial class RalviRio_ : IDisposable
	{
		#region Profiles

		/// <summary>
		/// Each non-null filter adds one condition, so passing all nulls returns every profile.
		/// Results are ordered by owner name, type, connector and profile name.
		/// </summary>
		public ProfileInfoList GetProfileInfos(long? profileID, string owner, char? type)
		{
			// Readers in this file pass false as the first Enter argument, and methods that change
			// profile rows pass true.
			using (xle.Enter(false, 15000, false, false, nameof(GetProfileInfos)))
			{
				ProfileInfoList result = new ProfileInfoList();

				using (var transaction = xlf.ReadCommitted(false))
				{
					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						var script = new System.Text.StringBuilder();
						script.Append("select p.\"PROFILEID\", o.NAME, p.\"TYPE\", p.\"CONNECTOR\", p.NAME, p.\"PROPERTIES\", p.\"SERVERSIDEEXECUTION\", p.\"VERSION\" ");
						script.Append("from \"PROFILES_\" p ");
						script.Append("join \"PROFILEOWNERS_\" o on o.\"OWNERNUMBER\" = p.\"OWNER\" ");

						// Tracks whether a condition has already been written, so the first filter
						// opens with "where" and later filters with "and". For example, an ID plus
						// a type gives "where p.PROFILEID = @PROFILEID and p.TYPE = @TYPE".
						bool needsAnd = false;

						if (profileID.HasValue)
						{
							script.Append(needsAnd ? "and " : "where ");
							needsAnd = true;
							script.Append("p.\"PROFILEID\" = @PROFILEID ");
							command.Parameters.AddWithValue("@PROFILEID", profileID.Value);
						}

						if (owner != null)
						{
							script.Append(needsAnd ? "and " : "where ");
							needsAnd = true;
							script.Append("o.NAME = @OWNER ");
							command.Parameters.AddWithValue("@OWNER", owner);
						}

						if (type.HasValue)
						{
							script.Append(needsAnd ? "and " : "where ");
							needsAnd = true;
							script.Append("p.\"TYPE\" = @TYPE ");
							command.Parameters.AddWithValue("@TYPE", type.Value.ToString());
						}

						script.Append("order by o.NAME, p.\"TYPE\", p.\"CONNECTOR\", p.NAME ");

						command.CommandText = script.ToString();

						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								ProfileInfo profileInfo = new ProfileInfo();
								profileInfo.ProfileID = reader.GetInt64(0);
								profileInfo.Owner = reader.GetString(1);
								profileInfo.Type = reader.GetString(2)[0];
								profileInfo.Connector = reader.GetString(3);
								profileInfo.Name = reader.GetString(4);
								profileInfo.Properties = PropertySet.FromString(reader.GetString(5));
								// "as string" turns a database null into a null
								// ServerSideExecution instead of throwing.
								profileInfo.ServerSideExecution = reader.GetValue(6) as string;
								// VERSION goes up by one on every update, rename or owner change
								// in this file, so callers can compare it to see whether a profile
								// changed.
								profileInfo.Version = reader.GetInt64(7);

								result.Add(profileInfo);
							}
						}

						transaction.Commit();
					}

					return result;
				}
			}
		}

		/// <summary>
		/// Only profiles with a non-null SERVERSIDEEXECUTION whose TYPE is in types are returned.
		/// Each row is filled from the latest finished worker result and from any running-task row
		/// for that profile.
		/// </summary>
		public ProfileExecutionInfo[] GetProfileExecutionInfos(string owner, char[] types)
		{
			List<ProfileExecutionInfo> result = new List<ProfileExecutionInfo>();

			using (xle.Enter(false, 15000, false, false, nameof(GetProfileExecutionInfos)))
			{
				using (var transaction = xlf.ReadCommitted(false))
				using (var command = xlf.CreateCommandWithTransaction(transaction))
				{
					var script = new System.Text.StringBuilder();
					// Every worker-result subquery counts only rows where BEGINTIME <= ENDTIME,
					// and takes the newest one by ENDTIME. The last subquery casts the running
					// task's PARAMETERS blob to text so it can be read as a string.
					script.Append("select p.\"PROFILEID\", ( select \"WORKERRESULTID\" from \"WORKERRESULTS_\" where \"PROFILEID\" = p.\"PROFILEID\" and \"BEGINTIME\" <= \"ENDTIME\" order by \"ENDTIME\" desc rows 1 ) \"LASTWORKERRESULTID\", ( select max(\"ENDTIME\") from \"WORKERRESULTS_\" where \"PROFILEID\" = p.\"PROFILEID\" and \"BEGINTIME\" <= \"ENDTIME\" ) \"LASTCOMPLETETIME\", ( select \"RESULTY\" from \"WORKERRESULTS_\" where \"PROFILEID\" = p.\"PROFILEID\" and \"BEGINTIME\" <= \"ENDTIME\" order by \"ENDTIME\" desc rows 1 ) \"LASTRESULTTYPE\", ( select cast(\"PARAMETERS\" as blob sub_type text) from \"MWORKERRUNNINGTASKS_\" where \"PROFILEID\" = p.\"PROFILEID\" rows 1 ) \"RUNNINGTASKPARAMETERS\" ");
					script.Append("from \"PROFILES_\" p ");
					script.Append("where p.\"SERVERSIDEEXECUTION\" is not null ");
					script.Append("and p.\"TYPE\" in (");
					for (int i = 0; i < types.Length; i++)
					{
						if (i != 0)
						{
							script.Append(',');
						}

						// Each type gets its own numbered parameter. For example, types {'A','B'}
						// produce "in (@TYPE0,@TYPE1)".
						string typeParameterName = "@TYPE" + i.ToString(CultureInfo.InvariantCulture);
						script.Append(typeParameterName);
						command.Parameters.AddWithValue(typeParameterName, types[i].ToString());
					}

					script.Append(')');

					if (owner != null)
					{
						// The owner is turned into an owner number inside this transaction, and
						// that integer is added to the SQL text formatted with the invariant
						// culture.
						script.Append(" and p.\"OWNER\" = " + GetOrCreateProfileOwnerNumber(transaction, owner).ToString(CultureInfo.InvariantCulture));
					}

					command.CommandText = script.ToString();

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var profileExecutionInfo = new ProfileExecutionInfo();
							profileExecutionInfo.ProfileID = reader.GetInt64(0);

							// Each subquery can return null when the profile has no finished
							// result, so the matching property is left at its default.
							if (!reader.IsDBNull(1))
							{
								profileExecutionInfo.LastWorkerResultID = reader.GetInt64(1);
							}

							if (!reader.IsDBNull(2))
							{
								profileExecutionInfo.LastCompleteTime = reader.GetDateTime(2);
							}

							if (!reader.IsDBNull(3))
							{
								profileExecutionInfo.LastResultType = (ManagedWorkerResultType)reader.GetInt32(3);
							}

							if (!reader.IsDBNull(4))
							{
								var parameters = reader.GetValue(4) as string;
								// A running task marks the profile as running only when its
								// parameters parse with Automatic set. The percentage is then set
								// to -1, because no progress value is read here.
								if (parameters != null && ManagedWorkerArguments.Parse(parameters).Automatic)
								{
									profileExecutionInfo.IsRunning = true;
									profileExecutionInfo.ProgressPercentage = -1;
								}
							}

							result.Add(profileExecutionInfo);
						}
					}

					transaction.Commit();
				}
			}

			return result.ToArray();
		}

		public void UpdateProfile(long profileID, PropertySet properties, string serverSideExecution)
		{
			using (xle.Enter(true, 15000, false, false, nameof(UpdateProfile)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						// The whole properties set and the execution value are replaced in one
						// statement. An unknown ID updates no rows and raises no error.
						command.CommandText = "update \"PROFILES_\" set \"PROPERTIES\" = @PROPERTIES, \"SERVERSIDEEXECUTION\" = @SERVERSIDEEXECUTION, \"VERSION\" = \"VERSION\" + 1 where \"PROFILEID\" = @PROFILEID";
						command.Parameters.AddWithValue("@PROFILEID", profileID);
						command.Parameters.AddWithValue("@PROPERTIES", properties.ToFormattedString());
						command.Parameters.AddWithValue("@SERVERSIDEEXECUTION", serverSideExecution);
						command.ExecuteNonQuery();
					}

					transaction.Commit();
				}
			}
		}

		/// <summary>
		/// newName is passed by ref because it may be changed to a free name for the same owner and
		/// type. Callers read the stored name back from it.
		/// </summary>
		public void RenameProfile(long profileID, ref string newName)
		{
			using (xle.Enter(true, 15000, false, false, nameof(RenameProfile)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					// The profile's current owner and type set the scope in which the new name
					// must be unique.
					int owner;
					char type;
					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "select \"OWNER\", \"TYPE\" from \"PROFILES_\" where \"PROFILEID\" = @PROFILEID";
						command.Parameters.AddWithValue("@PROFILEID", profileID);
						using (var reader = command.ExecuteReader())
						{
							if (!reader.Read())
							{
								throw new Exception("Profile ID was not found.");
							}

							owner = reader.GetInt32(0);
							type = reader.GetString(1)[0];
						}
					}

					// Must run inside the same transaction before the update, so the name check
					// and the write see the same data.
					FindALessAmbiguousProfileName(transaction, owner, type, ref newName, profileID);

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "update \"PROFILES_\" set \"NAME\" = @NAME, \"VERSION\" = \"VERSION\" + 1 where \"PROFILEID\" = @PROFILEID";
						command.Parameters.AddWithValue("@PROFILEID", profileID);
						command.Parameters.AddWithValue("@NAME", newName);
						command.ExecuteNonQuery();
					}

					transaction.Commit();
				}
			}
		}

		/// <summary>
		/// Moving a profile can clash with a name the new owner already uses. So the existing name
		/// is checked against the new owner's profiles and may get a counter suffix.
		/// </summary>
		public void ChangeProfileOwner(long profileID, string owner)
		{
			using (xle.Enter(true, 15000, false, false, nameof(ChangeProfileOwner)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					// The owner number is resolved first, so an owner name that is new in this
					// transaction can be used as the target.
					int ownerNumber = GetOrCreateProfileOwnerNumber(transaction, owner);
					string name;
					char type;
					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "select \"NAME\", \"TYPE\" from \"PROFILES_\" where \"PROFILEID\" = @PROFILEID";
						command.Parameters.AddWithValue("@PROFILEID", profileID);
						using (var reader = command.ExecuteReader())
						{
							if (!reader.Read())
							{
								throw new Exception("Profile ID was not found.");
							}

							name = reader.GetString(0);
							type = reader.GetString(1)[0];
						}
					}

					FindALessAmbiguousProfileName(transaction, ownerNumber, type, ref name, profileID);

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "update \"PROFILES_\" set \"OWNER\" = @OWNERNUMBER, \"NAME\" = @NAME, \"VERSION\" = \"VERSION\" + 1 where \"PROFILEID\" = @PROFILEID";
						command.Parameters.AddWithValue("@PROFILEID", profileID);
						command.Parameters.AddWithValue("@OWNERNUMBER", ownerNumber);
						command.Parameters.AddWithValue("@NAME", name);
						command.ExecuteNonQuery();
					}

					transaction.Commit();
				}
			}
		}

		/// <summary>
		/// Leaves name unchanged when it is free. Otherwise it appends " (n)" starting at 2 and
		/// raises n until the name is free. For example, with "Inbox" and "Inbox (2)" taken, the
		/// result is "Inbox (3)".
		/// </summary>
		private void FindALessAmbiguousProfileName(DatabaseTransaction transaction, int ownerNumber, char type, ref string name, long profileID)
		{
			if (ProfileNameExists(transaction, ownerNumber, type, name, profileID))
			{
				int counter = 1;
				string candidate;
				do
				{
					// The counter is incremented before its first use, so the first candidate is "
					// (2)" and never " (1)".
					counter++;
					candidate = name + " (" + counter.ToString() + ")";
				}
				while (ProfileNameExists(transaction, ownerNumber, type, candidate, profileID));

				name = candidate;
			}
		}

		/// <summary>
		/// The profile being renamed or moved is excluded, so keeping its own name is not a clash.
		/// </summary>
		private bool ProfileNameExists(DatabaseTransaction transaction, int ownerNumber, char type, string name, long excludedProfileID)
		{
			using (var command = xlf.CreateCommandWithTransaction(transaction))
			{
				command.CommandText = "select \"NAME\" from \"PROFILES_\" where \"OWNER\" = @OWNERNUMBER and \"TYPE\" = @TYPE and \"PROFILEID\" <> @EXCLUDEDPROFILEID";
				command.Parameters.AddWithValue("@OWNERNUMBER", ownerNumber);
				command.Parameters.AddWithValue("@TYPE", type.ToString());
				command.Parameters.AddWithValue("@EXCLUDEDPROFILEID", excludedProfileID);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// Matching is case-insensitive with the invariant culture and is done in
						// memory over every name of that owner and type, not in SQL.
						if (string.Compare(reader.GetString(0), name, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							return true;
						}
					}

					return false;
				}
			}
		}

		#endregion

		public void MaintainDatabase()
		{
			Terminal.WriteLine("Waiting for exclusive database access...");
			// This is the only call here that passes true as the fourth Enter argument. The
			// messages around it say it waits for exclusive database access before maintenance.
			using (xle.Enter(true, 15000, false, true, nameof(MaintainDatabase)))
			{
				Terminal.WriteLine("Exclusive database access acquired.");
				Terminal.WriteLine("Running database maintenance...");
				using (Terminal.BeginProgress())
				{
					// The progress object from Terminal is handed to the maintenance run inside
					// the BeginProgress scope, which is disposed when maintenance ends.
					xlf.RunMaintenance(Terminal.GetProgress());
				}
			}
		}

		#region User Preferences

		/// <summary>
		/// Inserts the preference or overwrites its value, keyed by owner number and name.
		/// </summary>
		public void SaveUserPreferences(string owner, string name, string value)
		{
			using (xle.Enter(false, 15000, false, false, nameof(SaveUserPreferences)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					int ownerNumber = GetOrCreateProfileOwnerNumber(transaction, owner);

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						// The merge source selects the owner's row from PROFILEOWNERS_. When that
						// row is missing, the source is empty and nothing is written. The casts
						// give the source columns typed string values for the comparison and the
						// insert.
						command.CommandText = "    merge into \"USERPREFERENCES_\" as target ";
						command.CommandText += "    using ( ";
						command.CommandText += "        select \"OWNERNUMBER\", cast(@NAME as nvarchar(254)) NAME, cast(@VALUE as nvarchar(254)) \"VALUE\" ";
						command.CommandText += "        from \"PROFILEOWNERS_\" ";
						command.CommandText += "        where \"OWNERNUMBER\" = @OWNERNUMBER ";
						command.CommandText += "    ) as source ";
						command.CommandText += "    on (target.\"OWNERNUMBER\" = source.\"OWNERNUMBER\" and target.NAME = source.NAME) ";
						command.CommandText += "        when matched then ";
						command.CommandText += "            update set \"VALUE\" = source.\"VALUE\" ";
						command.CommandText += "        when not matched then insert ( ";
						command.CommandText += "             \"OWNERNUMBER\" ";
						command.CommandText += "            ,NAME ";
						command.CommandText += "            ,\"VALUE\" ";
						command.CommandText += "        ) values (@OWNERNUMBER, @NAME, @VALUE); ";

						command.Parameters.AddWithValue("@OWNERNUMBER", ownerNumber);
						command.Parameters.AddWithValue("@NAME", name);
						command.Parameters.AddWithValue("@VALUE", value);

						command.ExecuteNonQuery();
					}

					transaction.Commit();
				}
			}
		}

		/// <summary>
		/// Returns the names of all preferences of this owner whose value equals value, sorted with
		/// the default string comparer. When nothing matches, the list is empty.
		/// </summary>
		public List<string> GetUserPreferenceNames(string owner, string value)
		{
			using (xle.Enter(false, 15000, false, false, nameof(GetUserPreferenceNames)))
			{
				List<string> result = new List<string>();
				using (var transaction = xlf.ReadCommitted(false))
				{
					int ownerNumber = GetOrCreateProfileOwnerNumber(transaction, owner);
					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "select NAME from \"USERPREFERENCES_\" where \"OWNERNUMBER\" = @OWNERNUMBER and \"VALUE\" = @VALUE";
						command.Parameters.AddWithValue("@OWNERNUMBER", ownerNumber);
						command.Parameters.AddWithValue("@VALUE", value);

						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								result.Add(reader.GetString(0));
							}
						}
					}

					transaction.Commit();
				}

				result.Sort();
				return result;
			}
		}

		/// <summary>
		/// Reads one preference value by owner and name. A missing preference throws
		/// ServerException with ResourceNotFound, not a null result.
		/// </summary>
		public string GetUserPreference(string owner, string name, string value)
		{
			using (xle.Enter(false, 15000, false, false, nameof(GetUserPreference)))
			{
				string result;
				using (var transaction = xlf.ReadCommitted(false))
				{
					int ownerNumber = GetOrCreateProfileOwnerNumber(transaction, owner);

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "select \"VALUE\" from \"USERPREFERENCES_\" where \"OWNERNUMBER\" = @OWNERNUMBER and NAME = @NAME";
						command.Parameters.AddWithValue("@OWNERNUMBER", ownerNumber);
						command.Parameters.AddWithValue("@NAME", name);
						command.Parameters.AddWithValue("@VALUE", value);

						using (var reader = command.ExecuteReader())
						{
							if (!reader.Read())
							{
								throw new ServerException("Parameter was not found.", ApiErrorCode.ResourceNotFound);
							}

							result = reader.GetString(0);
						}
					}

					transaction.Commit();
				}

				return result;
			}
		}

		/// <summary>
		/// Stores the preference with the same merge as SaveUserPreferences. It then adds a row to
		/// USERPREFERENCEEXECUTIONS_ in the same transaction, so both writes commit together.
		/// </summary>
		public void SetUserPreference(string owner, string name, string value, string serverSideExecution)
		{
			using (xle.Enter(false, 15000, false, false, nameof(SetUserPreference)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					int ownerNumber = GetOrCreateProfileOwnerNumber(transaction, owner);

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "    merge into \"USERPREFERENCES_\" as target ";
						command.CommandText += "    using ( ";
						command.CommandText += "        select \"OWNERNUMBER\", cast(@NAME as nvarchar(254)) NAME, cast(@VALUE as nvarchar(254)) \"VALUE\" ";
						command.CommandText += "        from \"PROFILEOWNERS_\" ";
						command.CommandText += "        where \"OWNERNUMBER\" = @OWNERNUMBER ";
						command.CommandText += "    ) as source ";
						command.CommandText += "    on (target.\"OWNERNUMBER\" = source.\"OWNERNUMBER\" and target.NAME = source.NAME) ";
						command.CommandText += "        when matched then ";
						command.CommandText += "            update set \"VALUE\" = source.\"VALUE\" ";
						command.CommandText += "        when not matched then insert ( ";
						command.CommandText += "             \"OWNERNUMBER\" ";
						command.CommandText += "            ,NAME ";
						command.CommandText += "            ,\"VALUE\" ";
						command.CommandText += "        ) values (@OWNERNUMBER, @NAME, @VALUE); ";
						command.Parameters.AddWithValue("@OWNERNUMBER", ownerNumber);
						command.Parameters.AddWithValue("@NAME", name);
						command.Parameters.AddWithValue("@VALUE", value);
						command.ExecuteNonQuery();

						// The command object is reused, so @OWNERNUMBER and @NAME from the merge
						// stay bound and are used again by this insert. Only the new parameters
						// are added.
						long executionID = xlf.GetNewID(transaction, "USERPREFERENCEEXECUTIONS_", "EXECUTIONID");
						command.CommandText = "insert into \"USERPREFERENCEEXECUTIONS_\" (\"EXECUTIONID\", \"OWNERNUMBER\", NAME, \"SERVERSIDEEXECUTION\") values (@EXECUTIONID, @OWNERNUMBER, @NAME, @SERVERSIDEEXECUTION)";
						command.Parameters.AddWithValue("@EXECUTIONID", executionID);
						// A null serverSideExecution is stored as an empty string.
						command.Parameters.AddWithValue("@SERVERSIDEEXECUTION", serverSideExecution ?? string.Empty);
						command.ExecuteNonQuery();
					}

					transaction.Commit();
				}
			}
		}

		/// <summary>
		/// Replaces the owner's whole list of this type. The delete and the inserts share one
		/// transaction, so on commit readers see either the old list or the complete new one. An
		/// empty entries array leaves the list empty.
		/// </summary>
		public void ReplaceUserList(string owner, string type, string[] entries)
		{
			using (xle.Enter(false, 15000, false, false, nameof(ReplaceUserList)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					int ownerNumber = GetOrCreateProfileOwnerNumber(transaction, owner);

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "delete from \"USERLISTS_\" where \"OWNERNUMBER\" = @OWNERNUMBER and \"TYPE\" = @TYPE";
						command.Parameters.AddWithValue("@OWNERNUMBER", ownerNumber);
						command.Parameters.AddWithValue("@TYPE", type);
						command.ExecuteNonQuery();

						command.CommandText = "insert into \"USERLISTS_\" (\"ENTRYID\", \"OWNERNUMBER\", \"TYPE\", \"ENTRY\") values (@ENTRYID, @OWNERNUMBER, @TYPE, @ENTRY)";
						// Both parameters are added once with fixed types, and only their values
						// change per entry. Parameters from the delete are reused as they are.
						command.Parameters.Add("@ENTRYID", FbDbType.BigInt);
						command.Parameters.Add("@ENTRY", FbDbType.VarChar);
						foreach (string entry in entries)
						{
							// Each entry gets its own new ENTRYID from xlf within the transaction.
							long entryID = xlf.GetNewID(transaction, "USERLISTS_", "ENTRYID");
							command.Parameters["@ENTRYID"].Value = entryID;
							command.Parameters["@ENTRY"].Value = entry;
							command.ExecuteNonQuery();
						}
					}

					transaction.Commit();
				}
			}
		}

		#endregion

		#region Scheduled Tasks

		/// <summary>
		/// Returns text with an owner line followed by a name line for each task. Rows are ordered
		/// by owner and name, so rows of one owner are adjacent.
		/// </summary>
		public string GetScheduledTasks()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			using (xle.Enter(false, 15000, false, false, nameof(GetScheduledTasks)))
			{
				using (var transaction = xlf.ReadCommitted(false))
				{
					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "select \"OWNER\", \"NAME\" from \"SCHEDULEDTASKS_\" order by \"OWNER\", \"NAME\"";
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								string owner = reader.GetString(0);
								string name = reader.GetString(1);

								result.AppendLine(owner);
								result.AppendLine(name);
							}
						}
					}

					transaction.Commit();
				}
			}

			return result.ToString();
		}

		#endregion

		/// <summary>
		/// Sleeps for the given number of seconds, optionally while holding xle. Reason 2 enters
		/// with false, reasons 3 and 4 enter with true, and any other reason sleeps without
		/// entering.
		/// </summary>
		public void Wait(int seconds, int reason)
		{
			IDisposable locker = null;
			// The timeout is 5000, which is shorter than the 15000 the database methods use.
			const int KEEP_LOCKED_TIMEOUT = 5 * 1000;

			switch (reason)
			{
				case 2:
					{
						locker = xle.Enter(false, KEEP_LOCKED_TIMEOUT, false, false, nameof(Wait));
						break;
					}

				case 3:
					{
						locker = xle.Enter(true, KEEP_LOCKED_TIMEOUT, false, false, nameof(Wait));
						break;
					}

				case 4:
					{
						locker = xle.Enter(true, KEEP_LOCKED_TIMEOUT, false, false, nameof(Wait));
						break;
					}
			}

			System.Threading.Thread.Sleep(seconds * 1000);
			// Disposing the entered scope releases it after the sleep. DisposeAndNull is also
			// called when reason matched no case and locker is still null.
			DisposeUtil.DisposeAndNull(ref locker);
		}

		/// <summary>
		/// Stores a report with its serialized contents. When a profile ID is given, the report
		/// also becomes that profile's LASTREPORTID, in the same transaction.
		/// </summary>
		public void CreateReport(
			string owner,
			long? profileID,
			string fileName,
			char mimeType,
			int reportTypeID,
			DateTime startTime,
			DateTime endTime,
			string messageID,
			int mailCount,
			Report report)
		{
			using (xle.Enter(false, 15000, false, false, nameof(CreateReport)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					int ownerNumber = GetOrCreateProfileOwnerNumber(transaction, owner);
					// The ID is taken before the insert because the same value is needed again for
					// the profile update.
					long reportID = xlf.GetNewID(transaction, "REPORTS_", "REPORTID");

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "insert into \"REPORTS_\" (\"REPORTID\", \"OWNERNUMBER\", \"PROFILEID\", \"FILENAME\", \"MIMETYPE\", \"REPORTTYPEID\", \"BEGINTIME\", \"ENDTIME\", \"MESSAGEID\", \"MAILCOUNT\", \"FILECONTENTS\" ) values ( @REPORTID, @OWNERNUMBER, @PROFILEID, @FILENAME, @MIMETYPE, @REPORTTYPEID, @BEGINTIME, @ENDTIME, @MESSAGEID, @MAILCOUNT, @FILECONTENTS )";
						FbParameterUtil.Add(command.Parameters, "@REPORTID", (long?)reportID);
						FbParameterUtil.Add(command.Parameters, "@OWNERNUMBER", (int?)ownerNumber);
						FbParameterUtil.Add(command.Parameters, "@PROFILEID", profileID);
						// Text parameters are added with explicit sizes: 255 for file name and
						// message ID, and 1 for the MIME type character.
						FbParameterUtil.Add(command.Parameters, "@FILENAME", 255, fileName);
						FbParameterUtil.Add(command.Parameters, "@MIMETYPE", 1, mimeType.ToString());
						FbParameterUtil.Add(command.Parameters, "@REPORTTYPEID", (int?)reportTypeID);
						FbParameterUtil.Add(command.Parameters, "@BEGINTIME", (DateTime?)startTime);
						FbParameterUtil.Add(command.Parameters, "@ENDTIME", (DateTime?)endTime);
						FbParameterUtil.Add(command.Parameters, "@MESSAGEID", 255, messageID);
						FbParameterUtil.Add(command.Parameters, "@MAILCOUNT", (int?)mailCount);
						// The Report is stored as bytes, and GetReport reads it back with
						// Report.FromBytes.
						FbParameterUtil.Add(command.Parameters, "@FILECONTENTS", report.ToBytes());
						command.ExecuteNonQuery();
					}

					if (profileID.HasValue)
					{
						using (var command = xlf.CreateCommandWithTransaction(transaction))
						{
							command.CommandText = "update \"PROFILES_\" set \"LASTREPORTID\" = @LASTREPORTID where \"PROFILEID\" = @PROFILEID";
							FbParameterUtil.Add(command.Parameters, "@LASTREPORTID", (long?)reportID);
							FbParameterUtil.Add(command.Parameters, "@PROFILEID", profileID);
							command.ExecuteNonQuery();
						}
					}

					transaction.Commit();
				}
			}
		}

		/// <summary>
		/// The out values are set to defaults first, so they are assigned on every path. A missing
		/// ID throws UserErrorException after the transaction has been committed and closed.
		/// </summary>
		public Report GetReport(long reportID, out string fileName, out char mimeType)
		{
			Report report = null;
			fileName = null;
			mimeType = '\0';

			using (xle.Enter(false, 15000, false, false, nameof(GetReport)))
			{
				using (var transaction = xlf.ReadCommitted(true))
				{
					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						command.CommandText = "select \"FILECONTENTS\", \"FILENAME\", \"MIMETYPE\" from \"REPORTS_\" where \"REPORTID\" = @REPORTID";
						FbParameterUtil.Add(command.Parameters, "@REPORTID", (long?)reportID);

						using (var reader = command.ExecuteReader())
						{
							if (reader.Read())
							{
								report = Report.FromBytes((byte[])reader.GetValue(0));
								// A null FILENAME comes back as a null fileName instead of
								// throwing.
								fileName = reader.GetValue(1) as string;
								mimeType = reader.GetString(2)[0];
							}
						}
					}

					transaction.Commit();
				}
			}

			if (report == null)
			{
				throw new UserErrorException(DynamicResources.RalviRio_RequestedReportNotAvailable);
			}

			return report;
		}

		#region Worker Results

		/// <summary>
		/// Filters by date only when the range is Custom. Other range types add no time condition.
		/// Profile ID and name filters are added when they are given, and rows come back in no set
		/// order.
		/// </summary>
		public WorkerResultInfoList GetWorkerResultInfos(DateRange dateRange, long? profileID, string profileName)
		{
			using (xle.Enter(false, 15000, false, false, nameof(GetWorkerResultInfos)))
			{
				using (var transaction = xlf.ReadCommitted(false))
				{
					WorkerResultInfoList result = new WorkerResultInfoList();

					using (var command = xlf.CreateCommandWithTransaction(transaction))
					{
						var script = new System.Text.StringBuilder();
						script.Append("select \"WORKERRESULTID\", \"USERNAME\", \"PROFILEID\", \"PROFILENAME\", \"WORKERTYPEY\", \"RESULTY\", \"BEGINTIME\", \"ENDTIME\", \"MACHINENAME\", \"ITEMSARCHIVED\", \"TEMPNAME\", \"REPORTTYPEID\" ");
						script.Append("from \"WORKERRESULTS_\" ");
						var conditions = new List<string>();

						if (dateRange.Type == DateRangeType.Custom)
						{
							// The range is half-open on BEGINTIME: FromIncluding is included and
							// ToExcluding is not. For example, the 1st to the 2nd covers only
							// results that started on the 1st.
							conditions.Add("\"BEGINTIME\" >= @FROM and \"BEGINTIME\" < @TO ");
							FbParameterUtil.Add(command.Parameters, "@FROM", (DateTime?)dateRange.FromIncluding);
							FbParameterUtil.Add(command.Parameters, "@TO", (DateTime?)dateRange.ToExcluding);
						}

						if (profileID.HasValue)
						{
							conditions.Add("\"PROFILEID\" = @PROFILEID ");
							FbParameterUtil.Add(command.Parameters, "@PROFILEID", profileID);
						}

						if (profileName != null)
						{
							conditions.Add("\"PROFILENAME\" = @PROFILENAME ");
							command.Parameters.AddWithValue("@PROFILENAME", profileName);
						}

						// Collected conditions are joined into "where c0 and c1 ...". With no
						// conditions, no where clause is written.
						for (int i = 0; i < conditions.Count; i++)
						{
							if (i == 0)
							{
								script.Append("where ");
							}
							else
							{
								script.Append("and ");
							}

							script.Append(" ");
							script.Append(conditions[i]);
							script.Append(" ");
						}

						command.CommandText = script.ToString();

						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								WorkerResultInfo workerResultInfo = new WorkerResultInfo();
								workerResultInfo.WorkerResultID = reader.GetInt64(0);
								workerResultInfo.UserName = reader.GetValue(1) as string;
								if (!reader.IsDBNull(2))
								{
									workerResultInfo.ProfileID = reader.GetInt64(2);
								}

								workerResultInfo.ProfileName = reader.GetValue(3) as string;
								// WORKERTYPEY is text, and only its first character is kept as the
								// type.
								workerResultInfo.Type = reader.GetString(4)[0];
								workerResultInfo.Result = (ManagedWorkerResultType)reader.GetInt32(5);
								workerResultInfo.StartTime = reader.GetDateTime(6);
								workerResultInfo.CompleteTime = reader.GetDateTime(7);
								workerResultInfo.MachineName = reader.GetValue(8) as string;
								workerResultInfo.ItemsArchived = reader.GetInt32(9);
								if (!reader.IsDBNull(10))
								{
									workerResultInfo.TempName = reader.GetString(10);
								}

								result.Add(workerResultInfo);
							}
						}
					}

					transaction.Commit();
					return result;
				}
			}
		}

		/// <summary>
		/// Reads groups through ActiveDirectory while xle is held. Any failure is logged, recorded
		/// in LastErrorInformation and rethrown with a localized message that keeps the original as
		/// its inner exception.
		/// </summary>
		public DirectoryGroupInfo[] GetDirectoryGroups()
		{
			try
			{
				using (xle.Enter(false, 15000, false, false, nameof(GetDirectoryGroups)))
				{
					return ActiveDirectory.GetDirectoryGroups(this, xkz);
				}
			}
			catch (Exception exception)
			{
				RalviRio.Common.DebugLog.LogError("Failed to get directory groups.", exception);
				LastErrorInformation.Create(exception);
				throw new Exception(DynamicResources.FailedToGetDirectoryGroups(LastErrorInformation.GetText(exception)), exception);
			}
		}

		/// <summary>
		/// Handles errors the same way as GetDirectoryGroups, but calls ActiveDirectory without
		/// entering xle.
		/// </summary>
		public DirectoryUserInfo[] GetDirectoryUsers()
		{
			try
			{
				return ActiveDirectory.GetDirectoryUsers(this, xkz).ToArray();
			}
			catch (Exception exception)
			{
				RalviRio.Common.DebugLog.LogError("Failed to get directory users.", exception);
				LastErrorInformation.Create(exception);
				throw new Exception(DynamicResources.FailedToGetDirectoryUsers(LastErrorInformation.GetText(exception)), exception);
			}
		}

		#endregion

		/// <summary>
		/// Runs the timed steps in a fixed order. The state argument is not used. An exception in
		/// any step skips the remaining steps for that pass and is only logged.
		/// </summary>
		private void DisposeSlowly(object state)
		{
			// Nothing runs while the server is stopping.
			if (ServerState.IsStopping)
			{
				return;
			}

			// With a debugger attached, the steps run only when the RunTimedTasks value in the
			// 32-bit registry view is "1", ignoring case. A missing value skips them.
			if (System.Diagnostics.Debugger.IsAttached)
			{
				string debugSetting = ConvertUtil.ToStringOrNull(RegistryUtil.GetValue(RegistryHive.LocalMachine, "SOFTWARE\\RalviRio\\Debug", "RunTimedTasks", RegistryView.Registry32));
				if (!(debugSetting?.Equals("1", StringComparison.InvariantCultureIgnoreCase) ?? false))
				{
					return;
				}
			}

			try
			{
				// Sets this thread's UI culture to the process UI culture, so localized text
				// produced by these steps uses it.
				Thread.CurrentThread.CurrentUICulture = MSEnv.ProcessUICulture;
				UpdateTimedTasks();
				WriteLicenseFileToRegistryIfNewer();
				CheckForExpiredWebClientSessions();
				CheckForRalviRioUpdateStatus();
				CheckForWebClientUpdateStatus();
				RefreshWebClientFiles();
				CheckForRalviRioLicenseUpdates();
			}
			catch (Exception exception)
			{
				DebugLog.LogException(nameof(RalviRio_), exception, "Saving databases during normal shutdown failed.", 4765);
			}
		}

		/// <summary>
		/// Does nothing unless the instance is Ok, checks are enabled and the time stored in xkw
		/// has passed. A valid reply whose EqualityInfo differs from the current license is stored
		/// and triggers InvalidateLicenseInfo.
		/// </summary>
		public void CheckForRalviRioLicenseUpdates()
		{
			if (InstanceState.Status != InstanceStatus.Ok)
			{
				return;
			}

			if (!LicenseUpdateCheckSettings.Enabled)
			{
				return;
			}

			if (xkw > DateTime.UtcNow)
			{
				return;
			}

			// The next check time is set before the attempt, so a check that fails or returns
			// early is not retried before that time.
			xkw = DateTimeUtil.Randomize(DateTime.UtcNow, 1200, 1680);

			try
			{
				var licenseInfo = GetLicenseInfo?.Invoke();
				if (licenseInfo == null)
				{
					DebugLog.LogError("Cannot check for updates, because no valid license is registered.");
					return;
				}

				// Trial product keys are never sent for an update check.
				if (licenseInfo.IsTrialProductKey)
				{
					return;
				}

				var checkMessageIn = new MSLicenseV3();
				// The current license is decoded only to read its LicenseID, which decides whether
				// update checks are enabled for it.
				checkMessageIn.SetBase64Representation(licenseInfo.Info);

				if (!LicenseUpdateClient.IsUpdateCheckEnabled(checkMessageIn.LicenseID))
				{
					return;
				}

				// The product key is trimmed and upper-cased with the invariant culture, and the
				// customer name is trimmed, before they are sent.
				string productKey = licenseInfo.ProductKey.Trim().ToUpperInvariant();
				string customerName = licenseInfo.CustomerName.Trim();
				string machineName = Environment.MachineName;
				string ralvirioVersion = MSEnv.AppVersion;
				string osName = MSEnv.OperatingSystemDisplayName;

				string messageOut = LicenseUpdateClient.RequestLicenseUpdate(productKey, customerName, machineName, ralvirioVersion, osName);
				if (messageOut == null)
				{
					DebugLog.LogError("Failed to calculate SHA256 hash for license check.");
					return;
				}

				var checkMessageOut = new MSLicenseV3();
				checkMessageOut.SetBase64Representation(messageOut);

				// The reply is used only when it validates as MSLicenseOK. Any other result is
				// logged with its value and the stored license stays unchanged.
				var checkResult = checkMessageOut.ValidateLicense();
				if (checkResult == MSLicenseV3.ValidateLicenseResult.MSLicenseOK)
				{
					// When EqualityInfo is equal, the reply is not written and the cached license
					// info is left as it is.
					if (licenseInfo.EqualityInfo != checkMessageOut.EqualityInfo)
					{
						MyLicenseKeyValueStore.SetBase64Value(messageOut);
						DebugLog.LogInformation("Successfully updated license status from update server.");
						InvalidateLicenseInfo?.Invoke();
					}
				}
				else
				{
					DebugLog.LogError(string.Format("The license update server returned an invalid result (value={0}).", checkResult));
				}
			}
			catch (Exception exception)
			{
				DebugLog.LogException(nameof(RalviRio_), exception, "Failed to check for RalviRio update status.", 4832);
			}
		}

		/// <summary>
		/// Returns true only when a new status was fetched and built. It returns false when the
		/// timer has not run out and resetTimer is false, or when any step throws.
		/// </summary>
		public bool BuildRalviRioUpdateStatus(bool resetTimer)
		{
			bool result;
			try
			{
				// Synchronize only once in every time span between two builds
				if (!resetTimer && UpdateStatus.NextCheckUTC > DateTime.UtcNow)
				{
					result = false;
					return result;
				}

				DebugLog.LogInformation("Refreshed the RalviRio update status.");

				// The next check time is moved forward before the request, so a failed request is
				// not retried until that time unless resetTimer is true.
				UpdateStatus.NextCheckUTC = DateTimeUtil.Randomize(DateTime.UtcNow, 1200, 1680);

				UpdateCheckResponse response = UpdateCheckClient.CheckServerUpdate(GetLicenseInfo?.Invoke().ProductKey);
				UpdateStatus.Build(response);
				result = true;
			}
			catch (Exception exception)
			{
				DebugLog.LogException(nameof(RalviRio_), exception, "Failed to build the RalviRio update status.", 4857);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Downloads the web client package from the URL in UpdateStatusWebClient. The package is
		/// handed to ReloadWebclientFileSystem only when its SHA-256 hex text equals the reported
		/// hash exactly.
		/// </summary>
		private DownloadFileWebClientStatus DownloadWebClientFile()
		{
			DownloadFileWebClientStatus result;
			try
			{
				if (UpdateStatusWebClient.Status == UpdateStatusResult.NoUpdateAvailable)
				{
					DebugLog.LogWarning("An update of the web client is not available.");
					result = DownloadFileWebClientStatus.NoUpdateAvailable;
					return result;
				}
				if (string.IsNullOrEmpty(UpdateStatusWebClient.JsFileDownloadUrl))
				{
					DebugLog.LogError("The download URL is not set.");
					result = DownloadFileWebClientStatus.Failure;
					return result;
				}

				DebugLog.LogInformation("Download a new web client...");
				byte[] checkMessage;
				using (WebClient webClient = new WebClient())
				{
					checkMessage = webClient.DownloadData(UpdateStatusWebClient.JsFileDownloadUrl);
				}

				string sha256HashText = HashUtil.CalculateSha256HashFileAsHex(checkMessage);
				// The comparison is an ordinal string comparison, so the hex case of both hashes
				// must match as well as the digits.
				if (sha256HashText != UpdateStatusWebClient.JsFileSha256Hash)
				{
					DebugLog.LogError("The hash value of the downloaded web client mismatches with the one reported by ralvirio.de.");
					result = DownloadFileWebClientStatus.Failure;
					return result;
				}

				ReloadWebclientFileSystem?.Invoke(checkMessage);
				result = DownloadFileWebClientStatus.Success;
			}
			catch (Exception exception)
			{
				DebugLog.LogException(nameof(RalviRio_), exception, "Failed to download the web client.", 4894);
				result = DownloadFileWebClientStatus.Failure;
			}
			return result;
		}

		/// <summary>
		/// Returns true, so nothing is downloaded, when no status exists or its status is Unknown.
		/// Otherwise it compares the installed version with the version the update server serves.
		/// </summary>
		private bool WebClientVersionMatches()
		{
			if (UpdateStatusWebClient == null)
			{
				return true;
			}
			if (UpdateStatusWebClient.Status == UpdateStatusResult.Unknown)
			{
				return true;
			}
			// The installed version comes from GetWebClientVersion. When that delegate is missing
			// or returns null, MSEnv.AppVersion is used instead.
			if (string.Equals(GetWebClientVersion?.Invoke() ?? MSEnv.AppVersion, UpdateStatusWebClient.VersionServedByUpdateServer, StringComparison.Ordinal))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false without contacting the server when the timer has not run out and
		/// resetTimer is false, or when no web client version is available.
		/// </summary>
		public bool BuildWebClientUpdateStatus(bool resetTimer)
		{
			bool result;
			try
			{
				// Synchronize only once in every time span between two builds
				if (!resetTimer && UpdateStatusWebClient.NextCheckUTC > DateTime.UtcNow)
				{
					result = false;
					return result;
				}

				string webClientVersion = GetWebClientVersion?.Invoke();
				if (webClientVersion == null)
				{
					result = false;
					return result;
				}
				// The next check is based on midnight of the next local day, passed to
				// RotateAbsolute with 1 and 4 and then converted to UTC.
				UpdateStatusWebClient.NextCheckUTC = DateTimeUtil.RotateAbsolute(DateTime.Now.AddDays(1.0).Date, 1, 4).ToUniversalTime();

				DebugLog.LogInformation("Refreshed the update status of webclient.");

				UpdateCheckResponse response = UpdateCheckClient.CheckWebClientUpdate(webClientVersion, GetLicenseInfo?.Invoke().ProductKey);
				// The status object is rebuilt while xlu is locked, so code that locks xlu never
				// sees a half-built status.
				lock (xlu)
				{
					UpdateStatusWebClient.Build(response);
				}
				result = true;
			}
			catch (Exception exception)
			{
				DebugLog.LogException(nameof(RalviRio_), exception, "Failed to build the WebClient update status.", 4941);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Forces a status refresh and downloads only when the installed and served versions
		/// differ. It returns NothingToDownload when they match, and Failure when the instance is
		/// not Ok or the refresh failed.
		/// </summary>
		public DownloadFileWebClientStatus CheckForNewWebClientFiles()
		{
			if (InstanceState.Status != InstanceStatus.Ok)
			{
				return DownloadFileWebClientStatus.Failure;
			}

			if (BuildWebClientUpdateStatus(true))
			{
				if (!WebClientVersionMatches())
				{
					// Starts as Failure, so an exception that escapes the download leaves Failure
					// as the result.
					DownloadFileWebClientStatus result = DownloadFileWebClientStatus.Failure;
					try
					{
						result = DownloadWebClientFile();
					}
					catch (Exception exception)
					{
						DebugLog.LogException(nameof(RalviRio_), exception, "Failed to refresh the web client.", 4962);
					}

					if (result == DownloadFileWebClientStatus.Success)
					{
						try
						{
							// After a successful download the status is refreshed again, so it
							// reflects the newly loaded web client version. A failure here is
							// logged and does not change the Success result.
							BuildWebClientUpdateStatus(true);
						}
						catch (Exception exception2)
						{
							DebugLog.LogException(nameof(RalviRio_), exception2, "Failed to refresh the web client.", 4973);
						}
					}

					return result;
				}
				return DownloadFileWebClientStatus.NothingToDownload;
			}
			return DownloadFileWebClientStatus.Failure;
		}
	}
}
