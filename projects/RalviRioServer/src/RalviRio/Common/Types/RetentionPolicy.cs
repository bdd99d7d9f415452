/*
 * RetentionPolicy holds one retention rule and moves it between JSON, a binary stream and display
 * text. The rule is an age (a Period count in a PeriodInterval unit), an Order, an Enabled flag, a
 * Delete flag and optional search criteria. WriteToStream and ReadFromStream must handle the
 * fields in exactly the same sequence, because the binary form has no field names.
 */
using Newtonsoft.Json;

using PortableUtility;

using System.IO;
using System.Text;

using dm = PortableInterfaces;


namespace RalviRio.Common.Types
{
	/// <summary>
	/// Opt-in means only members marked JsonProperty are serialized. Every marked member must be
	/// present in the JSON; only Name and SearchCriteria may hold null.
	/// </summary>
	[JsonObject( MemberSerialization.OptIn, ItemRequired = Required.Always )]
	public sealed class RetentionPolicy
	{
		/// <summary>
		/// This full type name is also the binary stream header, so renaming the class or changing
		/// its namespace changes the header that both stream methods use.
		/// </summary>
		public static readonly string LOGGING_TAG = typeof( RetentionPolicy ).FullName;

		public static readonly int MaximumRetentionPolicyCount = 9999;
		public static readonly int MaximumRetentionPolicyRunCount = 1000;

		public RetentionPolicy()
		{
		}
		private DateInterval periodInterval = DateInterval.None;
		[JsonProperty( PropertyName = "name", Required = Required.AllowNull )]
		public string Name
		{
			get;
			set;
		}
		[JsonProperty( PropertyName = "order" )]
		public int Order
		{
			get;
			set;
		}
		[JsonProperty( PropertyName = "enabled" )]
		public bool Enabled
		{
			get;
			set;
		}
		[JsonProperty( PropertyName = "searchCriteria", Required = Required.AllowNull )]
		public dm.SearchCriteria SearchCriteria
		{
			get;
			set;
		}
		[JsonProperty( PropertyName = "period" )]
		public int Period
		{
			get;
			set;
		}
		[JsonProperty( PropertyName = "periodInterval" )]
		[JsonConverter( typeof( StringEnumConverter ) )]
		public DateInterval PeriodInterval
		{
			get
			{
				return periodInterval;
			}
			set
			{
				periodInterval = value;
			}
		}
		[JsonProperty( PropertyName = "delete" )]
		public bool Delete
		{
			get;
			set;
		}

		public void WriteToStream( BinaryWriter writer )
		{
			writer.WriteHeader( LOGGING_TAG );

			writer.WriteNullableString( Name );
			writer.Write( Period );
			writer.Write( (int)PeriodInterval );
			writer.Write( Enabled );
			writer.Write( Order );
			writer.Write( Delete );
			// Presence is written as an int, and ReadFromStream treats exactly 1 as present, so a
			// reader only consumes criteria bytes when they were written.
			writer.Write( SearchCriteria == null ? 0 : 1 ); // Zero is none, One is present
			if ( SearchCriteria != null )
			{
				SearchCriteria.WriteToStream( writer );
			}
		}

		public static RetentionPolicy ReadFromStream( BinaryReader reader )
		{
			reader.ReadHeader( LOGGING_TAG );

			RetentionPolicy policy = new RetentionPolicy
			{
				Name = reader.ReadNullableString(),
				Period = reader.ReadInt32(),
				PeriodInterval = (DateInterval)reader.ReadInt32(),
				Enabled = reader.ReadBoolean(),
				Order = reader.ReadInt32(),
				Delete = reader.ReadBoolean()
			};
			if ( reader.ReadInt32() == 1 )
			{
				policy.SearchCriteria = dm.SearchCriteria.ReadFromStream( reader );
			}

			return policy;
		}

		public override string ToString()
		{
			// A disabled policy shows only its bracketed name and a disabled suffix; the order,
			// period and delete values appear only when it is enabled.
			if ( Enabled )
			{
				return string.Format( ResourceUtility.GetString( "RetPolToStringFormat1" ), Name, Order, Period, Delete );
			}
			else
			{
				return "[" + Name + ResourceUtility.GetString( "RetPolToStringDisabled" );
			}
		}
	}
}
