/*
 * Implements a file group whose message records, MIME entity rows, folder statistics, properties
 * and search index registrations are kept in a SQL Server database reached through accg. Entity
 * content goes to one of two places: a file store under ContentPath with a recovery record store
 * in wrj, or, when no content path is set, a che built on the same database wrapper. The
 * constructor opens the database and reads the key and identifier properties. It then picks the
 * content store and derives NeedsUpgrade from three timestamp properties. A message is written by
 * inserting its row and then recursively inserting each MIME entity with its parent's id, all in
 * the caller's transaction, while read methods each open and commit their own transaction and map
 * folder ids through wre. The static acci prepares a new store before a chk is constructed on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.IO;
using RalviRio.Common.Types;
using RalviRio.Storage;

using az;
using bh;
using dl;
using dm;
using eh;
using eq;
using fl;

namespace ef
{
    internal sealed partial class chk : FileGroup
    {
        /// <summary>
        /// Runs the setup steps in a fixed order, because each step needs the one before it. The
        /// database wrapper must exist before any property is read. The key property in wra must be
        /// read before either content store or the recovery record store is given it. wrw, the bre
        /// construction, wsj and wsu run only after NeedsUpgrade has been assigned. Any exception
        /// undoes the registration and releases what was created so far, then rethrows.
        /// </summary>
        internal chk( bqd owner, int id, string name, bool firstFlag, bool secondFlag, aok settings ) : base( owner, id, name, string.Empty, settings.ContentPath, settings.IndexPath, firstFlag, secondFlag )
        {
            try
            {
                // wrg is true when no content path was configured. It selects the database-backed
                // content store below, turns off recovery records, and skips the content-path
                // free-space check.
                wrg = string.IsNullOrEmpty( ContentPath );

                DebugLog.hbj( ctz.Get(283958), Name );

                accg = new chh( settings );
                wrb = accg.acby( ctz.Get(139988) );

                // The group is added to bpe.wpa at this point, so every failure after this line
                // must remove it again, which the catch block does first.
                bpe.wpa.Add( this );

                // This property value becomes EncryptionKey for the content store and the key of
                // the recovery record store; acci writes it as the Base64 form of 32 random bytes
                // when a store is created.
                wra = accg.acby( ctz.Get(280289) );

                DebugLog.hbj( ctz.Get(270739) );

                accg.accf( ctz.Get(290665), true, typeof(chk).Assembly, ctz.Get(290674), owner, cht.aceb, cht.acec );

                // A database-only group uses che and never creates a recovery record store, so wrj
                // stays null; every later use of wrj is guarded by a wrg test.
                if( wrg )
                {
                    wrd = new che( accg );
                }
                else
                {
                    wrd = new bop( ContentPath, false );

                    wrj = new RecoveryRecordStore( ContentPath, wra, false );
                }

                // Assigned after construction for either store type, so both kinds of store
                // receive the same key.
                wrd.EncryptionKey = wra;

                // acci writes each of these three timestamp properties for a new store, so a
                // missing one marks an older store and feeds NeedsUpgrade.
                bool needsUpgrade = accg.acby( ctz.Get(270915) ) == null;
                if( needsUpgrade )
                {
                    DebugLog.hbj( ctz.Get(270948) );
                }

                bool timestampModified = accg.acby( ctz.Get(188850) ) == null;
                // The missing timestamp is repaired in place only when recovery records are off.
                // NeedsUpgrade has not been assigned yet at this point. For a database-only group
                // (wrg true), WriteRecoveryRecords is always false, so that group always takes the
                // repair branch.
                if( timestampModified )
                {
                    if( !WriteRecoveryRecords )
                    {
                        accg.acbz( ctz.Get(188850), wv.ivf( DateTime.UtcNow ) );

                        // Once written here, this timestamp no longer counts toward NeedsUpgrade.
                        timestampModified = false;
                    }
                    else
                    {
                        DebugLog.hbj( ctz.Get(271034) );
                    }
                }

                bool timestampLastWrite = accg.acby( ctz.Get(190930) ) == null;
                if( timestampLastWrite )
                {
                    DebugLog.hbj( ctz.Get(271075) );
                }

                // A store with all three properties present yields false. A file-backed store
                // lacking only the last-write timestamp yields true, which also turns
                // WriteRecoveryRecords off until the upgrade method clears the flag.
                NeedsUpgrade = needsUpgrade || timestampLastWrite || timestampModified;

                // wrw runs before wrf is built, and wsj and wsu run after it; all three steps come
                // after NeedsUpgrade is known.
                wrw();

                wrf = new bre( this );

                wsj();

                wsu();

                acch = false;
            }
            catch
            {
                // Cleans up in reverse order of creation, registration first. The bare throw
                // rethrows the original exception unchanged.
                bpe.wpa.wpd( this );

                ww.ivu( ref wrf );
                ww.ivu( ref wrd );
                ww.ivu( ref accg );

                throw;
            }
        }

        /// <summary>
        /// acch marks the object as already disposed, so a second call does nothing. The database
        /// wrapper is handed to ww.ivu after the base class has disposed, and the group is removed
        /// from bpe.wpa last.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( !acch )
            {
                base.Dispose( disposing );

                ww.ivu( ref accg );
                acch = true;

                bpe.wpa.wpd( this );
            }
        }

        /// <summary>
        /// Recovery records are written only for file-backed groups that need no upgrade.
        /// </summary>
        public override bool WriteRecoveryRecords => !wrg && !NeedsUpgrade;

        /// <summary>
        /// Runs the stored command with value as an unlimited-length NVARCHAR and returns the
        /// BIGINT id the command places in its output parameter.
        /// </summary>
        public override long __nc6edaf75c30257c6cd69472c( aaj transaction, string value )
        {
            using( var command = accg.acbx( transaction ) )
            {
                command.CommandText = ctz.Get(290723);

                command.Parameters.Add( ctz.Get(195720), SqlDbType.NVarChar, -1 ).Value = value;

                var idParameter = command.Parameters.Add( ctz.Get(290869), SqlDbType.BigInt );
                idParameter.Direction = ParameterDirection.Output;

                command.ExecuteNonQuery();

                return (long)idParameter.Value;
            }
        }

        /// <summary>
        /// Uses the same output-parameter pattern as above. The three numbers and the byte array go
        /// through AddWithValue, so their SQL types are inferred from the .NET types.
        /// </summary>
        public override long __n7e05270017079d7138e61e30( aaj transaction, long firstValue, long secondValue, int thirdValue, byte[] data )
        {
            using( var command = accg.acbx( transaction ) )
            {
                command.CommandText = ctz.Get(290882);

                command.Parameters.AddWithValue( ctz.Get(180728), firstValue );
                command.Parameters.AddWithValue( ctz.Get(180749), secondValue );
                command.Parameters.AddWithValue( ctz.Get(180766), thirdValue );
                command.Parameters.AddWithValue( ctz.Get(180783), data );

                var idParameter = command.Parameters.Add( ctz.Get(291104), SqlDbType.BigInt );
                idParameter.Direction = ParameterDirection.Output;

                command.ExecuteNonQuery();

                return (long)idParameter.Value;
            }
        }

        /// <summary>
        /// The string stored under this property, or null when it is absent, is passed to xb.iyo to
        /// produce the nullable result.
        /// </summary>
        protected override long? __n0778f33507aaf004632f261a()
        {
            return xb.iyo( accg.acby( ctz.Get(271437) ) );
        }

        /// <summary>
        /// Writes null to the same property that the methods just above and below read and write.
        /// </summary>
        protected override void __ndc260557385a3634715603f6()
        {
            accg.acbz( ctz.Get(271437), null );
        }

        protected override void __nfcd42d6c26ef9624ab1ad8fb()
        {
            DebugLog.hbj( ctz.Get(271466), FileGroupID );

            // Stores StatisticsNumberOfMessages as text; this is the value the reader above later
            // hands to xb.iyo.
            accg.acbz( ctz.Get(271437), StatisticsNumberOfMessages.ToString() );

            DebugLog.hbj( ctz.Get(271519) );
        }

        /// <summary>
        /// Adds the database size to the sizes reported by wrf and wrd. Any exception is logged and
        /// reported as 0, so a failure reads the same as an empty store.
        /// </summary>
        public override long __nc04af90eff42e8981f460f54()
        {
            try
            {
                return accg.DatabaseSize + wrf.__n991e2f470e0c60bc72d578c6() + wrd.__n991e2f470e0c60bc72d578c6();
            }
            catch( Exception ex )
            {
                DebugLog.hbm( ctz.Get(271564), ex );
                return 0;
            }
        }

        /// <summary>
        /// Unlike the total above, exceptions propagate here. wrf's size is the one reported as
        /// otherSize.
        /// </summary>
        public override void __n016b60b52ff4415706924186( out long databaseSize, out long contentSize, out long otherSize )
        {            
            databaseSize = accg.DatabaseSize;
            contentSize = wrd.__n991e2f470e0c60bc72d578c6();
            otherSize = wrf.__n991e2f470e0c60bc72d578c6();
        }

        /// <summary>
        /// Prepares a new store before any chk is constructed on it, in this order: the content
        /// directory through bop.wmp (only when a content path is set), the index directory, the
        /// database, then the initial properties. It writes every property the constructor tests
        /// for, so none of the constructor's missing-timestamp checks fire on a fresh store.
        /// </summary>
        internal static void acci( aok settings )
        {
            bool hasContentStore = !string.IsNullOrEmpty( settings.ContentPath );
            if( hasContentStore )
            {
                bop.wmp( settings.ContentPath, false );
            }

            if( !string.IsNullOrEmpty( settings.IndexPath ) )
            {
                Directory.CreateDirectory( settings.IndexPath );
            }

            DebugLog.hbj( ctz.Get(291121) + settings.DatabaseName );

            chh.acbu( settings );

            DebugLog.hbj( ctz.Get(284078) );

            // Produces 32 bytes from the cryptographic generator. Their Base64 form, 44 characters
            // long, is stored as the key property that the constructor later reads into wra.
            byte[] key = new byte[ 32 ];
            using( var rng = System.Security.Cryptography.RandomNumberGenerator.Create() )
            {
                rng.GetBytes( key );
            }

            var encryptionKey = Convert.ToBase64String( key );

            // One value is used for all three timestamp properties, both in the database and in
            // the recovery record store.
            string timestamp = wv.ivf( DateTime.UtcNow );

            string identifier = Guid.NewGuid().ToString();

            // The wrapper is disposed as soon as the five properties are written; the constructor
            // opens its own.
            using( var database = new chh( settings ) )
            {
                database.acbz( ctz.Get(280289), encryptionKey );
                database.acbz( ctz.Get(139988), identifier );
                database.acbz( ctz.Get(270915), timestamp );
                database.acbz( ctz.Get(190930), timestamp );
                database.acbz( ctz.Get(188850), timestamp );
            }

            // Copies the identifier and the three timestamps into the recovery record store, which
            // is opened with the same Base64 key. It also stores the same string that the
            // constructor passes first to accf.
            if( hasContentStore )
            {
                var recoveryRecordStore = new RecoveryRecordStore( settings.ContentPath, encryptionKey, false );
                recoveryRecordStore.wzw( delegate(PropertySet properties)
                {
                    properties[ ctz.Get(139988) ] = identifier;
                    properties[ ctz.Get(189045) ] = ctz.Get(290665);
                    properties[ ctz.Get(270915) ] = timestamp;
                    properties[ ctz.Get(190930) ] = timestamp;
                    properties[ ctz.Get(188850) ] = timestamp;
                } );
            }
        }

        /// <summary>
        /// The flag is ignored; every call opens a new transaction from the database wrapper.
        /// </summary>
        public override aaj __nce3b6fb5127b588372e5fc4a( bool flag )
        {
            return accg.acbw();
        }

        /// <summary>
        /// Registers the index row, creates the index file in IndexPath, and builds the brb object,
        /// all inside one transaction. The file name comes from wx.iwk applied to the new number
        /// plus a fixed suffix. The commit runs only after the file and the object have both been
        /// created.
        /// </summary>
        protected override SearchIndex __nab38c2d2f71e50e1db414b7a( string name, int? id )
        {
            int num;
            SearchIndex result;

            using( var transaction = __nce3b6fb5127b588372e5fc4a( true ) )
            {
                num = RegisterSearchIndex( transaction, name, id );

                brb.xhg( Path.Combine( IndexPath, wx.iwk( num ) + ctz.Get(58773) ), wrb, name );

                result = new brb( this, num, name, IndexPath, 2 );

                transaction.Commit();
            }

            return result;
        }

        /// <summary>
        /// Without an id, the command assigns one and returns it through an output parameter. With
        /// an id, the caller's number is inserted as given and returned unchanged. Both paths
        /// register format 2, the same value passed to brb by the caller.
        /// </summary>
        private int RegisterSearchIndex( aaj transaction, string name, int? id )
        {
            short indexFormat = 2;
            int result;

            if( !id.HasValue )
            {
                using( var command = accg.acbx( transaction ) )
                {
                    command.CommandText = ctz.Get(291146);

                    var idParameter = command.Parameters.Add( ctz.Get(291364), SqlDbType.Int );
                    idParameter.Direction = ParameterDirection.Output;

                    command.Parameters.AddWithValue( ctz.Get(188264), name );
                    command.Parameters.AddWithValue( ctz.Get(271977), indexFormat );

                    command.ExecuteNonQuery();

                    result = (int)idParameter.Value;
                }
            }
            else
            {
                using( var command = accg.acbx( transaction ) )
                {
                    command.CommandText = ctz.Get(291385);

                    command.Parameters.AddWithValue( ctz.Get(185151), id.Value );
                    command.Parameters.AddWithValue( ctz.Get(188264), name );
                    command.Parameters.AddWithValue( ctz.Get(271977), indexFormat );

                    command.ExecuteNonQuery();

                    result = id.Value;
                }
            }

            return result;
        }

        protected override bool __n8b789c38ac9cabf109a110eb( long requiredSpace )
        {
            // Each check requires requiredSpace plus a fixed margin of 104857600. For example,
            // requiredSpace 50,000,000 needs wf.irh to report at least 154,857,600 for each path
            // checked. The content path is skipped for database-only groups; the index path is
            // always checked.
            long num = 104857600L;
            if( !wrg && wf.irh( ContentPath ) < num + requiredSpace )
            {
                return false;
            }
            if( wf.irh( IndexPath ) < num + requiredSpace )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up content by its 40-character hash and reads only the first row. On a match it
        /// returns container, entry and the decoded flag, where any non-zero SMALLINT counts as
        /// true. With no row, the out values are -1, -1 and false, and the result is false.
        /// </summary>
        protected override bool __na062a93a7a68f2f82f8e3ffb( aaj transaction, string hash, out long container, out int entry, out bool isDecoded )
        {
            using( var command = accg.acbx( transaction ) )
            {
                command.CommandText = ctz.Get(291603);

                command.Parameters.Add( ctz.Get(272144), SqlDbType.Char, 40 ).Value = hash;

                using( var reader = command.ExecuteReader() )
                {
                    if( !reader.Read() )
                    {
                        container = -1;
                        entry = -1;
                        isDecoded = false;
                        return false;
                    }

                    container = reader.GetInt64( 0 );
                    entry = reader.GetInt32( 1 );
                    isDecoded = reader.GetInt16( 2 ) != 0;
                    return true;
                }
            }
        }

        /// <summary>
        /// Inserts the message row and reads its new id from an output parameter. It then stores
        /// the whole MIME tree under that id, starting from rootEntity with no parent and position
        /// 0. Everything runs on the caller's transaction, so the caller decides whether the
        /// message and its entities commit together.
        /// </summary>
        protected override long __n70b398d31d0388e90ecda882( aaj transaction, long folderId, string key, string headerHash, DateTime firstDate, DateTime secondDate, aqc kind, long size, age rootEntity, string firstText, string secondText )
        {
            DebugLog.hbj( ctz.Get(284411), folderId );

            long num;

            using( var hhSqlCommand = accg.acbx( transaction ) )
            {
                hhSqlCommand.CommandText = ctz.Get(291765);

                var hhSqlParameter = hhSqlCommand.Parameters.Add( ctz.Get(186165), SqlDbType.BigInt );
                hhSqlParameter.Direction = ParameterDirection.Output;

                hhSqlCommand.Parameters.Add( ctz.Get(186178), SqlDbType.BigInt ).Value = folderId;
                hhSqlCommand.Parameters.Add( ctz.Get(272661), SqlDbType.VarChar, 200 ).Value = key;
                hhSqlCommand.Parameters.Add( ctz.Get(272678), SqlDbType.Char, 40 ).Value = headerHash;
                hhSqlCommand.Parameters.Add( ctz.Get(272695), SqlDbType.DateTime ).Value = firstDate;
                hhSqlCommand.Parameters.Add( ctz.Get(186406), SqlDbType.Int ).Value = (int)kind;
                hhSqlCommand.Parameters.Add( ctz.Get(272704), SqlDbType.DateTime ).Value = secondDate;
                hhSqlCommand.Parameters.Add( ctz.Get(272717), SqlDbType.BigInt ).Value = size;
                // These NVARCHAR parameters are added without a size, so ADO.NET takes the size
                // from each value.
                hhSqlCommand.Parameters.Add( ctz.Get(186415), SqlDbType.NVarChar ).Value = firstText;
                hhSqlCommand.Parameters.Add( ctz.Get(186436), SqlDbType.NVarChar ).Value = secondText;

                // The affected-row count goes to wtw before the new id is read.
                wtw( hhSqlCommand.ExecuteNonQuery() );

                num = (long)hhSqlParameter.Value;

                DebugLog.hbj( ctz.Get(284890), num );                
            }

            __n754dceddb65e275ef914e7db( transaction, num, null, rootEntity, 0 );
            return num;
        }

        /// <summary>
        /// Writes one entity row, then recurses into ChildEntities in list order, passing the new
        /// row's id as parentId and the child's index as position. For example, a root with two
        /// children is written with parent null and position 0, then the children with the root's
        /// id and positions 0 and 1. Recursion depth equals the depth of the MIME tree.
        /// </summary>
        protected override void __n754dceddb65e275ef914e7db( aaj transaction, long messageId, long? parentId, age entity, int position )
        {
            long num;

            using( var command = accg.acbx( transaction ) )
            {
                command.CommandText = ctz.Get(292219);

                var hhSqlParameter = command.Parameters.Add( ctz.Get(187215), SqlDbType.BigInt );
                hhSqlParameter.Direction = ParameterDirection.Output;

                command.Parameters.Add( ctz.Get(186165), SqlDbType.BigInt ).Value = messageId;
                // The optional columns start as DBNull and are overwritten below only when a
                // parent or content is present.
                command.Parameters.Add( ctz.Get(273253), SqlDbType.BigInt ).Value = DBNull.Value;
                command.Parameters.Add( ctz.Get(273282), SqlDbType.Int ).Value = position;
                command.Parameters.Add( ctz.Get(273295), SqlDbType.BigInt ).Value = DBNull.Value;
                command.Parameters.Add( ctz.Get(273320), SqlDbType.Int ).Value = DBNull.Value;
                command.Parameters.Add( ctz.Get(273341), SqlDbType.SmallInt ).Value = DBNull.Value;
                command.Parameters.Add( ctz.Get(272144), SqlDbType.Char, 40 ).Value = DBNull.Value;

                // HeaderContainer and HeaderEntry must hold values; reading .Value on an empty
                // nullable throws InvalidOperationException.
                command.Parameters.Add( ctz.Get(273366), SqlDbType.BigInt ).Value =  entity.HeaderContainer.Value;
                command.Parameters.Add( ctz.Get(273391), SqlDbType.Int ).Value = entity.HeaderEntry.Value;
                command.Parameters.Add( ctz.Get(272678), SqlDbType.VarChar ).Value = entity.HeaderHash;

                if( parentId != null )
                {
                    command.Parameters[ ctz.Get(273253) ].Value = parentId.Value;
                }

                // An entity with data must already carry a content hash and a container and entry
                // location, and an entity without data must carry no hash. Each condition is
                // passed to bqe.wxs together with a message.
                if( entity.Data != null )
                {
                    bqe.wxs( entity.ContentHash != null, ctz.Get(273408) );
                    bqe.wxs( entity.ContentContainer != null && entity.ContentEntry != null, ctz.Get(273461) );

                    command.Parameters[ ctz.Get(273295) ].Value = entity.ContentContainer;
                    command.Parameters[ ctz.Get(273320) ].Value = entity.ContentEntry;
                    // The decoded flag is stored as SMALLINT 1 or 0, which matches the tests
                    // applied when it is read back.
                    command.Parameters[ ctz.Get(273341) ].Value = entity.ContentIsDecoded ? 1 : 0;
                    command.Parameters[ ctz.Get(272144) ].Value = entity.ContentHash;
                }
                else
                {
                    bqe.wxs( entity.ContentHash == null, ctz.Get(273514) );
                }

                wtw( command.ExecuteNonQuery() );

                num = (long)hhSqlParameter.Value;
            }

            // Children are written after their parent's row, so the parent id is already known
            // when they are inserted.
            int count = entity.ChildEntities.Count;
            for( int i = 0; i < count; i++ )
            {
                age child = entity.ChildEntities[ i ];
                __n754dceddb65e275ef914e7db( transaction, messageId, num, child, i );
            }
        }

        /// <summary>
        /// Returns true when the command affected at least one row, and false when no row matched
        /// messageId.
        /// </summary>
        protected override bool __ndafc47b4f26fccc664992efe( aaj transaction, long messageId )
        {
            using( var command = accg.acbx( transaction ) )
            {
                command.CommandText = ctz.Get(292765);

                command.Parameters.Add( ctz.Get(186165), SqlDbType.BigInt ).Value = messageId;

                return command.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Builds the query from a fixed base text plus one of two suffixes, depending on whether
        /// messageId narrows the search. key is sent as VARCHAR without a size. The folder in
        /// column 1 is mapped through wre rather than returned as a raw id.
        /// </summary>
        public override List<aqe> __na9f9e5e615d2ac193faa24ed( string key, long? messageId )
        {
            var list = new List<aqe>();

            using( var transaction = accg.acbw() )
            {
                using( var command = accg.acbx( transaction ) )
                {
                    command.CommandText = ctz.Get(273681) + ( messageId != null ? ctz.Get(273815) : ctz.Get(2790) );

                    command.Parameters.Add( ctz.Get(272661), SqlDbType.VarChar ).Value = key;
                    if( messageId != null )
                    {
                        command.Parameters.AddWithValue( ctz.Get(186165), messageId.Value );
                    }

                    using( var sqlDataReader = command.ExecuteReader() )
                    {
                        while( sqlDataReader.Read() )
                        {
                            var messageInfo = new aqe();

                            messageInfo.ois = FileGroupID;
                            messageInfo.oit = sqlDataReader.GetInt64( 0 );
                            messageInfo.oiu = wre[ sqlDataReader.GetInt64( 1 ) ];
                            messageInfo.oiv = sqlDataReader.GetDateTime( 2 );
                            messageInfo.oiw = sqlDataReader.GetDateTime( 3 );
                            messageInfo.oiz = (aqc)sqlDataReader.GetInt32( 4 );
                            messageInfo.oiy = sqlDataReader.GetString( 5 );

                            list.Add( messageInfo );
                        }
                    }
                }

                transaction.Commit();
            }

            return list;
        }

        /// <summary>
        /// Chooses between a detailed query and a short one. Both return an id and two dates in
        /// columns 0 to 2, but only the detailed one is read for columns 3 to 5, so rows from the
        /// short query leave oix, oiy and oiz unset. The folder is looked up from folderId, not
        /// from the result set. Rows are added to target as they are read, so target is already
        /// filled before the commit.
        /// </summary>
        protected override void __n1262a777b29b1286d1263c8f( long folderId, bool withDetails, aqf target )
        {
            using( var transaction = accg.acbw() )
            {
                using( var sqlCommand = accg.acbx( transaction ) )
                {
                    if( withDetails )
                    {
                        sqlCommand.CommandText = ctz.Get(273844);
                    }
                    else
                    {
                        sqlCommand.CommandText = ctz.Get(273978);
                    }

                    sqlCommand.Parameters.AddWithValue( ctz.Get(186178), folderId );

                    using( var sqlDataReader = sqlCommand.ExecuteReader() )
                    {
                        while( sqlDataReader.Read() )
                        {
                            var messageInfo = new aqe();
                            
                            messageInfo.ois = FileGroupID;
                            messageInfo.oit = sqlDataReader.GetInt64( 0 );
                            messageInfo.oiu = wre[ folderId ];
                            messageInfo.oiv = sqlDataReader.GetDateTime( 1 );
                            messageInfo.oiw = sqlDataReader.GetDateTime( 2 );

                            if( withDetails )
                            {
                                messageInfo.oix = sqlDataReader.GetString( 3 );
                                messageInfo.oiy = sqlDataReader.GetString( 4 );
                                messageInfo.oiz = (aqc)sqlDataReader.GetInt32( 5 );
                            }

                            target.Add( messageInfo );
                        }
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Each row becomes an aod built from the group id, an int64, a date and another int64,
        /// taken from columns 0 to 2 in order.
        /// </summary>
        protected override void __n885a5b47d3756b1cb514df61( long folderId, List<aod> target )
        {
            using( var transaction = accg.acbw() )
            {
                using( var command = accg.acbx( transaction ) )
                {
                    command.CommandText = ctz.Get(274071);
                    
                    command.Parameters.AddWithValue( ctz.Get(186178), folderId );

                    using( var sqlDataReader = command.ExecuteReader() )
                    {
                        while( sqlDataReader.Read() )
                        {
                            var item = new aod( FileGroupID, sqlDataReader.GetInt64( 0 ), sqlDataReader.GetDateTime( 1 ), sqlDataReader.GetInt64( 2 ) );

                            target.Add( item );
                        }
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Reads the message row first and throws ServerException with ResourceNotFound when it is
        /// missing. When loadEntities is set, a second query in the same transaction reads every
        /// entity row of the message. Rows with a parent are recorded in the dictionary as entity
        /// id to parent id, the row without one becomes rootEntity, and wtu then links the list.
        /// rootEntity stays null when loadEntities is false.
        /// </summary>
        public override void __nab43da6ceaaea0de60174504( long messageId, bool loadEntities, bpn contentMode, out MessageArchiveInfo info, out age rootEntity )
        {
            using( var transaction = accg.acbw() )
            {
                using( var sqlCommand = accg.acbx( transaction ) )
                {
                    sqlCommand.CommandText = ctz.Get(274160);
                    
                    sqlCommand.Parameters.Add( ctz.Get(186165), SqlDbType.BigInt ).Value = messageId;

                    using( var sqlDataReader = sqlCommand.ExecuteReader() )
                    {
                        if( !sqlDataReader.Read() )
                        {
                            throw new ServerException( bsr.DBStorageMailNotFound, ApiErrorCode.ResourceNotFound );
                        }

                        info = new MessageArchiveInfo();
                        
                        info.oap = FileGroupID;
                        info.oaq = messageId;
                        info.oar = wre[ sqlDataReader.GetInt64( 0 ) ];
                        // These reads use column names, unlike the positional reads elsewhere;
                        // each cast needs a non-null value.
                        info.oau = (string)sqlDataReader[ ctz.Get(143909) ];
                        info.oav = (string)sqlDataReader[ ctz.Get(186573) ];
                        info.oaw = (DateTime)sqlDataReader[ ctz.Get(59743) ];
                        info.oax = (DateTime)sqlDataReader[ ctz.Get(186590) ];
                        info.oay = (long)sqlDataReader[ ctz.Get(186603) ];
                        info.oaz = (int)sqlDataReader[ ctz.Get(186612) ];
                    }
                }

                rootEntity = null;

                if( loadEntities )
                {
                    var list = new agf();
                    var dictionary = new Dictionary<long, long>();

                    using( var sqlCommand = accg.acbx( transaction ) )
                    {
                        sqlCommand.CommandText = ctz.Get(274366);

                        sqlCommand.Parameters.Add( ctz.Get(186165), SqlDbType.BigInt ).Value = messageId;

                        using( var sqlDataReader = sqlCommand.ExecuteReader() )
                        {
                            while( sqlDataReader.Read() )
                            {
                                var entity = new age();
                                list.Add( entity );
                                
                                entity.MimeEntityID = (long)sqlDataReader[ ctz.Get(186663) ];

                                // If several rows lack a parent, the last one read becomes
                                // rootEntity.
                                if( sqlDataReader[ ctz.Get(186680) ] != DBNull.Value )
                                {
                                    dictionary.Add( entity.MimeEntityID.Value, (long)sqlDataReader[ ctz.Get(186680) ] );
                                }
                                else
                                {
                                    rootEntity = entity;
                                }

                                entity.__Position = (int)sqlDataReader[ ctz.Get(186705) ];
                                
                                // A header stored as a string is used directly. Otherwise the
                                // header container, entry and hash columns are read and the entity
                                // is passed to wtq.
                                if( sqlDataReader[ ctz.Get(274724) ] is string headerString )
                                {
                                    entity.HeaderString = headerString;
                                }
                                else
                                {
                                    entity.HeaderContainer = (long)sqlDataReader[ ctz.Get(186718) ];
                                    entity.HeaderEntry = (int)sqlDataReader[ ctz.Get(186739) ];
                                    entity.HeaderHash = (string)sqlDataReader[ ctz.Get(186573) ];

                                    wtq( entity );
                                }

                                // Content columns are read only when a content container is
                                // present; the hash is optional even then.
                                if( sqlDataReader[ ctz.Get(186769) ] != DBNull.Value )
                                {
                                    entity.ContentContainer = (long)sqlDataReader[ ctz.Get(186769) ];
                                    entity.ContentEntry = (int)sqlDataReader[ ctz.Get(186794) ];
                                    entity.ContentIsDecoded = (short)sqlDataReader[ ctz.Get(186811) ] == 1;

                                    if( sqlDataReader[ ctz.Get(186836) ] != DBNull.Value )
                                    {
                                        entity.ContentHash = (string)sqlDataReader[ ctz.Get(186836) ];
                                    }

                                    // Decides whether wtr is called for this entity. It is never
                                    // called for bpn.None and always called for any mode other
                                    // than SearchableContent. For SearchableContent it is called
                                    // only when entity.ldx returns true, being told whether this
                                    // row is the root, or when ContentType equals a fixed string.
                                    if( contentMode != bpn.None && ( contentMode != bpn.SearchableContent || entity.ldx( sqlDataReader[ ctz.Get(186680) ] == DBNull.Value ) || entity.ContentType == ctz.Get(60488) ) )
                                    {
                                        wtr( entity );
                                    }
                                }
                            }
                        }

                        // A message with no parentless entity row, including one with no entity
                        // rows at all, throws a plain Exception here rather than ServerException.
                        if( rootEntity == null )
                        {
                            throw new Exception( bsr.DBStorageMailNotFound );
                        }

                        wtu( rootEntity, list, dictionary );
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Replaces the caller's command text and adds the two BIGINT range bounds. command must be
        /// a SqlCommand. The caller owns both the command and the returned reader.
        /// </summary>
        protected override DbDataReader __n60227f5d8bf9b3dc4803a642( DbCommand command, long rangeStart, long rangeEnd )
        {
            ( command as SqlCommand ).CommandText = ctz.Get(286443);

            var sqlCommand = command as SqlCommand;
            sqlCommand.Parameters.Add( ctz.Get(275227), SqlDbType.BigInt ).Value = rangeStart;
            sqlCommand.Parameters.Add( ctz.Get(275240), SqlDbType.BigInt ).Value = rangeEnd;

            return sqlCommand.ExecuteReader();
        }

        /// <summary>
        /// Same pattern as the method above, with a different query text.
        /// </summary>
        protected override DbDataReader __n47324d2d4087cd8234f9a7ae( DbCommand command, long rangeStart, long rangeEnd )
        {
            ( command as SqlCommand ).CommandText = ctz.Get(286929);

            var sqlCommand = command as SqlCommand;
            sqlCommand.Parameters.Add( ctz.Get(275227), SqlDbType.BigInt ).Value = rangeStart;
            sqlCommand.Parameters.Add( ctz.Get(275240), SqlDbType.BigInt ).Value = rangeEnd;

            return sqlCommand.ExecuteReader();
        }

        /// <summary>
        /// Lazily yields pairs for the given ids in batches. Each id is appended followed by a
        /// comma, and a batch is sent once the text reaches 8000 characters or the last id has been
        /// added, after the trailing comma is removed. For example, ids {5, 12} produce the single
        /// batch "5,12". Being an iterator, it keeps the transaction open until the caller stops
        /// enumerating and commits only if enumeration reaches the end. An empty array returns
        /// before any transaction is opened.
        /// </summary>
        protected override IEnumerable<bpo> __nde1016852461c3c05c1758a3( long[] ids )
        {
            if( ids.Length == 0 )
            {
                yield break;
            }

            var num = 8000;

            using( var hhSqlTransaction = __nce3b6fb5127b588372e5fc4a( false ) )
            {
                var stringBuilder = new StringBuilder();
                for( int i = 0; i < ids.Length; i++ )
                {
                    stringBuilder.Append( ( ids[ i ] ).ToString() ).Append( ',' );
                    if( stringBuilder.Length >= num || ( i == ids.Length - 1 && stringBuilder.Length > 1 ) )
                    {
                        stringBuilder.Remove( stringBuilder.Length - 1, 1 );
                        using( var sqlCommand = accg.acbx( hhSqlTransaction ) )
                        {
                            // The joined ids are placed into the query text with string.Format,
                            // and the builder is replaced so the next batch starts empty.
                            sqlCommand.CommandText = string.Format( ctz.Get(322047), stringBuilder.ToString() );

                            stringBuilder = new StringBuilder();
                            using( var sqlDataReader = sqlCommand.ExecuteReader() )
                            {
                                while( sqlDataReader.Read() )
                                {
                                    yield return new bpo( sqlDataReader.GetInt64( 0 ), sqlDataReader.GetInt64( 1 ) );
                                }
                            }
                        }
                    }
                }

                hhSqlTransaction.Commit();
            }
        }

        public override void __nc6045989b21942c6f9445225(WriteLineCallback writeLine)
        {
        }

        /// <summary>
        /// Builds the condition list from whichever filters are set: an id list, two date ranges,
        /// and a minimum and maximum value. Fragments are joined with one connector before the
        /// first and another before each of the rest. Every row read is added to results, but only
        /// rows whose column 5 or 6 is not a string are also returned in the list.
        /// </summary>
        protected override List<SearchResultItem> __n997b949cbb7ad8682f3278ea( aaj transaction, string idList, DateTime? firstFrom, DateTime? firstTo, DateTime? secondFrom, DateTime? secondTo, long? minimumValue, long? maximumValue, aqv results, bool idsOnly )
        {
            var list = new List<SearchResultItem>();
            using( var sqlCommand = accg.acbx( transaction ) )
            {
                var list2 = new List<string>();

                if( !string.IsNullOrEmpty( idList ) )
                {
                    // Each part is trimmed and reparsed as a long with the invariant culture, so
                    // non-numeric input throws FormatException before any SQL runs. For example, "
                    // 7, 42" becomes "7,42" and uses the list fragment with its closing suffix. A
                    // single "7" has no comma and uses the single-id fragment.
                    idList = string.Join( ",", idList.Split( ',' ).Select( part => long.Parse( part.Trim(), CultureInfo.InvariantCulture ).ToString( CultureInfo.InvariantCulture ) ) );

                    if( idList.IndexOf( ',' ) == -1 )
                    {
                        list2.Add( ctz.Get(275575) + idList );
                    }
                    else
                    {
                        list2.Add( ctz.Get(275592) + idList + ctz.Get(16343) );
                    }
                }

                if( firstFrom != null )
                {
                    // Each date is clamped by acck into the SqlDateTime range before it is added
                    // as a parameter.
                    firstFrom = new DateTime?( acck( firstFrom.Value ) );

                    list2.Add( ctz.Get(275613) );
                    sqlCommand.Parameters.AddWithValue( ctz.Get(275646), firstFrom.Value );
                }
                if( firstTo != null )
                {
                    firstTo = new DateTime?( acck( firstTo.Value ) );

                    list2.Add( ctz.Get(275667) );
                    sqlCommand.Parameters.AddWithValue( ctz.Get(275700), firstTo.Value );
                }
                if( secondFrom != null )
                {
                    secondFrom = new DateTime?( acck( secondFrom.Value ) );

                    list2.Add( ctz.Get(275717) );
                    sqlCommand.Parameters.AddWithValue( ctz.Get(275766), secondFrom.Value );
                }
                if( secondTo != null )
                {
                    secondTo = new DateTime?( acck( secondTo.Value ) );

                    list2.Add( ctz.Get(275795) );
                    sqlCommand.Parameters.AddWithValue( ctz.Get(275840), secondTo.Value );
                }
                if( minimumValue != null )
                {
                    list2.Add( ctz.Get(275869) );
                    sqlCommand.Parameters.AddWithValue( ctz.Get(275894), minimumValue );
                }
                if( maximumValue != null )
                {
                    list2.Add( ctz.Get(275907) );
                    sqlCommand.Parameters.AddWithValue( ctz.Get(275932), maximumValue );
                }

                // With idsOnly, only column 0 is read, so the shorter base query is used and the
                // returned list stays empty.
                var stringBuilder = new StringBuilder( idsOnly ? ctz.Get(188715) : ctz.Get(275945) );
                for( int index = 0; index < list2.Count; index++ )
                {
                    if( index == 0 )
                    {
                        stringBuilder.Append( ctz.Get(215611) );
                    }
                    else
                    {
                        stringBuilder.Append( ctz.Get(215624) );
                    }

                    stringBuilder.Append( list2[ index ] );
                }

                sqlCommand.CommandText = stringBuilder.ToString();

                using( var sqlDataReader = sqlCommand.ExecuteReader() )
                {
                    while( sqlDataReader.Read() )
                    {
                        var searchResultItem = new SearchResultItem();
                        
                        searchResultItem.osw = FileGroupID;
                        searchResultItem.osx = sqlDataReader.GetInt64( 0 );

                        if( !idsOnly )
                        {
                            searchResultItem.osy = wre[ sqlDataReader.GetInt64( 1 ) ];
                            searchResultItem.osz = sqlDataReader.GetDateTime( 2 );
                            searchResultItem.otd = new DateTime?( sqlDataReader.GetDateTime( 3 ) );
                            searchResultItem.otc = (aqc)sqlDataReader.GetInt32( 4 );
                            searchResultItem.otb = sqlDataReader[ 5 ] as string;
                            searchResultItem.ota = sqlDataReader[ 6 ] as string;

                            if( searchResultItem.otb == null || searchResultItem.ota == null )
                            {
                                list.Add( searchResultItem );
                            }
                        }

                        results.Add( searchResultItem );
                    }
                }
            }

            return list;
        }

        protected override void __n3be803ff8f9551d4c4d4a351( List<SearchResultItem> items )
        {
        }

        /// <summary>
        /// Splits ids into comma-separated chunks. Ids are appended until a chunk reaches 2000
        /// characters, then it is closed, so a chunk can end slightly past 2000 by the length of
        /// its last id. Leftover text forms the final chunk, and an empty list gives an empty
        /// result. For example, {1, 2, 3} yields the single chunk "1,2,3".
        /// </summary>
        public override IEnumerable<string> __nc8c51afb2fbd04175bbb0c68( List<long> ids )
        {
            var num = 2000;
            var list = new List<string>();
            var stringBuilder = new StringBuilder();
            
            foreach( var num2 in ids )
            {
                if( stringBuilder.Length != 0 )
                {
                    stringBuilder.Append( ',' );
                }
                
                stringBuilder.Append( num2 );
                
                if( stringBuilder.Length < num )
                {
                    continue;
                }

                list.Add( stringBuilder.ToString() );
                // Resetting Length to 0 makes the next chunk start without a leading comma.
                stringBuilder.Length = 0;
            }

            if( stringBuilder.Length > 0 )
            {
                list.Add( stringBuilder.ToString() );
            }

            return list;
        }

        /// <summary>
        /// Produces one FolderStat per row: the folder through wre from column 0, an int count from
        /// column 1 and a long size from column 2.
        /// </summary>
        public override aps __n2e2c9ab1a7c0b6986ceb94e4()
        {
            var result = new aps();

            using( var transaction = accg.acbw() )
            {
                using( var sqlCommand = accg.acbx( transaction ) )
                {
                    sqlCommand.CommandText = ctz.Get(292979);
                    
                    using( var sqlDataReader = sqlCommand.ExecuteReader() )
                    {
                        while( sqlDataReader.Read() )
                        {
                            var folderStat = new FolderStat();
                            
                            folderStat.Folder = wre[ sqlDataReader.GetInt64( 0 ) ];
                            folderStat.Count = sqlDataReader.GetInt32( 1 );
                            folderStat.Size = sqlDataReader.GetInt64( 2 );

                            result.Add( folderStat );
                        }
                    }
                }

                transaction.Commit();
            }

            return result;
        }

        /// <summary>
        /// Writes the first timestamp property with the current time, then calls wus with
        /// dlg.jom(0, 2) and wuu with dlg.jom(1, 2). Clearing NeedsUpgrade afterwards turns
        /// WriteRecoveryRecords back on for file-backed groups.
        /// </summary>
        public override void __nb4e082c4d2e25f3260525693()
        {
            var dlg = new aaa();

            accg.acbz( ctz.Get(270915), wv.ivf( DateTime.UtcNow ) );

            wus( dlg.jom( 0, 2 ) );
            wuu( dlg.jom( 1, 2 ) );

            NeedsUpgrade = false;

            Terminal.lwy( 100 );
        }

        /// <summary>
        /// Reads any property directly from the database; the constructor's checks treat a null
        /// result as a missing key.
        /// </summary>
        public override string __n82bc909ae86213eea74475db( string key )
        {
            return accg.acby( key );
        }

        /// <summary>
        /// For file-backed groups, keys starting with a fixed prefix, plus the identifier key, are
        /// written to the recovery record store before the database. Every key is always written to
        /// the database.
        /// </summary>
        public override void __nfeed027b4e39b44d8e090b04( string key, string value )
        {
            if( !wrg )
            {
                if( key.StartsWith( ctz.Get(278002) ) || key == ctz.Get(139988) )
                {
                    wrj.wzw( delegate(PropertySet properties)
                    {
                        properties[ key ] = value;
                    } );
                }
            }

            accg.acbz( key, value );
        }

        public override bool __n1d41e1bb1c129360625acf8c( WriteLineCallback writeLine )
        {
            return true;
        }

        public override void __n823e451f737267a0ee258b4f( WriteLineCallback writeLine )
        {
        }

        /// <summary>
        /// Clamps value into the SqlDateTime range, with both limits marked as UTC. The comparisons
        /// use ticks only, so the Kind of value plays no part in the test. A clamped result comes
        /// back as UTC, while an in-range value keeps its own Kind.
        /// </summary>
        internal static DateTime acck( DateTime value )
        {
            var minValue = SqlDateTime.MinValue;
            var d = DateTime.SpecifyKind( minValue.Value, DateTimeKind.Utc );

            minValue = SqlDateTime.MaxValue;
            var d2 = DateTime.SpecifyKind( minValue.Value, DateTimeKind.Utc );

            if( value < d )
            {
                return d;
            }
            if( value > d2 )
            {
                return d2;
            }
            return value;
        }
    }
}
