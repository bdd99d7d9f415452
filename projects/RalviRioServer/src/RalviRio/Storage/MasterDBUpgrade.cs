/*
 * Runs one-time upgrade steps against the embedded Firebird configuration database, choosing them
 * by a version key. xje runs its steps in a transaction the caller supplies and never commits it,
 * while xjf takes no transaction and its steps open, commit and dispose their own. Most steps read
 * every row of interest into a list, close the reader, then issue one parameterised update per row
 * on the same transaction. Many steps return early when hf.qp.hkj is ProductType.Home.
 * ReencryptSecrets swaps the shared hf.qp.hko delegate for its whole run and restores it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RalviRio.Common;
using RalviRio.Common.Types;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Storage.FirebirdEmbedded;
namespace RalviRio.Storage
{
	
	/// <summary>
	/// Stateless holder of the upgrade steps; every member is static and gets all it needs through
	/// its parameters.
	/// </summary>
	internal sealed class MasterDBUpgrade
	{
		/// <summary>
		/// Compares version with each stored key in turn and runs at most one branch; an unmatched
		/// version changes nothing. Steps in a branch run in the order written and share the
		/// caller's transaction, so a failure in a later step reaches the caller with the earlier
		/// writes still uncommitted.
		/// </summary>
		internal static void xje(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context, string version)
		{
			if (version == az.ctz.Get(194962))
			{
				MigrateUserNamesAndFileGroups(database, transaction, context);
			}
			else if (version == az.ctz.Get(194971))
			{
				MigrateFileGroupsAndDefaults(database, transaction, context);
			}
			else if (version == az.ctz.Get(194976))
			{
				MigrateCertificateProperties(database, transaction, context);
				MigrateServerCertificate(database, transaction, context);
				FixMonthlyJobSchedule(database, transaction, context);
			}
			else if (version == az.ctz.Get(194981))
			{
				MigrateSmtpSettings(database, transaction, context);
			}
			else if (version == az.ctz.Get(194986))
			{
				ExtendColumnSize(database, transaction, context);
			}
			else if (version == az.ctz.Get(194991))
			{
				MigrateRetentionPolicies(database, transaction);
			}
			else if (version == az.ctz.Get(194996))
			{
				SetDefaultSetting(database, transaction);
				NameUnnamedRetentionPolicies(database, transaction);
			}
			else if (version == az.ctz.Get(195001))
			{
				MigrateDependentSetting(database, transaction);
			}
			else if (version == az.ctz.Get(195006))
			{
				AddPropertyToAllEntries(database, transaction, context);
			}
			else if (version == az.ctz.Get(195011))
			{
				MigrateAutoArchiveStoreSettings(database, transaction, context);
			}
		}
		/// <summary>
		/// Steps that manage their own transactions. The key compared against 194976 is also
		/// matched in xje, so one version can take both the certificate branch there and
		/// ReencryptSecrets here.
		/// </summary>
		internal static void xjf(FirebirdEmbeddedDatabase database, string version)
		{
			if (version == az.ctz.Get(195016))
			{
				RehashUserPasswords(database);
			}
			else if (version == az.ctz.Get(194976))
			{
				ReencryptSecrets(database);
			}
		}
		/// <summary>
		/// Step order is fixed: the database.ydv call runs first, then the reference rows are
		/// rewritten, then the file-group rows.
		/// </summary>
		private static void MigrateUserNamesAndFileGroups(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			database.ydv(transaction, az.ctz.Get(195021), az.ctz.Get(195042));
			DebugLog.hbj(az.ctz.Get(195051));
			// The context must be an fl.bqd; any other object, including null, aborts the step
			// with an exception.
			fl.bqd upgradeContext = context as fl.bqd;
			if (upgradeContext == null)
			{
				throw new Exception(az.ctz.Get(195164));
			}
			// Lookup from the second column of each reference row to the value written back; a row
			// whose id is missing makes the indexer throw KeyNotFoundException and the whole step
			// fails.
			Dictionary<long, string> names = upgradeContext.__n1180e307c51e358be2a2b8e9();
			// Rows are buffered first so no reader is still open when the updates run on the same
			// transaction.
			List<KeyValuePair<long, long>> references = new List<KeyValuePair<long, long>>();
			using (FbCommand selectCommand = database.ydk(transaction))
			{
				selectCommand.CommandText = az.ctz.Get(195213);
				using (FbDataReader reader = selectCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						references.Add(new KeyValuePair<long, long>(reader.GetInt64(0), reader.GetInt64(1)));
					}
				}
			}
			// One update per buffered row: the looked-up value goes into the first parameter and
			// the row's first column selects the target.
			foreach (KeyValuePair<long, long> reference in references)
			{
				using (FbCommand updateCommand = database.ydk(transaction))
				{
					updateCommand.CommandText = az.ctz.Get(195274);
					updateCommand.Parameters.AddWithValue(az.ctz.Get(188264), names[reference.Value]);
					updateCommand.Parameters.AddWithValue(az.ctz.Get(195375), reference.Key);
					updateCommand.ExecuteNonQuery();
				}
			}
			DebugLog.hbj(az.ctz.Get(195396));
			List<KeyValuePair<int, string>> fileGroups = new List<KeyValuePair<int, string>>();
			using (FbCommand fileGroupCommand = database.ydk(transaction))
			{
				fileGroupCommand.CommandText = az.ctz.Get(195542);
				using (FbDataReader fileGroupReader = fileGroupCommand.ExecuteReader())
				{
					while (fileGroupReader.Read())
					{
						fileGroups.Add(new KeyValuePair<int, string>(fileGroupReader.GetInt32(0), fileGroupReader.GetString(1)));
					}
				}
			}
			foreach (KeyValuePair<int, string> fileGroup in fileGroups)
			{
				string path = fileGroup.Value;
				// Example: "D:/Archive/Group1" becomes "D:\Archive\Group1" and the name becomes
				// "Group1". A path with no separator is used whole as the name.
				path = path.Replace('/', '\\');
				string name = path;
				int separatorIndex = name.LastIndexOf('\\');
				if (separatorIndex != -1)
				{
					name = name.Substring(separatorIndex + 1);
				}
				// A path ending in a separator gives an empty name here; when eq.xb.iyl returns
				// null, a fixed fallback name is used.
				name = (eq.xb.iyl(name) ?? az.ctz.Get(11489));
				// The settings object is built from the normalised path three times, once with a
				// fixed segment appended through Path.Combine; the result of noq() is what gets
				// stored.
				dm.aok settings = dm.aok.nop(path, Path.Combine(path, az.ctz.Get(77108)), path, az.ctz.Get(6867));
				using (FbCommand fileGroupUpdateCommand = database.ydk(transaction))
				{
					fileGroupUpdateCommand.CommandText = az.ctz.Get(195595);
					fileGroupUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195720), name);
					fileGroupUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195729), settings.noq());
					fileGroupUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195746), fileGroup.Key);
					fileGroupUpdateCommand.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Reserialises every file group against the database directory, rewrites related path
		/// settings, may add a scheduled job, updates audit settings and reinserts one set of
		/// entries with new ids.
		/// </summary>
		private static void MigrateFileGroupsAndDefaults(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			// Directory of the database file; the file-group serialiser and the path-prefix test
			// below both use it.
			string databaseDirectory = Path.GetDirectoryName(database.FullPath);
			List<KeyValuePair<int, string>> fileGroups = new List<KeyValuePair<int, string>>();
			using (FbCommand fileGroupCommand = database.ydk(transaction))
			{
				fileGroupCommand.CommandText = az.ctz.Get(195763);
				using (FbDataReader fileGroupReader = fileGroupCommand.ExecuteReader())
				{
					while (fileGroupReader.Read())
					{
						fileGroups.Add(new KeyValuePair<int, string>(fileGroupReader.GetInt32(0), fileGroupReader.GetString(1)));
					}
				}
			}
			DebugLog.hbj(az.ctz.Get(195824));
			foreach (KeyValuePair<int, string> fileGroup in fileGroups)
			{
				dm.aok settings = dm.aok.nor(fileGroup.Value);
				// External file groups, and groups already of the one type checked here, keep
				// their type; every other group gets the other fixed type.
				if (!settings.IsExternalFileGroup && settings.Type != az.ctz.Get(6682))
				{
					settings.Type = az.ctz.Get(6657);
				}
				string serializedSettings;
				// When nos() throws, the error is logged with the group id and noq() is used as a
				// fallback, so every group row is still updated.
				try
				{
					serializedSettings = settings.nos(databaseDirectory);
				}
				catch (Exception ex)
				{
					DebugLog.hbm(string.Format(az.ctz.Get(195958), fileGroup.Key), ex);
					serializedSettings = settings.noq();
				}
				using (FbCommand fileGroupUpdateCommand = database.ydk(transaction))
				{
					fileGroupUpdateCommand.CommandText = az.ctz.Get(196043);
					fileGroupUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195746), fileGroup.Key);
					fileGroupUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195729), serializedSettings);
					fileGroupUpdateCommand.ExecuteNonQuery();
				}
			}
			string path = database.ydg(transaction, az.ctz.Get(146979));
			// The prefix test ignores case, so "c:\data\store" counts as under "C:\Data". A null
			// path skips the rewrite.
			if (path != null && path.StartsWith(databaseDirectory, StringComparison.OrdinalIgnoreCase))
			{
				path = eq.wy.ixb(databaseDirectory, path, false);
				database.ydh(transaction, az.ctz.Get(146979), path);
			}
			// Whatever path holds now, null included, is copied into two further settings.
			database.ydh(transaction, az.ctz.Get(147028), path);
			database.ydh(transaction, az.ctz.Get(147081), path);
			// The job is added only when hf.qp.hkj holds the enum's default value.
			if (hf.qp.hkj == default(ProductType))
			{
				bool enabled = false;
				int ownerId = 0;
				using (FbCommand ownerCommand = database.ydk(transaction))
				{
					ownerCommand.CommandText = az.ctz.Get(196148);
					using (FbDataReader ownerReader = ownerCommand.ExecuteReader())
					{
						// Only the first returned row counts; column 1 is a small integer flag
						// where 1 means enabled, and column 0 is the owner id.
						if (ownerReader.Read())
						{
							enabled = (ownerReader.GetInt16(1) == 1);
							ownerId = ownerReader.GetInt32(0);
						}
					}
				}
				if (enabled)
				{
					using (FbCommand jobCommand = database.ydk(transaction))
					{
						// The id for the new row comes from database.ydl before the insert runs.
						long jobId = database.ydl(transaction, az.ctz.Get(196229), az.ctz.Get(196234));
						dm.anr schedule = new dm.anr
						{
							Enabled = true,
							Kind = dm.anq.FirstDayOfMonthAtTime,
							TimeZoneID = TimeZoneInfo.Local.Id,
							DayOfMonth = new int?(Math.Min(DateTime.Today.Day, 28)),
							Time = new TimeSpan?(new TimeSpan(3, 0, 0))
						};
						jobCommand.CommandText = az.ctz.Get(196243);
						jobCommand.Parameters.AddWithValue(az.ctz.Get(196425), DateTime.UtcNow);
						jobCommand.Parameters.AddWithValue(az.ctz.Get(196446), jobId);
						jobCommand.Parameters.AddWithValue(az.ctz.Get(196455), ownerId);
						jobCommand.Parameters.AddWithValue(az.ctz.Get(195720), az.ctz.Get(196468));
						jobCommand.Parameters.AddWithValue(az.ctz.Get(196501), az.ctz.Get(196514));
						jobCommand.Parameters.AddWithValue(az.ctz.Get(196535), schedule.ngu());
						jobCommand.ExecuteNonQuery();
					}
				}
			}
			// Collects each audit event type whose enabled flag is locked, wrapping each name in a
			// delimiter string.
			List<string> lockedEventTypes = new List<string>();
			foreach (AuditEventType eventType in Enum.GetValues(typeof(AuditEventType)))
			{
				if (dm.anl.Get(eventType).IsEnabledLocked)
				{
					lockedEventTypes.Add(az.ctz.Get(15477) + dm.apw.ogh(eventType) + az.ctz.Get(15477));
				}
			}
			// The names are spliced straight into the statement text, so the statement runs only
			// when at least one type was found and the list is never empty.
			if (lockedEventTypes.Count > 0)
			{
				string eventTypeList = string.Join(az.ctz.Get(5695), lockedEventTypes.ToArray());
				using (FbCommand auditCommand = database.ydk(transaction))
				{
					auditCommand.CommandText = az.ctz.Get(196548) + eventTypeList + az.ctz.Get(16343);
					auditCommand.ExecuteNonQuery();
				}
			}
			List<KeyValuePair<int, string>> entries = new List<KeyValuePair<int, string>>();
			using (FbCommand entryCommand = database.ydk(transaction))
			{
				entryCommand.CommandText = az.ctz.Get(196629);
				using (FbDataReader entryReader = entryCommand.ExecuteReader())
				{
					while (entryReader.Read())
					{
						entries.Add(new KeyValuePair<int, string>(entryReader.GetInt32(0), entryReader.GetString(1)));
					}
				}
			}
			// Each entry is reinserted under a new id: the first statement runs with the old key,
			// then the command text is swapped and three more parameters are added. The old-key
			// parameter stays in the collection for the second statement.
			foreach (KeyValuePair<int, string> entry in entries)
			{
				using (FbCommand entryUpdateCommand = database.ydk(transaction))
				{
					entryUpdateCommand.Parameters.AddWithValue(az.ctz.Get(196702), entry.Key);
					entryUpdateCommand.CommandText = az.ctz.Get(196715);
					entryUpdateCommand.ExecuteNonQuery();
					long newId = database.ydl(transaction, az.ctz.Get(196776), az.ctz.Get(196793));
					entryUpdateCommand.CommandText = az.ctz.Get(196810);
					entryUpdateCommand.Parameters.AddWithValue(az.ctz.Get(188264), entry.Value);
					entryUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195375), newId);
					// Passed as a short so the parameter gets a 16-bit type.
					entryUpdateCommand.Parameters.AddWithValue(az.ctz.Get(196960), (short)255);
					entryUpdateCommand.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Reads every property set holding certificate data, reloads the certificate, stores it
		/// back through hu.aco.kbf and adds its thumbprint as a separate property.
		/// </summary>
		private static void MigrateCertificateProperties(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			DebugLog.hbj(az.ctz.Get(196973));
			List<KeyValuePair<int, string>> entries = new List<KeyValuePair<int, string>>();
			using (FbCommand selectCommand = database.ydk(transaction))
			{
				selectCommand.CommandText = az.ctz.Get(197127);
				using (FbDataReader reader = selectCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						entries.Add(new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
					}
				}
			}
			foreach (KeyValuePair<int, string> entry in entries)
			{
				if (entry.Value != null)
				{
					PropertySet properties = PropertySet.omy(entry.Value);
					string certificateData = properties.__n22525880245f1f7ceeb8128c(az.ctz.Get(6627));
					// Rows without the certificate property or with an empty value are left
					// untouched and not rewritten.
					if (certificateData != null && certificateData.Length != 0)
					{
						// The data is base64 with a fixed password; X509KeyStorageFlags.Exportable
						// keeps the private key exportable, which the re-save that follows relies
						// on.
						X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(certificateData), az.ctz.Get(197224), X509KeyStorageFlags.Exportable);
						properties.__neab79c64b63777cc0b1a0034(az.ctz.Get(6627), hu.aco.kbf(certificate, null));
						properties.__n17fddecc665c9bc81b60c82d(az.ctz.Get(135329), certificate.Thumbprint);
						using (FbCommand updateCommand = database.ydk(transaction))
						{
							updateCommand.CommandText = az.ctz.Get(197241);
							updateCommand.Parameters.AddWithValue(az.ctz.Get(197338), entry.Key);
							updateCommand.Parameters.AddWithValue(az.ctz.Get(195729), properties.omz());
							updateCommand.ExecuteNonQuery();
						}
					}
				}
			}
		}
		/// <summary>
		/// Moves a single setting into two new settings, then deletes the old one; nothing is
		/// written or deleted when no value is found.
		/// </summary>
		private static void MigrateServerCertificate(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			string certificateData = null;
			using (FbCommand selectCommand = database.ydk(transaction))
			{
				selectCommand.CommandText = az.ctz.Get(197355);
				selectCommand.Parameters.AddWithValue(az.ctz.Get(181229), az.ctz.Get(197476));
				using (FbDataReader reader = selectCommand.ExecuteReader())
				{
					if (reader.Read())
					{
						// Column 1 wins over column 0 when both are non-null; if both are null,
						// certificateData stays null and the step ends.
						if (!reader.IsDBNull(1))
						{
							certificateData = eq.xb.iyl(reader.GetString(1));
						}
						else if (!reader.IsDBNull(0))
						{
							certificateData = eq.xb.iyl(reader.GetString(0));
						}
					}
				}
			}
			if (certificateData == null)
			{
				return;
			}
			DebugLog.hbj(az.ctz.Get(197525));
			X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(certificateData), az.ctz.Get(197224), X509KeyStorageFlags.Exportable);
			string protectedCertificate = hu.aco.kbf(certificate, null);
			// The second stored form is built from the raw base64 text and the same password, not
			// from the loaded certificate.
			string convertedCertificate = hu.aco.kbe(certificateData, az.ctz.Get(197224));
			// The kbf result goes into a fresh property set under one name and is read back
			// through another accessor; that read-back value is what gets stored.
			PropertySet properties = new PropertySet();
			properties.__neab79c64b63777cc0b1a0034(az.ctz.Get(83860), protectedCertificate);
			protectedCertificate = properties.__n527142f5c10d590cdc8b2416(az.ctz.Get(83860));
			using (FbCommand firstCommand = database.ydk(transaction))
			{
				// The statement is picked by length: 255 characters takes the second statement,
				// 256 or more takes the first. The same rule applies to the second value below.
				if (protectedCertificate.Length > 255)
				{
					firstCommand.CommandText = az.ctz.Get(197691);
				}
				else
				{
					firstCommand.CommandText = az.ctz.Get(197816);
				}
				firstCommand.Parameters.AddWithValue(az.ctz.Get(181229), az.ctz.Get(83860));
				firstCommand.Parameters.AddWithValue(az.ctz.Get(181254), protectedCertificate);
				firstCommand.ExecuteNonQuery();
			}
			using (FbCommand secondCommand = database.ydk(transaction))
			{
				if (convertedCertificate.Length > 255)
				{
					secondCommand.CommandText = az.ctz.Get(197691);
				}
				else
				{
					secondCommand.CommandText = az.ctz.Get(197816);
				}
				secondCommand.Parameters.AddWithValue(az.ctz.Get(181229), az.ctz.Get(83905));
				secondCommand.Parameters.AddWithValue(az.ctz.Get(181254), convertedCertificate);
				secondCommand.ExecuteNonQuery();
			}
			// The old setting is deleted only after both new settings are written, all in the
			// caller's transaction.
			using (FbCommand deleteCommand = database.ydk(transaction))
			{
				deleteCommand.CommandText = az.ctz.Get(197937);
				deleteCommand.Parameters.AddWithValue(az.ctz.Get(181229), az.ctz.Get(197476));
				deleteCommand.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Adjusts the monthly 03:00 job schedule. The edition decides both which rows qualify and
		/// which statement runs.
		/// </summary>
		private static void FixMonthlyJobSchedule(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			if (hf.qp.hkj == ProductType.Home)
			{
				return;
			}
			bool isNotServiceProvider = hf.qp.hkj != ProductType.ServiceProviderEdition;
			if (isNotServiceProvider)
			{
				DebugLog.hbj(az.ctz.Get(198030));
			}
			else
			{
				DebugLog.hbj(az.ctz.Get(198160));
			}
			dm.anr schedule = null;
			long jobId = 0L;
			using (FbCommand selectCommand = database.ydk(transaction))
			{
				selectCommand.CommandText = az.ctz.Get(198257);
				using (FbDataReader reader = selectCommand.ExecuteReader())
				{
					// Only the first returned row is examined.
					if (reader.Read())
					{
						schedule = dm.anr.ngv(reader.GetString(4));
						// Qualifies only an enabled first-day-of-month schedule at exactly 03:00.
						// Outside the service-provider edition the day must also be above 28, so
						// day 30 is capped to 28 and day 15 is left alone. A null day compares
						// false. In the service-provider edition any day qualifies.
						if (schedule.Enabled && schedule.Kind == dm.anq.FirstDayOfMonthAtTime && schedule.Time != null && schedule.Time.Value == new TimeSpan(3, 0, 0) && (schedule.DayOfMonth > 28 || !isNotServiceProvider))
						{
							jobId = reader.GetInt64(0);
							schedule.DayOfMonth = new int?(28);
						}
						else
						{
							schedule = null;
						}
					}
				}
			}
			// A null schedule means no row was found or the row did not qualify; nothing is
			// written.
			if (schedule == null)
			{
				return;
			}
			using (FbCommand updateCommand = database.ydk(transaction))
			{
				// Only this branch writes the capped schedule; the service-provider branch runs a
				// different statement that binds just the job id.
				if (isNotServiceProvider)
				{
					updateCommand.CommandText = az.ctz.Get(198567);
					updateCommand.Parameters.AddWithValue(az.ctz.Get(196535), schedule.ngu());
				}
				else
				{
					updateCommand.CommandText = az.ctz.Get(198644);
				}
				updateCommand.Parameters.AddWithValue(az.ctz.Get(196446), jobId);
				updateCommand.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Reparses the stored server setting into an address object and writes it back in that
		/// form.
		/// </summary>
		private static void MigrateSmtpSettings(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			if (hf.qp.hkj == ProductType.Home)
			{
				return;
			}
			DebugLog.hbj(az.ctz.Get(198693));
			string server = database.ydg(transaction, az.ctz.Get(80436));
			string security = database.ydg(transaction, az.ctz.Get(80465));
			dm.apx address = null;
			// With no server setting: no security value means nothing to do; one particular
			// security value is cleared on its own; any other value carries on with an empty
			// server string.
			if (server == null)
			{
				if (security == null)
				{
					return;
				}
				if (security == az.ctz.Get(7134))
				{
					database.ydh(transaction, az.ctz.Get(80465), (string)null);
					return;
				}
				server = string.Empty;
			}
			// 465 when the security setting equals one stored value, otherwise 25; ogm receives it
			// as the default port.
			int defaultPort = (security == az.ctz.Get(32119)) ? 465 : 25;
			try
			{
				// A FormatException leaves address null, and the server setting is then written as
				// null, which clears it.
				address = dm.apx.ogm(server, defaultPort, dm.apx.apy.Auto);
			}
			catch (FormatException)
			{
			}
			database.ydh(transaction, az.ctz.Get(80436), (address != null) ? address.ToString() : null);
		}
		private static void ExtendColumnSize(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			if (hf.qp.hkj == ProductType.Home)
			{
				return;
			}
			DebugLog.hbj(az.ctz.Get(198778));
			using (FbCommand command = database.ydk(transaction))
			{
				// The constant 65535 is formatted into the statement text rather than bound as a
				// parameter.
				command.CommandText = string.Format(az.ctz.Get(198875), 65535);
				command.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Turns a stored year count into a single retention policy, then may add a weekly
		/// scheduled job.
		/// </summary>
		private static void MigrateRetentionPolicies(FirebirdEmbeddedDatabase database, bh.aaj transaction)
		{
			if (hf.qp.hkj == ProductType.Home)
			{
				return;
			}
			DebugLog.hbj(az.ctz.Get(198940));
			int years;
			// A missing, non-numeric, zero or negative value skips the policy write; the job part
			// below still runs.
			if (int.TryParse(database.ydg(transaction, az.ctz.Get(199041)), out years) && years > 0)
			{
				RetentionPolicies retentionPolicies = new RetentionPolicies
				{
					new RetentionPolicy
					{
						Enabled = true,
						Delete = false,
						Name = fl.bsr.xyc(years),
						Order = 1,
						Period = years,
						PeriodInterval = DateInterval.Year,
						SearchCriteria = null
					}
				};
				using (FbCommand policyCommand = database.ydk(transaction))
				{
					policyCommand.CommandText = az.ctz.Get(199082);
					policyCommand.Parameters.AddWithValue(az.ctz.Get(199240), az.ctz.Get(148544));
					// The policies are serialised with ooo(false) and stored as UTF-8 bytes.
					policyCommand.Parameters.AddWithValue(az.ctz.Get(182932), Encoding.UTF8.GetBytes(retentionPolicies.ooo(false)));
					policyCommand.ExecuteNonQuery();
				}
			}
			bool enabled = false;
			int ownerId = 0;
			using (FbCommand ownerCommand = database.ydk(transaction))
			{
				ownerCommand.CommandText = az.ctz.Get(196148);
				using (FbDataReader ownerReader = ownerCommand.ExecuteReader())
				{
					if (ownerReader.Read())
					{
						enabled = (ownerReader.GetInt16(1) == 1);
						ownerId = ownerReader.GetInt32(0);
					}
				}
			}
			// The job is added only when the first owner row has its flag equal to 1; no row means
			// no job.
			if (!enabled)
			{
				return;
			}
			using (FbCommand jobCommand = database.ydk(transaction))
			{
				long jobId = database.ydl(transaction, az.ctz.Get(196229), az.ctz.Get(196234));
				// A weekly schedule at 03:30, with no day of month, unlike the monthly 03:00 job
				// created in MigrateFileGroupsAndDefaults.
				dm.anr schedule = new dm.anr
				{
					Enabled = true,
					Kind = dm.anq.FirstDayOfWeekAtTime,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Time = new TimeSpan?(new TimeSpan(3, 30, 0))
				};
				jobCommand.CommandText = az.ctz.Get(196243);
				jobCommand.Parameters.AddWithValue(az.ctz.Get(196425), DateTime.UtcNow);
				jobCommand.Parameters.AddWithValue(az.ctz.Get(196446), jobId);
				jobCommand.Parameters.AddWithValue(az.ctz.Get(196455), ownerId);
				jobCommand.Parameters.AddWithValue(az.ctz.Get(195720), az.ctz.Get(199261));
				jobCommand.Parameters.AddWithValue(az.ctz.Get(196501), az.ctz.Get(199298));
				jobCommand.Parameters.AddWithValue(az.ctz.Get(196535), schedule.ngu());
				jobCommand.ExecuteNonQuery();
			}
		}
		private static void SetDefaultSetting(FirebirdEmbeddedDatabase database, bh.aaj transaction)
		{
			DebugLog.hbj(az.ctz.Get(199331));
			// This overload of ydh takes no transaction argument.
			database.ydh(az.ctz.Get(81725), az.ctz.Get(16410));
		}
		/// <summary>
		/// Gives every retention policy with a null, empty or whitespace name a generated name that
		/// is unique ignoring case, then writes the whole set back.
		/// </summary>
		private static void NameUnnamedRetentionPolicies(FirebirdEmbeddedDatabase database, bh.aaj transaction)
		{
			if (hf.qp.hkj == ProductType.Home)
			{
				return;
			}
			DebugLog.hbj(az.ctz.Get(199428));
			RetentionPolicies policies = null;
			using (FbCommand selectCommand = database.ydk(transaction))
			{
				selectCommand.CommandText = az.ctz.Get(199525);
				selectCommand.Parameters.AddWithValue(az.ctz.Get(199240), az.ctz.Get(148544));
				// SequentialAccess lets the blob column be read as a byte array in a single pass.
				using (FbDataReader reader = selectCommand.ExecuteReader(CommandBehavior.SequentialAccess))
				{
					if (reader.Read())
					{
						byte[] data = reader.GetFieldValue<byte[]>(0);
						if (data != null)
						{
							policies = RetentionPolicies.oop(Encoding.UTF8.GetString(data));
						}
					}
				}
			}
			if (policies == null)
			{
				return;
			}
			// Returns without writing when every policy already has a name.
			if (!policies.Any((RetentionPolicy p) => string.IsNullOrWhiteSpace(p.Name)))
			{
				return;
			}
			// A single counter shared by all calls of GetUniqueName, so numbering goes on across
			// the unnamed policies and never restarts.
			int nextNumber = 1;
			foreach (RetentionPolicy policy in policies.Where((RetentionPolicy p) => string.IsNullOrWhiteSpace(p.Name)))
			{
				policy.Name = GetUniqueName();
			}
			using (FbCommand updateCommand = database.ydk(transaction))
			{
				updateCommand.CommandText = az.ctz.Get(199082);
				updateCommand.Parameters.AddWithValue(az.ctz.Get(199240), az.ctz.Get(148544));
				updateCommand.Parameters.AddWithValue(az.ctz.Get(182932), Encoding.UTF8.GetBytes(policies.ooo(false)));
				updateCommand.ExecuteNonQuery();
			}

			// Tries xxn(1), xxn(2) and so on until no policy's name matches ignoring case.
			// Example: if xxn(1) equals an existing name, the first unnamed policy gets xxn(2) and
			// the next one xxn(3). A name just assigned is also checked, because it is already in
			// policies.
			string GetUniqueName()
			{
				string name;
				do
				{
					name = fl.bsr.xxn(nextNumber++);
				}
				while (policies.Any((RetentionPolicy p) => p.Name?.ToLowerInvariant() == name.ToLowerInvariant()));
				return name;
			}
		}
		/// <summary>
		/// Sets one setting to a fixed value, but only when another setting holds one particular
		/// value and the edition is not Home.
		/// </summary>
		private static void MigrateDependentSetting(FirebirdEmbeddedDatabase database, bh.aaj transaction)
		{
			if (hf.qp.hkj == ProductType.Home)
			{
				return;
			}
			if (database.ydg(transaction, az.ctz.Get(8959)) != az.ctz.Get(74270))
			{
				return;
			}
			DebugLog.hbj(az.ctz.Get(199622));
			database.ydh(transaction, az.ctz.Get(84007), az.ctz.Get(16043));
		}
		/// <summary>
		/// Reads every user row, recomputes a value through RalviRio_.xmu from the stored password
		/// setting, the user name and the stored column, and writes it back in one self-committed
		/// transaction.
		/// </summary>
		private static void RehashUserPasswords(FirebirdEmbeddedDatabase database)
		{
			DebugLog.hbj(az.ctz.Get(199768));
			// Read before the transaction is opened, using the overload of ydg without a
			// transaction.
			string password = database.ydg(az.ctz.Get(152624));
			using (bh.aaj transaction = database.ydj(true))
			{
				Dictionary<string, string> users = new Dictionary<string, string>();
				using (FbCommand selectCommand = database.ydk(transaction))
				{
					selectCommand.CommandText = az.ctz.Get(199873);
					using (FbDataReader reader = selectCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							// Keyed by user name, so a duplicate name keeps only the value of its
							// last row.
							users[reader.GetString(0)] = reader.GetString(1);
						}
					}
				}
				using (FbCommand updateCommand = database.ydk(transaction))
				{
					updateCommand.CommandText = az.ctz.Get(199926) + RalviRio_.xkp + az.ctz.Get(199971);
					// Both parameters are declared once with fixed types and sizes (40-char fixed,
					// 32-char variable) and get new values for each user.
					updateCommand.Parameters.Add(az.ctz.Get(200052), FbDbType.Char, 40);
					updateCommand.Parameters.Add(az.ctz.Get(200073), FbDbType.VarChar, 32);
					foreach (string userName in users.Keys)
					{
						updateCommand.Parameters[az.ctz.Get(200052)].Value = RalviRio_.xmu(password, userName, users[userName]);
						updateCommand.Parameters[az.ctz.Get(200073)].Value = userName;
						updateCommand.ExecuteNonQuery();
					}
				}
				transaction.Commit();
			}
		}
		/// <summary>
		/// Three independent phases, each with its own try/catch and most with their own
		/// transaction: property sets, file-group passwords, then seven named settings. A failure
		/// in one phase is logged and the next still runs.
		/// </summary>
		private static void ReencryptSecrets(FirebirdEmbeddedDatabase database)
		{
			fl.bpi settings = new fl.bpi(database);
			// The current delegate is kept so the finally block can restore it even if a phase
			// throws past its catch.
			Func<string> previousKeyProvider = hf.qp.hko;
			try
			{
				// While this step runs, hf.qp.hko returns the value of one setting read through
				// the fl.bpi indexer on each call.
				hf.qp.hko = () => settings[az.ctz.Get(152624)];
				DebugLog.hbj(az.ctz.Get(200086));
				try
				{
					using (bh.aaj propertyTransaction = database.ydj(true))
					{
						List<KeyValuePair<int, string>> entries = new List<KeyValuePair<int, string>>();
						using (FbCommand selectCommand = database.ydk(propertyTransaction))
						{
							selectCommand.CommandText = az.ctz.Get(200171);
							using (FbDataReader reader = selectCommand.ExecuteReader())
							{
								while (reader.Read())
								{
									entries.Add(new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
								}
							}
						}
						foreach (KeyValuePair<int, string> entry in entries)
						{
							if (entry.Value != null)
							{
								PropertySet properties = PropertySet.omy(entry.Value);
								string secret = properties.__n22525880245f1f7ceeb8128c(az.ctz.Get(6627));
								// Only non-empty values are written back; the value read is set
								// again under the same name, and the row is rewritten from omz().
								if (!string.IsNullOrEmpty(secret))
								{
									properties.__neab79c64b63777cc0b1a0034(az.ctz.Get(6627), secret);
									using (FbCommand updateCommand = database.ydk(propertyTransaction))
									{
										updateCommand.CommandText = az.ctz.Get(197241);
										updateCommand.Parameters.AddWithValue(az.ctz.Get(197338), entry.Key);
										updateCommand.Parameters.AddWithValue(az.ctz.Get(195729), properties.omz());
										updateCommand.ExecuteNonQuery();
									}
								}
							}
						}
						// Without reaching Commit, the exception goes to the catch below and this
						// phase's updates are not committed.
						propertyTransaction.Commit();
					}
				}
				catch (Exception ex)
				{
					DebugLog.hbn(az.ctz.Get(200228), az.ctz.Get(200249), ex, az.ctz.Get(200298), 838);
				}
				DebugLog.hbj(az.ctz.Get(200327));
				try
				{
					using (bh.aaj fileGroupTransaction = database.ydj(true))
					{
						List<KeyValuePair<int, string>> fileGroups = new List<KeyValuePair<int, string>>();
						using (FbCommand fileGroupCommand = database.ydk(fileGroupTransaction))
						{
							fileGroupCommand.CommandText = az.ctz.Get(195763);
							using (FbDataReader fileGroupReader = fileGroupCommand.ExecuteReader())
							{
								while (fileGroupReader.Read())
								{
									fileGroups.Add(new KeyValuePair<int, string>(fileGroupReader.GetInt32(0), fileGroupReader.GetString(1)));
								}
							}
						}
						foreach (KeyValuePair<int, string> fileGroup in fileGroups)
						{
							dm.aok fileGroupSettings = dm.aok.nor(fileGroup.Value);
							string fileGroupPassword = fileGroupSettings.Password;
							// Groups without a password are skipped; a non-empty one is assigned
							// back and the group row is rewritten from noq().
							if (!string.IsNullOrEmpty(fileGroupPassword))
							{
								fileGroupSettings.Password = fileGroupPassword;
								using (FbCommand fileGroupUpdateCommand = database.ydk(fileGroupTransaction))
								{
									fileGroupUpdateCommand.CommandText = az.ctz.Get(196043);
									fileGroupUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195746), fileGroup.Key);
									fileGroupUpdateCommand.Parameters.AddWithValue(az.ctz.Get(195729), fileGroupSettings.noq());
									fileGroupUpdateCommand.ExecuteNonQuery();
								}
							}
						}
						fileGroupTransaction.Commit();
					}
				}
				catch (Exception ex2)
				{
					DebugLog.hbn(az.ctz.Get(200228), az.ctz.Get(200416), ex2, az.ctz.Get(200298), 883);
				}
				DebugLog.hbj(az.ctz.Get(200469));
				try
				{
					// These settings are read and written back through the fl.bpi object, not
					// through a transaction opened here.
					string[] settingNames = new string[]
					{
						az.ctz.Get(82293),
						az.ctz.Get(83373),
						az.ctz.Get(83258),
						az.ctz.Get(86368),
						az.ctz.Get(85992),
						az.ctz.Get(84855),
						az.ctz.Get(80564)
					};
					foreach (string name in settingNames)
					{
						string value = settings.__n22525880245f1f7ceeb8128c(name);
						if (!string.IsNullOrEmpty(value))
						{
							settings.__neab79c64b63777cc0b1a0034(name, value);
						}
					}
				}
				catch (Exception ex3)
				{
					DebugLog.hbn(az.ctz.Get(200228), az.ctz.Get(200550), ex3, az.ctz.Get(200298), 908);
				}
			}
			finally
			{
				hf.qp.hko = previousKeyProvider;
			}
		}
		/// <summary>
		/// Sets one fixed property on every property-set row and rewrites each row.
		/// </summary>
		private static void AddPropertyToAllEntries(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			DebugLog.hbj(az.ctz.Get(200591));
			List<KeyValuePair<int, string>> entries = new List<KeyValuePair<int, string>>();
			using (FbCommand selectCommand = database.ydk(transaction))
			{
				selectCommand.CommandText = az.ctz.Get(200696);
				using (FbDataReader reader = selectCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						entries.Add(new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
					}
				}
			}
			foreach (KeyValuePair<int, string> entry in entries)
			{
				PropertySet properties = PropertySet.omy(entry.Value);
				properties.__n17fddecc665c9bc81b60c82d(az.ctz.Get(135860), az.ctz.Get(200793));
				using (FbCommand updateCommand = database.ydk(transaction))
				{
					updateCommand.CommandText = az.ctz.Get(197241);
					updateCommand.Parameters.AddWithValue(az.ctz.Get(197338), entry.Key);
					updateCommand.Parameters.AddWithValue(az.ctz.Get(195729), properties.omz());
					updateCommand.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Always writes one setting first, then decides from the stored mode, interval and limits
		/// whether to switch to a daily schedule.
		/// </summary>
		private static void MigrateAutoArchiveStoreSettings(FirebirdEmbeddedDatabase database, bh.aaj transaction, object context)
		{
			DebugLog.hbj(az.ctz.Get(200798));
			database.ydh(transaction, az.ctz.Get(147191), az.ctz.Get(147269));
			string mode = database.ydg(transaction, az.ctz.Get(200899));
			int? interval = eq.xb.iyn(database.ydg(transaction, az.ctz.Get(200940)));
			// A missing interval gives 0, which casts to default(dm.aoy), so no stored interval
			// counts as the default interval.
			dm.aoy intervalType = (dm.aoy)interval.GetValueOrDefault();
			int? sizeLimit = eq.xb.iyn(database.ydg(transaction, az.ctz.Get(200985)));
			int? countLimit = eq.xb.iyn(database.ydg(transaction, az.ctz.Get(201050)));
			bool migrate;
			// With the matching mode and default interval, a size limit of exactly 500000 or
			// 5000000 migrates; with no size limit, a stored count limit decides. Example: size
			// 1000000 does not migrate.
			if (mode == az.ctz.Get(16410) && intervalType == default(dm.aoy) && sizeLimit == 500000)
			{
				migrate = true;
			}
			else if (mode == az.ctz.Get(16410) && intervalType == default(dm.aoy) && sizeLimit == 5000000)
			{
				migrate = true;
			}
			else if (mode == az.ctz.Get(16410) && intervalType == default(dm.aoy) && !sizeLimit.HasValue)
			{
				migrate = countLimit.HasValue;
			}
			else
			{
				migrate = false;
			}
			// With a different mode, migration still happens when the first row returned describes
			// an external file group.
			if (!migrate && mode != az.ctz.Get(16410))
			{
				using (FbCommand selectCommand = database.ydk(transaction))
				{
					selectCommand.CommandText = az.ctz.Get(201099);
					using (FbDataReader reader = selectCommand.ExecuteReader())
					{
						if (reader.Read() && dm.aok.nor(reader.GetString(0)).IsExternalFileGroup)
						{
							migrate = true;
						}
					}
				}
			}
			if (!migrate)
			{
				return;
			}
			database.ydh(transaction, az.ctz.Get(147191), az.ctz.Get(79368));
			// The start date is nxg's daily date, or today's UTC date when that is null.
			DateTime? nextDate = dm.aoz.nxg(dm.aoy.Daily);
			DateTime startDate = nextDate ?? DateTime.UtcNow.Date;
			database.ydh(transaction, az.ctz.Get(201172), eq.wv.ivh(startDate));
			// The interval and size settings are cleared; the count-limit setting is left as it
			// was.
			database.ydh(transaction, az.ctz.Get(200940), (string)null);
			database.ydh(transaction, az.ctz.Get(200985), (string)null);
		}
	}
}
