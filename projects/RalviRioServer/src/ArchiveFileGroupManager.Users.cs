/*
 * Reads and changes the user accounts in the "USER" table of the embedded Firebird database, along
 * with each user's UserFolder access rows, UserMapping rows and the UserData rows that hold app
 * password hashes. After its argument checks, each public method takes _xlock through Acquire for
 * the whole operation and runs its commands in one DatabaseTransaction, committed before it
 * returns. Methods that write pass true to both Acquire and CreateTransaction; methods that only
 * read pass false. InternalUserCount and InternalUserRequireNameUnused take no lock and run on the
 * caller's transaction, so their reads share it with the writes that follow, while
 * InternalUserList opens its own read transaction. Passwords are stored as hashes from
 * GenerateUserPasswordHash over the instance's _uniqueID, the user name and the user ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

/// <summary>
/// The user accounts of the master database ("USER" with its UserFolder, UserMapping and UserData rows):
/// the members of ArchiveFileGroupManager its callers use that its other files do not define.
/// </summary>
internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo {

    /// <summary>
    /// Short alias for _db, used by every query in this file.
    /// </summary>
    FirebirdEmbeddedDatabase database => _db;

    /// <summary>
    /// Loads all users ordered by name. Folder access lists are also loaded whenever
    /// filterStandardUsers is set, even if includeFolderAccess is false, so every user returned
    /// from a filtered call carries a FolderAccessList. The filter then drops each user for which
    /// PasswordHasher.IsCloudSpecialUser reports true for the current _productType.
    /// </summary>
    public UserList UserList( bool includeFolderAccess = false, bool includeMappings = false, bool filterStandardUsers = false ) {
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserList" ) ) {
            var users = InternalUserList( null, includeFolderAccess || filterStandardUsers, includeMappings );
            if ( filterStandardUsers ) {
                users.RemoveAll( u => PasswordHasher.IsCloudSpecialUser( _productType, u.UserName ) );
            }
            return users;
        }
    }

    /// <summary>
    /// Runs the same loader with the name as an exact WHERE match. An unknown name raises
    /// ServerException with ResourceNotFound rather than returning null. UserAdd and UserRename
    /// refuse names already in use, so the first row is the one returned.
    /// </summary>
    public UserInfo UserGetInfo( string userName, bool includeFolderAccess, bool includeMappings ) {
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserGetInfo" ) ) {
            var users = InternalUserList( userName, includeFolderAccess, includeMappings );
            if ( users.Count == 0 ) {
                throw new ServerException( "User not found.", ApiErrorCode.ResourceNotFound );
            }
            return users[0];
        }
    }

    /// <summary>
    /// Builds the list in up to three passes within one read transaction: user rows, then folder
    /// access rows, then mapping rows, each filtered by userName when it is not null. The later
    /// passes attach their rows to users already loaded through FindByUserName, so a row whose user
    /// is not in the list is skipped. The first pass creates the empty FolderAccessList and
    /// Mappings containers only when they are requested, and the later passes rely on them when
    /// they index into them.
    /// </summary>
    UserList InternalUserList( string userName, bool includeFolderAccess, bool includeMappings ) {
        var users = new UserList();
        using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
            using ( var cmd = database.CreateCommand( tx ) ) {
                cmd.CommandText = "SELECT UserName, DistinguishedName, FullName, IsAdmin, Rights, LoginPrivileges, Auth, MFAStatus FROM \"USER\"";
                if ( userName != null ) {
                    cmd.CommandText += " WHERE UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                }
                cmd.CommandText += " ORDER BY UserName";
                using ( var r = cmd.ExecuteReader() ) {
                    while ( r.Read() ) {
                        var user = new UserInfo();
                        user.UserName = r.GetString( 0 );
                        // GetValue with as string turns a database NULL into null before
                        // normalisation, so a user with no distinguished name gets null here.
                        user.DistinguishedName = StringNormalizer.Normalize( r.GetValue( 1 ) as string );
                        user.FullName = StringNormalizer.Normalize( r.GetString( 2 ) );
                        // Only the stored value 1 counts as administrator; 0 or any other value
                        // reads as false.
                        user.IsAdmin = r.GetInt16( 3 ) == 1;
                        user.Rights = (UserRights2)r.GetInt32( 4 );
                        // A NULL LoginPrivileges column is read as LoginPrivileges.All.
                        user.LoginPrivileges = r.IsDBNull( 5 ) ? LoginPrivileges.All : (LoginPrivileges)r.GetInt32( 5 );
                        user.Auth = (AuthenticationType)r.GetInt32( 6 );
                        user.MFAStatus = (MFAStatus)r.GetInt16( 7 );
                        if ( includeFolderAccess ) {
                            user.FolderAccessList = new FolderAccessList();
                        }
                        if ( includeMappings ) {
                            user.Mappings = new Dictionary<string, string[]>();
                        }
                        users.Add( user );
                    }
                }
            }
            if ( includeFolderAccess ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "SELECT u.UserName, uf.Folder, uf.Access FROM UserFolder uf INNER JOIN \"USER\" u ON u.UserID = uf.UserID";
                    if ( userName != null ) {
                        cmd.CommandText += " WHERE u.UserName = @UserName";
                        cmd.Parameters.AddWithValue( "@UserName", userName );
                    }
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            UserInfo user = users.FindByUserName( r.GetString( 0 ) );
                            if ( user != null ) {
                                // A later row for the same folder overwrites the earlier access
                                // value instead of adding a second entry.
                                user.FolderAccessList[r.GetString( 1 )] = (FolderAccess)r.GetInt16( 2 );
                            }
                        }
                    }
                }
            }
            if ( includeMappings ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "SELECT u.UserName, um.Type, um.Object FROM UserMapping um INNER JOIN \"USER\" u ON u.UserID = um.UserID";
                    if ( userName != null ) {
                        cmd.CommandText += " WHERE u.UserName = @UserName";
                        cmd.Parameters.AddWithValue( "@UserName", userName );
                    }
                    // Ordering by UserMappingID keeps each type's objects in the ID order of their
                    // mapping rows.
                    cmd.CommandText += " ORDER BY um.UserMappingID";
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            UserInfo user = users.FindByUserName( r.GetString( 0 ) );
                            if ( user == null ) {
                                continue;
                            }
                            string type = r.GetString( 1 );
                            string[] objects;
                            user.Mappings.TryGetValue( type, out objects );
                            // Each row appends one object to the array for its type, building a
                            // new array each time. For example, rows ("T", "a") then ("T", "b")
                            // leave Mappings["T"] as ["a", "b"]. The first row for a type starts
                            // from an empty array, because TryGetValue leaves objects null when
                            // the type is not yet present.
                            user.Mappings[type] = ( objects ?? new string[0] ).Concat( new[] { r.GetString( 2 ) } ).ToArray();
                        }
                    }
                }
            }
            tx.Commit();
        }
        return users;
    }

    /// <summary>
    /// The user names by user ID.
    /// </summary>
    public ProfileDictionary UserDict() {
        // Keys are UserID values. Assigning through the indexer means a repeated ID keeps the last
        // name read.
        var users = new ProfileDictionary();
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserDict" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "SELECT UserID, UserName FROM \"USER\"";
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            users[r.GetInt32( 0 )] = r.GetString( 1 );
                        }
                    }
                }
                tx.Commit();
            }
        }
        return users;
    }

    public int UserCount() {
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserCount" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                int count = InternalUserCount( tx );
                tx.Commit();
                return count;
            }
        }
    }

    /// <summary>
    /// Needs the caller's open transaction, so UserAdd can count inside the same write transaction
    /// it inserts in. Convert.ToInt32 accepts whatever numeric type the driver returns for
    /// COUNT(*).
    /// </summary>
    int InternalUserCount( DatabaseTransaction tx ) {
        using ( var cmd = database.CreateCommand( tx ) ) {
            cmd.CommandText = "SELECT COUNT(*) FROM \"USER\"";
            return Convert.ToInt32( cmd.ExecuteScalar() );
        }
    }

    /// <summary>
    /// Adds a user. With a licence, it must be valid and the named users it allows (the first administrator aside) not all used.
    /// </summary>
    public void UserAdd( string userName, string password, string distinguishedName, string fullName, bool isAdmin, UserRights2 rights, LoginPrivileges loginPrivileges, AuthenticationType auth, LicenseDetails licenseInfo ) {
        // Only the name is checked before the lock is taken; other arguments may be null. A null
        // password is hashed as an empty string, and a null full name is stored as empty.
        if ( userName == null ) {
            throw new ArgumentNullException( "userName" );
        }
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserAdd" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                if ( licenseInfo != null ) {
                    if ( !licenseInfo.IsValid ) {
                        throw new ServerLicenseException( SR.RalviRio_InvalidLicense );
                    }
                    int? maxNamedUsers = licenseInfo.MaxNamedUsers;
                    // The check is strictly greater than. With MaxNamedUsers 5 and 5 users stored,
                    // 5 > 5 is false and a sixth user is inserted; with 6 stored, the call fails
                    // with LicenseUserLimitReached. A licence without MaxNamedUsers sets no limit,
                    // and a null licenseInfo skips both checks.
                    if ( maxNamedUsers.HasValue && InternalUserCount( tx ) > maxNamedUsers.Value ) {
                        throw new ServerLicenseException( SR.RalviRio_ConfigErr_NamedUsersLimitReached( maxNamedUsers.Value ), ApiErrorCode.LicenseUserLimitReached );
                    }
                }
                // Runs inside the same write transaction as the insert, so the name check and the
                // insert commit together.
                InternalUserRequireNameUnused( tx, userName );

                // The ID is created before the insert because the password hash below is computed
                // over it.
                int userID = (int)database.CreateID( tx, "USER", "USERID" );
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "INSERT INTO \"USER\" (UserID, UserName, Password, PasswordHash, DistinguishedName, FullName, IsAdmin, Rights, LoginPrivileges, Auth) VALUES (@UserID, @UserName, @Password, @PasswordHash, @DistinguishedName, @FullName, @IsAdmin, @Rights, @LoginPrivileges, @Auth)";
                    cmd.Parameters.AddWithValue( "@UserID", userID );
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    cmd.Parameters.AddWithValue( "@Password", PasswordTypePBKDF2 );
                    cmd.Parameters.AddWithValue( "@PasswordHash", GenerateUserPasswordHash( _uniqueID, userName, userID, password ?? string.Empty ) );
                    cmd.Parameters.AddWithValue( "@DistinguishedName", StringNormalizer.Normalize( distinguishedName ) );
                    cmd.Parameters.AddWithValue( "@FullName", StringNormalizer.Normalize( fullName ) ?? string.Empty );
                    cmd.Parameters.AddWithValue( "@IsAdmin", isAdmin ? (short)1 : (short)0 );
                    // Administrators are stored with UserRights2.All whatever rights was passed;
                    // UserUpdate applies the same rule.
                    cmd.Parameters.AddWithValue( "@Rights", (int)( isAdmin ? UserRights2.All : rights ) );
                    cmd.Parameters.AddWithValue( "@LoginPrivileges", (int)loginPrivileges );
                    cmd.Parameters.AddWithValue( "@Auth", (int)auth );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Throws a ServerException with Conflict when one or more rows match the name under the
    /// database's equality for UserName.
    /// </summary>
    void InternalUserRequireNameUnused( DatabaseTransaction tx, string userName ) {
        using ( var cmd = database.CreateCommand( tx ) ) {
            cmd.CommandText = "SELECT COUNT(*) FROM \"USER\" WHERE UserName = @UserName";
            cmd.Parameters.AddWithValue( "@UserName", userName );
            if ( Convert.ToInt64( cmd.ExecuteScalar() ) > 0 ) {
                throw new ServerException( SR.RalviRio_UserAlreadyExists, ApiErrorCode.Conflict );
            }
        }
    }

    /// <summary>
    /// Rewrites every profile column except UserName and the password. The user is found by name
    /// through LookupUserID inside the write transaction, and a null full name is stored as empty.
    /// </summary>
    public void UserUpdate( string userName, string distinguishedName, string fullName, bool isAdmin, UserRights2 rights, LoginPrivileges loginPrivileges, AuthenticationType auth ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserUpdate" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                int userID = LookupUserID( tx, userName );
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "UPDATE \"USER\" SET DistinguishedName = @DistinguishedName, FullName = @FullName, IsAdmin = @IsAdmin, Rights = @Rights, LoginPrivileges = @LoginPrivileges, Auth = @Auth WHERE UserID = @UserID";
                    cmd.Parameters.AddWithValue( "@UserID", userID );
                    cmd.Parameters.AddWithValue( "@DistinguishedName", StringNormalizer.Normalize( distinguishedName ) );
                    cmd.Parameters.AddWithValue( "@FullName", StringNormalizer.Normalize( fullName ) ?? string.Empty );
                    cmd.Parameters.AddWithValue( "@IsAdmin", isAdmin ? (short)1 : (short)0 );
                    cmd.Parameters.AddWithValue( "@Rights", (int)( isAdmin ? UserRights2.All : rights ) );
                    cmd.Parameters.AddWithValue( "@LoginPrivileges", (int)loginPrivileges );
                    cmd.Parameters.AddWithValue( "@Auth", (int)auth );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Sets a user's password (PBKDF2 over the user ID); a userID of 0 or less is looked up.
    /// </summary>
    public void UserSetPassword( string userName, string password, int userID = 0 ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserSetPassword" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                // A positive userID skips the lookup. userName is still passed to
                // GenerateUserPasswordHash, so the hash is computed over the given name and ID
                // together.
                if ( userID <= 0 ) {
                    userID = LookupUserID( tx, userName );
                }
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "UPDATE \"USER\" SET Password = @Password, PasswordHash = @PasswordHash WHERE UserID = @UserID";
                    cmd.Parameters.AddWithValue( "@UserID", userID );
                    cmd.Parameters.AddWithValue( "@Password", PasswordTypePBKDF2 );
                    cmd.Parameters.AddWithValue( "@PasswordHash", GenerateUserPasswordHash( _uniqueID, userName, userID, password ?? string.Empty ) );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    public void UserRename( string oldUserName, string newUserName ) {
        if ( oldUserName == null ) {
            throw new ArgumentNullException( "oldUserName" );
        }
        if ( newUserName == null ) {
            throw new ArgumentNullException( "newUserName" );
        }
        // Only UserName changes and the UserID stays the same, so UserFolder, UserMapping and
        // UserData rows, which are joined by UserID, follow the user without being touched. The
        // new name is checked in the same transaction as the lookup of the old one, before the
        // update.
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserRename" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                int userID = LookupUserID( tx, oldUserName );
                InternalUserRequireNameUnused( tx, newUserName );
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "UPDATE \"USER\" SET UserName = @NewUserName WHERE UserID = @UserID";
                    cmd.Parameters.AddWithValue( "@UserID", userID );
                    cmd.Parameters.AddWithValue( "@NewUserName", newUserName );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Deletes a user with its profiles, folder access, mappings and data (the foreign keys cascade).
    /// </summary>
    public void UserDelete( string userName ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserDelete" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    // The count of deleted rows is not checked, so an unknown name completes
                    // without error.
                    cmd.CommandText = "DELETE FROM \"USER\" WHERE UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    public int UserLookupID( string userName ) {
        // Looks up the ID under a read lock and commits the read-only transaction before returning
        // it.
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserLookupID" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                int userID = LookupUserID( tx, userName );
                tx.Commit();
                return userID;
            }
        }
    }

    /// <summary>
    /// The user whose distinguished name the directory gives for a Windows security ID; null when the directory
    /// does not know it or not exactly one user has that name.
    /// </summary>
    public string UserLookupSid( string sid ) {
        if ( sid == null ) {
            throw new ArgumentNullException( "sid" );
        }
        string distinguishedName;
        // The directory lookup runs before any lock is taken. Any exception it throws is logged
        // and turned into a null result rather than passed on.
        try {
            distinguishedName = ActiveDirectorySupport.GetUserDistinguishedNameFromSid( _props, sid, _productType );
        } catch ( Exception ex ) {
            Logger.Exception( "UserLookupSid", ex );
            return null;
        }
        if ( distinguishedName == null ) {
            return null;
        }
        string userName = null;
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserLookupSid" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "SELECT UserName FROM \"USER\" WHERE DistinguishedName = @DistinguishedName";
                    cmd.Parameters.AddWithValue( "@DistinguishedName", distinguishedName );
                    using ( var r = cmd.ExecuteReader() ) {
                        if ( r.Read() ) {
                            string name = r.GetString( 0 );
                            // This second Read only detects whether another user shares the
                            // distinguished name; the reader is not read any further.
                            if ( !r.Read() ) {
                                userName = name;
                            }
                        }
                    }
                }
                tx.Commit();
            }
        }
        return userName;
    }

    /// <summary>
    /// Whether the password is one of the user's app passwords (UserDataSaveAppPassword keeps their hashes).
    /// </summary>
    public bool UserAuthenticateAppPassword( string userName, string password ) {
        // Null arguments return false before any lock or query.
        if ( userName == null || password == null ) {
            return false;
        }
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserAuthenticateAppPassword" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                int userID = -1;
                var hashes = new List<string>();
                using ( var cmd = database.CreateCommand( tx ) ) {
                    // Joins by name so the user's UserID comes back with each stored value, taking
                    // rows only from the UserData folder named AppPassword.
                    cmd.CommandText = "SELECT u.UserID, ud.Data FROM UserData ud INNER JOIN \"USER\" u ON u.UserID = ud.UserID WHERE u.UserName = @UserName AND ud.Folder = @Folder";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    cmd.Parameters.AddWithValue( "@Folder", "AppPassword" );
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            // Every row carries the same UserID. With no rows, userID stays -1 and
                            // the list stays empty, so the result is false.
                            userID = r.GetInt32( 0 );
                            if ( !r.IsDBNull( 1 ) ) {
                                hashes.Add( r.GetString( 1 ) );
                            }
                        }
                    }
                }
                tx.Commit();
                // Empty stored values are skipped here and NULL ones above. Each remaining hash is
                // checked with CheckAppPasswordHash against _uniqueID, the user ID and the
                // password, and Any stops at the first match. The check runs after the commit but
                // still under the read lock.
                return hashes.Any( h => h.Length != 0 && CheckAppPasswordHash( h, _uniqueID, userID, password ) );
            }
        }
    }
}
