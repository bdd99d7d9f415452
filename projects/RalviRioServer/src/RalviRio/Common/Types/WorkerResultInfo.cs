/*
 * WorkerResultInfo records one completed worker run: who ran it, which profile, the outcome, the
 * timing, the machine and the item count. ProfileNameForDisplay picks the text to show from the
 * stored profile fields. WriteToStream and ReadFromStream exchange the fields in a fixed sequence
 * behind a header, with a flag before the optional ProfileID.
 */
using System;
using System.IO;

using RalviRio.Common.Interfaces;
using RalviRio.Common.WorkerFramework;

using PortableUtility;

using dm = PortableInterfaces;
using dy = PortableUtility;


namespace RalviRio.Common.Types
{
	public sealed partial class WorkerResultInfo
	{
		public long WorkerResultID
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}

		public long? ProfileID
		{
			get;
			set;
		}

		public string ProfileName
		{
			get;
			set;
		}

		/// <summary>
		/// A saved profile (ProfileID set) shows its name, or a "deleted profile" text when the
		/// name is null. An unsaved run shows TempName, or a "temporary profile" text. For example,
		/// ProfileID 5 with ProfileName null and Type 'E' gives the deleted export profile text.
		/// </summary>
		public string ProfileNameForDisplay
		{
			get
			{
				if ( ProfileID != null )
				{
					if ( ProfileName != null )
					{
						return ProfileName;
					}
					else
					{
						// Only Type 'E' selects the export wording; any other character is treated
						// as archive.
						if ( Type != 'E' )
						{
							return dm.LocalizedStringConstants.WorkerResultsDeletedArchiveProfile;
						}
						else
						{
							return dm.LocalizedStringConstants.WorkerResultsDeletedExportProfile;
						}
					}
				}
				else
				{
					if ( TempName != null )
					{
						return TempName;
					}
					else
					{
						if ( Type != 'E' )
						{
							return dm.LocalizedStringConstants.WorkerResultsTemporaryArchiveProfile;
						}
						else
						{
							return dm.LocalizedStringConstants.WorkerResultsTemporaryExportProfile;
						}

					}
				}
			}
		}

		public string TempName
		{
			get;
			set;
		}

		public char Type
		{
			get;
			set;
		}

		public ManagedWorkerResultType Result
		{
			get;
			set;
		}

		public DateTime StartTime
		{
			get;
			set;
		}

		public DateTime CompleteTime
		{
			get;
			set;
		}

		public string MachineName
		{
			get;
			set;
		}

		public int ItemsArchived
		{
			get;
			set;
		}

		public void WriteToStream( BinaryWriter writer )
		{
			writer.WriteHeader( BINARY_STREAM_HEADER );

			writer.Write( WorkerResultID );
			writer.WriteNullableString( UserName );
			// A boolean flag precedes the optional ProfileID, so the reader knows whether a long
			// value follows.
			if ( ProfileID != null )
			{
				writer.Write( true );
				writer.Write( (long)ProfileID );
			}
			else
			{
				writer.Write( false );
			}
			writer.WriteNullableString( ProfileName );
			writer.WriteNullableString( TempName );
			writer.Write( Type );
			writer.Write( (int)Result );
			writer.Write( StartTime );
			writer.Write( CompleteTime );
			writer.WriteNotNull( MachineName );
			writer.Write( ItemsArchived );
		}

		public static WorkerResultInfo ReadFromStream( BinaryReader reader )
		{
			reader.ReadHeader( BINARY_STREAM_HEADER );

			// Fields are read in the same sequence WriteToStream wrote them. Moving any field on
			// one side without the other misaligns every later value.
			WorkerResultInfo info = new WorkerResultInfo();
			info.WorkerResultID = reader.ReadInt64();
			info.UserName = reader.ReadNullableString();
			if ( reader.ReadBoolean() )
			{
				info.ProfileID = reader.ReadInt64();
			}
			info.ProfileName = reader.ReadNullableString();
			info.TempName = reader.ReadNullableString();
			info.Type = reader.ReadChar();
			info.Result = (ManagedWorkerResultType)reader.ReadInt32();
			info.StartTime = reader.ReadDateLegacy();
			info.CompleteTime = reader.ReadDateLegacy();
			info.MachineName = reader.ReadStringNotNull();
			info.ItemsArchived = reader.ReadInt32();

			return info;
		}
	}
}
