using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalviRio.Common.Types
{
	/// <summary>
	/// The editions an audit event type is used in.
	/// </summary>
	[Flags]
	internal enum AuditUsage
	{
		None = 0,
		ZaldeLio = 1,
		RalviRioCloudEdition = 2,
		All = ZaldeLio | RalviRioCloudEdition,
	}

	/// <summary>
	/// Describes an audit event type (set on each AuditEventType member): the editions it is used in, its English
	/// description, and whether its auditing is always on.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	internal sealed class AuditEventInfo : Attribute
	{
		public AuditEventInfo(AuditUsage usage, string descriptionEN)
		{
			Usage = usage;
			DescriptionEN = descriptionEN;
		}

		public AuditEventType EventType { get; internal set; }

		public AuditUsage Usage { get; }

		public string DescriptionEN { get; }

		/// <summary>
		/// Auditing of this event type can't be switched off.
		/// </summary>
		public bool IsEnabledLocked { get; set; }

		/// <summary>
		/// Whether the event type is audited in the given edition (Home audits nothing).
		/// </summary>
		public bool IsUsed(ProductType productType)
		{
			switch (productType)
			{
				case ProductType.Home:
				case ProductType.Unknown:
					return false;
				case ProductType.ServiceProviderEdition:
					return (Usage & AuditUsage.RalviRioCloudEdition) != 0;
				default:
					return (Usage & AuditUsage.ZaldeLio) != 0;
			}
		}
	}

	/// <summary>
	/// The AuditEventInfo of every audit event type.
	/// </summary>
	internal static class AuditEventCatalog
	{
		private static readonly Dictionary<AuditEventType, AuditEventInfo> _infos = Load();

		private static Dictionary<AuditEventType, AuditEventInfo> Load()
		{
			var infos = new Dictionary<AuditEventType, AuditEventInfo>();
			foreach (FieldInfo field in typeof(AuditEventType).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				var info = field.GetCustomAttribute<AuditEventInfo>();
				if (info == null)
					continue;
				info.EventType = (AuditEventType)field.GetValue(null);
				infos[info.EventType] = info;
			}
			return infos;
		}

		public static AuditEventInfo Get(AuditEventType eventType)
		{
			AuditEventInfo info;
			if (!_infos.TryGetValue(eventType, out info))
				throw new ArgumentOutOfRangeException(nameof(eventType), eventType, "Unknown audit event type.");
			return info;
		}

		public static IEnumerable<AuditEventInfo> All()
		{
			return _infos.Values.ToArray();
		}
	}
}
