/*
 * Collects configuration, usage and environment telemetry into nested dictionaries and arrays of
 * plain values. Most collectors derive from TelemetryProviderBase, which keeps the archive manager
 * given to its constructor and forwards the public GetTelemetry call to each subclass's
 * InternalGetTelemetry. OperatingSystemTelemetry and ServerFeatureTelemetry implement
 * ITelemetryProvider directly and read global state instead. Identifying values are reduced before
 * they are returned: names are nulled, filter texts become "true"/"false" flags, archive lists
 * become counts, and identifiers pass through TelemetryCollector.CreateHash.
 * ServerFeatureTelemetry reports two static flags that other code sets; until then they read
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// A telemetry collector for configuration data.
/// </summary>
internal sealed class RetentionPolicyTelemetry : TelemetryProviderBase
{
	public RetentionPolicyTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{

	}

	/// <summary>
	/// Modifies the policy objects returned by RetentionPoliciesRead in place and then returns
	/// those same objects under "retention_policies", next to two compliance properties.
	/// </summary>
	protected override object InternalGetTelemetry()
	{
		var policies = ralvirio.RetentionPoliciesRead();

		// Remove policy names
		foreach (var policy in policies)
		{
			// The null-forgiving operator only silences the nullable warning, so Name is set to
			// null at run time.
			policy.Name = null!;

			if (policy.SearchCriteria != null)
			{
				// Each text criterion is replaced by a flag string, so a query of "invoice"
				// becomes "true" and an empty or whitespace-only one becomes "false".
				policy.SearchCriteria!.Query = string.IsNullOrWhiteSpace(policy.SearchCriteria.Query) ? "false" : "true";
				policy.SearchCriteria!.From = string.IsNullOrWhiteSpace(policy.SearchCriteria.From) ? "false" : "true";
				policy.SearchCriteria!.To = string.IsNullOrWhiteSpace(policy.SearchCriteria.To) ? "false" : "true";
				// The archive list becomes a one-element array holding its count as text, so three
				// included archives become ["3"]; when CollectionHelper.Anything reports no items
				// it becomes ["0"].
				policy.SearchCriteria!.IncludedArchives = new[] { CollectionHelper.Anything<string>(policy.SearchCriteria.IncludedArchives) ? policy.SearchCriteria.IncludedArchives.Length.ToString() : "0" };
				policy.SearchCriteria!.ExcludedArchives = new[] { CollectionHelper.Anything<string>(policy.SearchCriteria.ExcludedArchives) ? policy.SearchCriteria.ExcludedArchives.Length.ToString() : "0" };
			}
		}

		// The indexer can return null, as the fallback on the next entry shows;
		// "adminpreviewblocked" has no fallback and is passed on as read.
		return new Dictionary<string, object> {
			{ "adminpreviewblocked", ralvirio.Properties["compliance.adminPreviewBlocked"] },
			{ "passwordpolicyenabled", ralvirio.Properties["compliance.passwordPolicyEnabled"] ?? "1" }, // Default is "1" when the property is missing.
			{ "retention_policies", policies },
		};
	}
}

/// <summary>
/// A telemetry collector for LDAP data.
/// </summary>
internal sealed class LdapTelemetry : TelemetryProviderBase
{
	public LdapTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{

	}

	protected override object InternalGetTelemetry()
	{
		// Reports only the configured LDAP type, passed on as read without a fallback.
		return new Dictionary<string, object>
		{
			{ "type", ralvirio.Properties["public.ldap.type"] }
		};
	}
}

internal sealed class JobTelemetry : TelemetryProviderBase
{
	public JobTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{
	}

	/// <summary>
	/// Returns one dictionary per job, in the order GetJobs yields them, with the action, enabled
	/// state, owner kind and schedule details.
	/// </summary>
	protected override object InternalGetTelemetry()
	{
		var jobs = ralvirio.GetJobs().ToArray();
		var userList = ralvirio.UserList(false, false);

		var result = new Dictionary<string, object>[jobs.Length];

		for (int i = 0; i < jobs.Length; i++)
		{
			var job = jobs[i];
			var jobResult = new Dictionary<string, object>();
			result[i] = jobResult;

			// Only the first word of the trimmed action is kept, so "export --all" is reported as
			// "export"; an action without a space is kept whole.
			string action = job.Action.Trim();
			if (action.IndexOf(' ') == -1)
			{
				jobResult["action"] = action;
			}
			else
			{
				jobResult["action"] = action.Substring(0, action.IndexOf(' '));
			}

			jobResult["enabled"] = job.JobSchedule.Enabled;

			// The owner is matched by exact UserName equality; if no user matches, "owner_type" is
			// left out of this job's entry.
			var ownerUserInfo = userList.FirstOrDefault(u => u.UserName == job.Owner);

			if (ownerUserInfo != null)
			{
				jobResult["owner_type"] = ownerUserInfo.IsAdmin ? "admin" : "user";
			}

			var scheduleResult = new Dictionary<string, object>();
			jobResult["schedule"] = scheduleResult;

			scheduleResult["timeZoneId"] = job.JobSchedule.TimeZoneID;


			// Only the field that belongs to the schedule's kind is added; GetValueOrDefault turns
			// a missing interval into the type's default value.
			if (job.JobSchedule.Kind == ScheduleKind.Interval)
			{
				scheduleResult["interval"] = job.JobSchedule.Interval!.GetValueOrDefault();
			}

			if (job.JobSchedule.Kind == ScheduleKind.Monthly)
			{
				scheduleResult["dayOfMonth"] = job.JobSchedule.__JsonDayOfMonth;
			}

			if (job.JobSchedule.Kind == ScheduleKind.Weekly)
			{
				scheduleResult["dayOfWeek"] = job.JobSchedule.__JsonDayOfWeek;
			}

			// "time" is added only when the schedule has a time of day set.
			if (job.JobSchedule.Time.HasValue)
			{
				scheduleResult["time"] = job.JobSchedule.Time.Value.ToString();
			}
		}

		return result;
	}
}

/// <summary>
/// A telemetry collector for "ralvirio" type telemetry data.
/// </summary>
internal sealed class ProductTelemetry : TelemetryProviderBase
{
	public ProductTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{
	}

	/// <summary>
	/// The msuid property is reported only as a hash, together with product type, application
	/// version and license state.
	/// </summary>
	protected override object InternalGetTelemetry()
	{
		var result = new Dictionary<string, object>();

		// Hash subject to preserve privacy.
		result["hash"] = TelemetryCollector.CreateHash(ralvirio.Properties["msuid"]!);
		result["product"] = ProductInfo.ProductType.ToString();

		// Only the Home product running as a portable installation gets the suffix, giving for
		// example "Home Portable".
		if (ProductInfo.ProductType == RalviRio.Common.Types.ProductType.Home && AppEnvironment.IsPortable)
		{
			result["product"] += " Portable";
		}

		result["version"] = MSEnv.AppVersion;

		// "license" is added only when GetLicenseInfo is set; a limited trial is reported as
		// "trial" and any other license as "active".
		if (ralvirio.GetLicenseInfo != null)
		{
			result["license"] = ralvirio.GetLicenseInfo().EffectiveIsLimitedTrial ? "trial" : "active";
		}

		return result;
	}
}

/// <summary>
/// A telemetry collector for machine telemetry data.
/// </summary>
internal sealed class OperatingSystemTelemetry : ITelemetryProvider
{
	/// <summary>
	/// Reads only process-wide environment values, so this collector needs no archive manager.
	/// </summary>
	public object GetTelemetry()
	{
		return new Dictionary<string, object>
		{
			{ "product", MSEnv.OperatingSystemDisplayName },
			{ "build", Environment.OSVersion.Version.Build },
			{ "net_releasekey", MSEnv.GetDotNet4ReleaseKey()! },
		};
	}
}

/// <summary>
/// A telemetry collector for profile telemetry data.
/// </summary>
internal sealed class ProfileTelemetry : TelemetryProviderBase
{
	public ProfileTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{

	}

	/// <summary>
	/// Builds one entry per profile, with the owner name hashed and reported only when it matches a
	/// known user.
	/// </summary>
	protected override object InternalGetTelemetry()
	{
		var userList = ralvirio.UserList(false, false);
		var profiles = ralvirio.ProfileList(null, null, null);

		var result = new Dictionary<string, object>[profiles.Count];

		for (int i = 0; i < result.Length; i++)
		{
			var profileResult = new Dictionary<string, object>();
			result[i] = profileResult;

			var profile = profiles[i];

			// Only the character 'E' maps to "export"; any other type character is reported as
			// "import".
			profileResult["type"] = profile.Type == 'E' ? "export" : "import";

			profileResult["connector"] = profile.Connector;

			profileResult["serversideExecution"] = profile.__JsonServerSideExecution;

			var userInfo = userList.FirstOrDefault(u => u.UserName == profile.Owner);

			if (userInfo != null)
			{
				profileResult["owner_type"] = userInfo.IsAdmin ? "admin" : "user";
				// Uses the name from the matched user entry, which equals the profile's Owner
				// because of the exact comparison above.
				profileResult["owner_hash"] = TelemetryCollector.CreateHash(userInfo.UserName);
			}
		}

		return result;
	}
}

/// <summary>
/// A telemetry collector for attachment indexing telemetry data.
/// </summary>
internal sealed class AttachmentTelemetry : TelemetryProviderBase
{
	public AttachmentTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{

	}

	protected override object InternalGetTelemetry()
	{
		return new Dictionary<string, object>
		{
			{ "attachments", ralvirio.Properties["system.archiving.indexAttachments"] },
			{ "pdfattachments", ralvirio.Properties["system.archiving.indexPDFAttachments"] ?? StoreProperties.FalseValue }, // Falls back to the false value when the property is missing.
		};
	}
}

/// <summary>
/// A telemetry collector for Server Application telemetry data.
/// </summary>
internal sealed class ServerFeatureTelemetry : ITelemetryProvider
{
	/// <summary>
	/// Static, so the values are shared by every instance and stay false until a caller sets them.
	/// </summary>
	static bool _StartupScript = false;
	static bool _NetworkShares = false;

	/// <summary>
	/// The setter is public and the getter private, so outside code can set these flags but only
	/// this class reads them.
	/// </summary>
	public static bool StartupScript { private get { return _StartupScript; } set { _StartupScript = value; } }
	public static bool NetworkShares { private get { return _NetworkShares; } set { _NetworkShares = value; } }

	public object GetTelemetry()
	{
		// ServerConfiguration.Instance must already exist, because the null-forgiving operator
		// leaves a null instance to throw on first use.
		return new Dictionary<string, object>
		{
			{ "webaccess", ServerConfiguration.Instance!.EndpointHttps.Enabled },
#pragma warning disable CA1416
			{ "imap", ServerConfiguration.Instance!.EndpointImap.Enabled || ServerConfiguration.Instance!.EndpointImaps.Enabled },
#pragma warning restore CA1416
			{ "adminapi", ServerConfiguration.Instance!.EndpointApiViaHttps.Enabled },
			{ "vss", ServerConfiguration.Instance!.VssWriterEnabled!.GetValueOrDefault() },
			{ "letsencrypt", ServerConfiguration.Instance!.LetsEncryptEnabled },
			{ "startupscript", StartupScript },
			{ "networkshares", NetworkShares },
		};
	}
}

/// <summary>
/// A telemetry collector for SMTP data.
/// </summary>
internal sealed class SmtpTelemetry : TelemetryProviderBase
{
	public SmtpTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{

	}

	protected override object InternalGetTelemetry()
	{
		var result = new Dictionary<string, object>();
		string? server = ralvirio.Properties["smtp.default.server"];
		string? from = ralvirio.Properties["smtp.default.fromEmailAddress"];
		string? to = ralvirio.Properties["smtp.default.rcptEmailAddresses"];
		bool toOk = false;

		if (to != null)
		{
			foreach (var toAddress in StringNormalizer.SafeSplit(to, ','))
			{
				if (EmailValidator.IsEmailAddress(toAddress))
				{
					toOk = true;
					break;
				}
			}
		}

		result["active"] = (server != null) && (from != null) && (to != null) && EmailValidator.IsEmailAddress(from) && toOk;

		return result;
	}
}

/// <summary>
/// The abstract base telemetry collector for Ralvirio specific data.
/// </summary>
internal abstract class TelemetryProviderBase : ITelemetryProvider
{
	/// <summary>
	/// Shared with all subclasses and never null, because the constructor rejects a null manager.
	/// </summary>
	protected ArchiveFileGroupManager ralvirio;

	public TelemetryProviderBase(ArchiveFileGroupManager ralvirio)
	{
		if (ralvirio == null)
		{
			throw new ArgumentNullException(nameof(ralvirio));
		}

		this.ralvirio = ralvirio;
	}

	protected abstract object InternalGetTelemetry();

	/// <summary>
	/// Only forwards the call, with no caching or exception handling of its own.
	/// </summary>
	public object GetTelemetry()
	{
		return InternalGetTelemetry();
	}
}

/// <summary>
/// A telemetry collector for storage telemetry data.
/// </summary>
internal sealed class StorageTelemetry : TelemetryProviderBase
{
	public StorageTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{
	}

	/// <summary>
	/// Compares the first two characters of each path, lowercased, and treats a leading pair of
	/// backslashes as a UNC share. Each path must have at least two characters, or Substring
	/// throws. If any path is UNC, a dictionary with three flags is returned; otherwise "C:\db",
	/// "c:\mail" and "C:\idx" give "single", while an index on "D:\idx" gives "multiple".
	/// </summary>
	private static object GetFSInformation(string databasePath, string contentPath, string indexPath)
	{
		object result;
		string databasePathRoot = databasePath.Substring(0, 2).ToLower();
		string contentPathRoot = contentPath.Substring(0, 2).ToLower();
		string indexPathRoot = indexPath.Substring(0, 2).ToLower();
		const string uncPath = "\\\\";

		if (databasePathRoot == uncPath || contentPathRoot == uncPath || indexPathRoot == uncPath)
		{
			result = new Dictionary<string, bool>
			{
				{ "database_unc", databasePathRoot == uncPath },
				{ "content_unc", contentPathRoot == uncPath },
				{ "index_unc", indexPathRoot == uncPath }
			};
		}
		else
		{
			result = databasePathRoot == contentPathRoot && databasePathRoot == indexPathRoot ? "single" : "multiple";
		}

		return result;
	}

	protected override object InternalGetTelemetry()
	{
		var result = new Dictionary<string, object>();

		// One entry per file group; "fsinfo" is added only for internal file groups.
		var fileGroups = ralvirio.FileGroupList(false);
		var stores = new Dictionary<string, object>[fileGroups.Count];
		result["stores"] = stores;

		for (int i = 0; i < fileGroups.Count; i++)
		{
			var fileGroup = fileGroups[i];
			stores[i] = new Dictionary<string, object>();
			var store = stores[i];

			store["type"] = fileGroup.Properties.Type;
			store["needsupgrade"] = fileGroup.NeedsUpgrade;
			store["mails"] = fileGroup.StatCount;

			if (fileGroup.Properties.IsInternalFileGroup)
			{
				store["fsinfo"] = GetFSInformation(fileGroup.Properties.DatabasePath, fileGroup.Properties.ContentPath, fileGroup.Properties.IndexPath);
			}
		}

		// Conversion to object type is required
		object autoCreateMode;

		// Any mode other than "legacy", including a missing property, counts as automatic, with
		// the size threshold attached when one is set.
		if (ralvirio.Properties["system.storeAutoCreate.mode"] != "legacy")
		{
			if (ralvirio.Properties["system.storeAutoCreate.sizeThreshold"] == null)
			{
				autoCreateMode = "automatic";
			}
			else
			{
				autoCreateMode = new Dictionary<string, object>()
				{
					{ "mode", "automatic" },
					{ "size", ralvirio.Properties["system.storeAutoCreate.sizeThreshold"]! }
				};
			}
		}
		else if ((ralvirio.Properties["system.storeAutoCreate.enabled"] ?? "0") == "0")
		{
			autoCreateMode = "disabled";
		}
		else
		{
			// A parseable non-zero interval is reported as an AutoCreateInterval value; with "0"
			// or unparseable text, both thresholds are reported instead.
			if (int.TryParse(ralvirio.Properties["system.storeAutoCreate.interval"], out int interval) && interval != 0)
			{
				autoCreateMode = (AutoCreateInterval)interval;
			}
			else
			{
				autoCreateMode = new Dictionary<string, object>()
				{
					{ "mode", "legacy" },
					{ "messages", ralvirio.Properties["system.storeAutoCreate.numberOfMessagesThreshold"]! },
					{ "size", ralvirio.Properties["system.storeAutoCreate.sizeThreshold"]! },
				};
			}
		}

		result["autocreate"] = new Dictionary<string, object>
		{
			{ "trigger", autoCreateMode }
		};

		// The "as string" cast yields null for the dictionary and enum cases, so only the plain
		// "disabled" string skips the folder check.
		if ((autoCreateMode as string) != "disabled")
		{
			// Directories that are not configured fall back to FullPath; each one then passes
			// through PathHelper.GetAbsolutePathMS with FullPath as the base before their roots
			// are compared.
			string baseDirectory = ralvirio.Properties["system.storeAutoCreate.baseDirectory"] ?? ralvirio.FullPath;
			string contentDirectory = ralvirio.Properties["system.storeAutoCreate.contentDirectory"] ?? ralvirio.FullPath;
			string indexDirectory = ralvirio.Properties["system.storeAutoCreate.indexDirectory"] ?? ralvirio.FullPath;

			baseDirectory = PathHelper.GetAbsolutePathMS(ralvirio.FullPath, baseDirectory);
			contentDirectory = PathHelper.GetAbsolutePathMS(ralvirio.FullPath, contentDirectory);
			indexDirectory = PathHelper.GetAbsolutePathMS(ralvirio.FullPath, indexDirectory);

			((Dictionary<string, object>)result["autocreate"])["fsinfo"] = GetFSInformation(baseDirectory, contentDirectory, indexDirectory);
		}

		return result;
	}
}

/// <summary>
/// A telemetry collector for hardware telemetry data.
/// </summary>
internal sealed class HostTelemetry : TelemetryProviderBase
{
	public HostTelemetry(ArchiveFileGroupManager ralvirio) : base(ralvirio)
	{

	}

	/// <summary>
	/// Reports the processors, total physical memory, and the drive type of the folder at FullPath.
	/// </summary>
	protected override object InternalGetTelemetry()
	{
		var procsResult = new List<Dictionary<string, object>>();

		foreach (var proc in ServerEnvironment.Instance!.ProcessorsInformation)
		{
			procsResult.Add(new Dictionary<string, object>
			{
				{ "name", proc.Name },
				{ "cores", proc.NumberOfCores },
				{ "logical_processors", proc.NumberOfLogicalProcessors }
			});
		}

		string? driveType = null;

		// Any failure while finding the drive leaves driveType null, and that null is stored under
		// "drive_type".
		try
		{
			string driveRoot = Path.GetPathRoot(ralvirio.FullPath)!;

			if (driveRoot.StartsWith("\\\\"))
			{
				driveType = "UNC";
			}
			else
			{
				// Only the drive letter is passed to DriveInfo, so a root of "C:\" queries "C" and
				// yields a DriveType name such as "Fixed".
				driveType = new DriveInfo(driveRoot[0].ToString()).DriveType.ToString();
			}
		}
		catch
		{
			// Ignore but leave driveType as "null".
		}

		return new Dictionary<string, object>
		{
			{ "processors", procsResult },
			{ "memory", ServerEnvironment.Instance!.TotalPhysicalMemory },
			{ "drive_type", driveType! }
		};
	}
}
