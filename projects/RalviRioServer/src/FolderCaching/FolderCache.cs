using System;
using System.IO;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.Data.Common;
using System.Collections.Generic;

using RalviRio;
using RalviRio.Storage;
using Logging;
using PathUtils;
using Synchronization;
using DataAccess;

namespace FolderCaching
{
	public class FolderCache : IDisposable
	{
		#region -----[ Static ]-------------------------------------------------------------------

		// Canonicalize strings.
		// We use a dictionary to wirh "value == key" (not a HashSet because it does not have
		// a method to get hold of equal stored keys.)
		private static Dictionary<string, string> _canStrings = new Dictionary<string, string>();

		private static string CString( string s )
		{
			lock ( _canStrings )
			{
				string existing;
				if ( _canStrings.TryGetValue( s, out existing ) )
				{
					return existing;
				}
				_canStrings.Add( s, s );
				return s;
			}
		} // CString()

		#endregion

		#region -----[ members ]------------------------------------------------------------------

		private FileGroup _fileGroup;
		private FolderLock _msRWSync;

		private Dictionary<long, string> _dirById = new Dictionary<long, string>();
		private Dictionary<string, long> _idByDir = new Dictionary<string, long>();

		#endregion
		#region -----[ cctor / dtor ]---------------------------------------------------------------

		public FolderCache( FileGroup filegroup )
		{
			_fileGroup = filegroup;
			_msRWSync = new FolderLock( RalviRioConstants.LOCK_PREFIX + Constants.LOCK_FOLDER_MANAGER + filegroup.EventTypeIdentifier + RalviRioConstants.LOCK_SUFFIX );

			Load();
		} // cctor()

		public void Load()
		{
			using ( _msRWSync.Lock( true, 10000 ) )
			{
				Stopwatch timer = Stopwatch.StartNew();

				int foldercnt;

				Dictionary<long, string> dirById;
				Dictionary<string, long> idByDir;

				using ( DatabaseTransaction ctx = _fileGroup.CreateTransaction( willModifyData: false ) )
				{
					// get exact number of folders present in base table
					using ( DbCommand cmd = ctx.CreateCommand() )
					{
						cmd.CommandText = "SELECT COUNT(folder_id) FROM folders";
						foldercnt = Convert.ToInt32( cmd.ExecuteScalar() );

						dirById = new Dictionary<long, string>( foldercnt );
						idByDir = new Dictionary<string, long>( foldercnt );
					}

					// fetch all base entries
					using ( DbCommand cmd = ctx.CreateCommand() )
					{
						cmd.CommandText = "SELECT folder_id, folder_path FROM folders";

						using ( DbDataReader reader = cmd.ExecuteReader() )
						{
							while ( reader.Read() )
							{
								long lFolderID = reader.GetInt64( 0 );
								string strFolderPath = CString( reader.GetString( 1 ) );
								dirById.Add( lFolderID, strFolderPath );
								idByDir.Add( strFolderPath, lFolderID );
							}
						}
					}

					// now fetch the folders stored in folder groups 

					string NextFolderPath;
					long NextFolderID;
					using ( DbCommand cmd = ctx.CreateCommand() )
					{
						cmd.CommandText = "SELECT folders FROM folder_fetch_cmb";

						using ( DbDataReader reader = cmd.ExecuteReader() )
						{
							while ( reader.Read() )
							{
								foreach ( KeyValuePair<long, string> item in FolderEntryList.Unpack( GetFolderGroup( reader, 0 ) ) )
								{
									NextFolderPath = CString( item.Value );
									NextFolderID = item.Key;
									dirById.Add( NextFolderID, NextFolderPath );
									idByDir.Add( NextFolderPath, NextFolderID );
								}
							}
						}
					}

					ctx.Commit();
				}

				_dirById = dirById;
				_idByDir = idByDir;

				Log.Debug( "FolderManager took '{0}' for setup.", timer.Elapsed );
			}
		} // Load()

		private static byte[] GetFolderGroup( DbDataReader
			pReader, int iOrdinal )
		{
			int lSize = (int)pReader.GetBytes( iOrdinal, 0, null, 0, 0 );

			byte[] Ret = new byte[ lSize ];

			int retSize, i = 0;

			while ( i < lSize )
			{
				retSize = (int)pReader.GetBytes( iOrdinal, i, Ret, i, lSize - i );

				if ( retSize == 0 )
					throw new IOException( SR.MALFORMED_ATT_ID );

				i += retSize;
			}

			return Ret;
		} // GetFolderGroup()

		#endregion
		#region -----[ public dict style ]--------------------------------------------------------

		public IEnumerable<string> GetNames()
		{
			using ( _msRWSync.Lock( false, 10000 ) )
			{
				return new List<string>( _idByDir.Keys );
			}
		} // GetNames()

		/// <summary>
		/// A Caller using GetNames or FindMatches to iterate over a dictionary whose members may be disposed through 
		/// this object has to realize that she is iterating a copy, not the live data and hence runs into the risk that
		/// trying to dispose a member through this object while being inside a 'foreach' block within that iterator may produce
		/// an 'invalid operation' (changing disposable member of a loops iterator.)
		/// 
		/// To circumvent this / condense the two public getters into one, we declare this delegate-type.
		/// 'Model' use:
		/// 
		/// this.FolderCache.ForEachName(
		///    delegate(IEnumerable{String} folderPaths) {
		///       // perform actions on FolderPaths.
		///    } );
		/// 
		/// The object stays in its 'read-only' lockstate while the delegate is invoked (but changes through the delegate or
		/// from other threads are prevented.)
		/// </summary>
		/// <param name="action"></param>
		public void ForEachName( Action<IEnumerable<string>> action )
		{
			using ( _msRWSync.Lock( false, 10000 ) )
			{
				action( _idByDir.Keys );
			}
		} // ForEachName()

		public bool Contains( string path )
		{
			using ( _msRWSync.Lock( false, 10000 ) )
			{
				return priv_ContainsFolderPath( path );
			}
		} // Contains()

		private bool priv_ContainsFolderPath( string path )
		{
			return _idByDir.ContainsKey( path );
		}

		public bool TryGetId( string path, out long id )
		{
			using ( _msRWSync.Lock( false, 10000 ) )
			{
				return _idByDir.TryGetValue( path, out id );
			}
		} // TryGetId()

		public long GetOrCreateId( string path )
		{
			long id;

			using ( _msRWSync.Lock( false, 10000 ) )
			{
				if ( _idByDir.TryGetValue( path, out id ) )
					return id;
			}

			using ( _msRWSync.Lock( true, 10000 ) )
			{
				// now get real 'exclusive' lock to write   
				if ( _idByDir.TryGetValue( path, out id ) )
					return id;

				path = CString( path );

				using ( DatabaseTransaction ctx = _fileGroup.CreateTransaction( willModifyData: true ) )
				{
					id = _fileGroup.FolderManager_InsertFolder( ctx, path );
					// while we are here, create a new group if neccessary:
					CreateNewGroupIfExceeded( ctx );

					ctx.Commit();
				}

				_idByDir.Add( path, id );
				_dirById.Add( id, path );
			}
			return id;
		} // GetOrCreateId()

		private void CreateNewGroupIfExceeded( DatabaseTransaction ctx )
		{
			using ( DbCommand cmd = ctx.CreateCommand() )
			{
				cmd.CommandText = "SELECT COUNT( * ) FROM folders WHERE folder_id > (SELECT MAX(last) FROM folder_fetch_cmb)";
				if ( Convert.ToInt64( cmd.ExecuteScalar() ) < 10000L
				) return; // Not yet exceeded.
			} // using ( cmdStmt )

			FolderEntryList fg = new FolderEntryList();

			using ( DbCommand cmd = ctx.CreateCommand() )
			{
				cmd.CommandText = "SELECT folder_id, folder_path FROM folders WHERE folder_id > (SELECT MAX(last) FROM folder_fetch_cmb) ORDER BY folder_id ASC";

				using ( DbDataReader reader = cmd.ExecuteReader() )
				{
					while ( reader.Read() )
					{
						long lFolderID = reader.GetInt64( 0 );
						string strFolderPath = reader.GetString( 1 );

						fg.Add( new KeyValuePair<long, string>( lFolderID, strFolderPath ) );
					}
				}
			}

			_fileGroup.FolderManager_InsertFolderCmb( ctx, fg._first, fg._last, fg.Count, fg.Pack() );

			// Delete the members of the newly created folder group from 'folders'.
			using ( DbCommand cmd = ctx.CreateCommand() )
			{
				cmd.CommandText = "DELETE FROM folders WHERE folder_id > (SELECT MAX(last) FROM folder_fetch_cmb)";
				cmd.ExecuteNonQuery();
			}

		} // CreateNewGroupIfExceeded()


		public void RemoveFolders( string filter, RemoveMode mode )
		{
			using ( _msRWSync.Lock( true, 10000 ) )
			{
				// Collect action list:
				List<long> ids = new List<long>();
				foreach ( KeyValuePair<long, string> item in _dirById )
				{
					if ( filter == null || EscapedList.StartsWith( item.Value, filter ) )
					{
						ids.Add( item.Key );
					}
				}

				ids.Sort();

				if ( EnumHelper.EqualsValue<RemoveMode>( mode, RemoveMode.RemoveIfNotExternallyReferenced ) )
				{
					using ( DatabaseTransaction ctx = _fileGroup.CreateTransaction( willModifyData: false ) )
					{
						foreach ( string batch in _fileGroup.CreateCommaLists( new List<long>( ids ) ) )
						{
							using ( DbCommand cmd = ctx.CreateCommand() )
							{
								cmd.CommandText = "SELECT folder_id FROM attachments WHERE folder_id IN (" + batch + ")";

								using ( DbDataReader reader = cmd.ExecuteReader() )
								{
									while ( reader.Read() )
									{
										long lFolderID = reader.GetInt64( 0 );
										int pos = ids.BinarySearch( lFolderID );

										if ( pos >= 0 )
										{
											ids.RemoveAt( pos );
										}
									}
								}
							}
						}
						ctx.Commit();
					}
				}
				else
				{
					bool bFolderInUse = false;

					using ( DatabaseTransaction ctx = _fileGroup.CreateTransaction( willModifyData: false ) )
					{
						foreach ( string batch in _fileGroup.CreateCommaLists( new List<long>( ids ) ) )
						{
							using ( DbCommand cmd = ctx.CreateCommand() )
							{
								cmd.CommandText = "SELECT COUNT( * ) FROM attachments WHERE folder_id IN (" + batch + ")";
								if ( Convert.ToInt64( cmd.ExecuteScalar() ) > 0 )
								{
									bFolderInUse = true;
									break;
								}
							}
						}
						ctx.Commit();
					}

					if ( bFolderInUse )
					{
						throw new Exception( "" );
					}
				}

				if ( ids.Count > 0 )
				{
					using ( DatabaseTransaction ctx = _fileGroup.CreateTransaction( willModifyData: true ) )
					{
						// Remove from folders table:
						priv_CompleteRemove( ctx, ids );
						ctx.Commit();
					}

					foreach ( long id in ids )
					{
						string path = _dirById[ id ];
						_dirById.Remove( id );
						_idByDir.Remove( path );
					}
				}
			}
		} // RemoveFolders()

		private void priv_CompleteRemove( DatabaseTransaction ctxas, List<long> folderIds )
		{
			foreach ( string batch in _fileGroup.CreateCommaLists( new List<long>( folderIds ) ) )
			{
				using ( DbCommand cmd = ctxas.CreateCommand() )
				{
					cmd.CommandText = "DELETE FROM folders WHERE folder_id IN (" + batch + ")";
					cmd.ExecuteNonQuery();
				}
			}

			// Now handle the case where the folder is in a 'folder group' and one or some of its members
			// are to be removed (it may also be that a folder 'group' now has zero members
			// and is to be removed completely.)

			long low = folderIds[ 0 ];
			long high = folderIds[ folderIds.Count - 1 ];

			List<KeyValuePair<long, FolderEntryList>> rewriteItems = new List<KeyValuePair<long, FolderEntryList>>(); // (Hi, Fg)

			using ( DbCommand cmd = ctxas.CreateCommand() )
			{
				cmd.CommandText = "SELECT last, folders FROM folder_fetch_cmb WHERE @lo < last OR first < @hi";

				ctxas.SetDBParameter( cmd, "@lo", low );
				ctxas.SetDBParameter( cmd, "@hi", high );

				using ( DbDataReader reader = cmd.ExecuteReader() )
				{
					while ( reader.Read() )
					{
						long lHi = reader.GetInt64( 0 );
						byte[] packed = GetFolderGroup( reader, 1 );
						rewriteItems.Add( new KeyValuePair<long, FolderEntryList>( lHi, FolderEntryList.Unpack( packed ) ) );
					}
				}
			}

			foreach ( KeyValuePair<long, FolderEntryList> item in rewriteItems )
			{
				FolderEntryList Fg = item.Value;

				bool bMatchFound = false;

				// any match?
				foreach ( long match in folderIds )
				{
					int pos = Fg.FindIndex( entry => entry.Key == match );
					if ( pos != -1 )
					{
						Fg.RemoveAt( pos );
						bMatchFound = true;
					}
				}

				if ( bMatchFound )
				{
					if ( Fg.Count == 0 )
					{
						using ( DbCommand cmd = ctxas.CreateCommand() )
						{
							cmd.CommandText = "DELETE FROM folder_fetch_cmb WHERE @lshi = last";
							ctxas.SetDBParameter( cmd, "@lshi", item.Key );
							cmd.ExecuteNonQuery();
						}
					}
					else
					{

						using ( DbCommand cmd = ctxas.CreateCommand() )
						{
							cmd.CommandText = "UPDATE folder_fetch_cmb SET first = @newfirst, last = @newlast, count = @newcount, folders = @folders WHERE last = @lshi";
							ctxas.SetDBParameter( cmd, "@lshi", item.Key );
							ctxas.SetDBParameter( cmd, "@newfirst", Fg._first );
							ctxas.SetDBParameter( cmd, "@newlast", Fg._last );
							ctxas.SetDBParameter( cmd, "@newcount", Fg.Count );
							ctxas.SetDBParameter( cmd, "@folders", Fg.Pack() );
							cmd.ExecuteNonQuery();
						}
					}
				}
			}

		} // priv_CompleteRemove()
		#endregion
		#region -----[ indexer ]------------------------------------------------------------------

		public List<long> FindIds( string filter )
		{
			List<long> result = new List<long>();
			if ( !string.IsNullOrEmpty( filter ) )
			{
				using ( _msRWSync.Lock( false, 10000 ) )
				{
					foreach ( KeyValuePair<string, long> item in _idByDir )
					{
						if ( EscapedList.StartsWith( item.Key, filter ) )
						{
							result.Add( item.Value );
						}
					}
				}
			}
			return result;
		} // FindIds()

		public Dictionary<string, long> FindMatches( string folderPath )
		{
			Dictionary<string, long> result = new Dictionary<string, long>();
			if ( !string.IsNullOrEmpty( folderPath ) )
			{
				using ( _msRWSync.Lock( false, 10000 ) )
				{
					foreach ( KeyValuePair<string, long> item in _idByDir )
					{
						if ( EscapedList.StartsWith( item.Key, folderPath ) )
						{
							result.Add( item.Key, item.Value );
						}
					}
				}
			}
			return result;
		} // FindMatches()

		public long this[ string path ]
		{
			get
			{
				using ( _msRWSync.Lock( false, 10000 ) )
				{
					long tmp;
					if ( !_idByDir.TryGetValue( path, out tmp ) )
						throw new Exception( string.Format( "Folder with path '{0}' not found in group '{1}'.", path, _fileGroup.DisplayName ) );

					return tmp;
				}
			}
		}
		public string this[ long id ]
		{
			get
			{
				using ( _msRWSync.Lock( false, 10000 ) )
				{
					string tmp;
					if ( !_dirById.TryGetValue( id, out tmp ) )
						throw new Exception( string.Format( "Folder with ID '{0}' not found in group '{1}'.", id, _fileGroup.DisplayName ) );

					return tmp;
				}
			}
		} // idx[]

		#endregion
		#region -----[ IDisposable ]--------------------------------------------------------------

		public void Dispose()
		{
			DisposeHelper.Dispose( ref _msRWSync );
		}

		#endregion
	} // class FolderCache
} // namespace FolderCaching
