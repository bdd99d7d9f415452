/*
 * MSTimeZoneInfoList is a list of time zone entries that can be searched by id and round-tripped
 * through a binary stream. Two reserved ids select the entry flagged as local or as UTC instead of
 * matching by ID. The stream holds a header, a count, then each entry in list order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using CommonUtility = RalviRio.Common.Utility.CommonMethods;

using dm = PortableInterfaces;
using dy = PortableUtility;


namespace RalviRio.Common.Types
{
	public sealed partial class MSTimeZoneInfoList : List<MSTimeZoneInfo>
	{
		public MSTimeZoneInfo GetTimeZoneInfo( string id, bool throwIfNotFound = true )
		{
			MSTimeZoneInfo info = null;
			// The reserved local and UTC ids are resolved by flag, so they work whatever ID those
			// entries actually carry.
			switch ( id )
			{
				case MSTimeZoneInfo.LOCAL_TIME_ZONE_ID:
					info = this.FirstOrDefault( o => o.Local );
					break;
				case MSTimeZoneInfo.UTC_TIME_ZONE_ID:
					info = this.FirstOrDefault( o => o.Utc );
					break;
				default:
					// Other ids need an exact, case-sensitive match, and the first match wins when
					// IDs are duplicated.
					info = this.FirstOrDefault( o => o.ID == id );
					break;
			}

			// By default a missing id throws; passing false returns null instead.
			if ( throwIfNotFound && info == null )
			{
				throw new ArgumentException( string.Format( ResourceUtility.GetString( "InternalErrorMissingTimeZoneInfoForId" ), id ), "id" );
			}

			return info;
		}

		public void WriteToBinaryStream( BinaryWriter writer )
		{
			writer.WriteHeader( BINARY_STREAM_HEADER );

			int count = Count;
			// The count is written first so that ReadFromBinaryStream knows how many entries to
			// read back.
			writer.Write( count );
			for ( int i = 0; i < count; i++ )
			{
				this[ i ].WriteToBinaryStream( writer );
			}
		}

		public static MSTimeZoneInfoList ReadFromBinaryStream( BinaryReader reader )
		{
			MSTimeZoneInfoList list = new MSTimeZoneInfoList();

			reader.ReadHeader( BINARY_STREAM_HEADER );
			int count = reader.ReadInt32();
			for ( int i = 0; i < count; i++ )
			{
				list.Add( MSTimeZoneInfo.ReadFromBinaryStream( reader ) );
			}

			return list;
		}
	}
}
