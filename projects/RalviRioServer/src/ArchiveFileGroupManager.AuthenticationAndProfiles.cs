/*
 * Checks user logins against the "USER" table, either by stored password hash or through the
 * configured directory service. It also manages per-user TOTP MFA state and trusted-device tokens,
 * per-user folder access rows, and stored profiles. Each method takes _xlock, opens a
 * DatabaseTransaction on the shared database, runs parameterized SQL and commits. Directory logins
 * dispatch on the "public.ldap.type" property to LDAP, IMAP, IceWarp, app-integration or Active
 * Directory checks. MFA goes from Disabled to Pending in UserInitializeMFA, from Pending to Active
 * after the first valid code in UserProcessMfaCode, and back to Disabled in UserDisableMFA. Every
 * profile insert or update takes a new Version from PROFILE_VERSION_GEN.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using Rebex.Net;

internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo {

    /// <summary>
    /// Returns true only when the user row exists and either checkPassword is false or the password
    /// check for the user's authentication type succeeds. The out values are filled from the row
    /// even when the password check fails. If the user is not found they keep the defaults set
    /// below, with userID -1.
    /// </summary>
    public bool UserAuthenticate( string userName, string password, bool checkPassword, out int userID, out string fullName, out bool isAdmin, out UserRights2 rights, out LoginPrivileges loginPrivileges, out AuthenticationType auth, out MFAStatus mfaStatus ) {
        bool ok = false;
        userID = -1;
        fullName = null;
        isAdmin = false;
        rights = UserRights2.None;
        loginPrivileges = LoginPrivileges.None;
        auth = AuthenticationType.Integrated;
        mfaStatus = MFAStatus.Disabled;

        // Set only when a legacy SHA1 hash matched. The re-hash is then written after the lock and
        // transaction are released.
        bool upgradePasswordHash = false;

        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserAuthenticate" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                string passwordType = null;
                string passwordHash = null;
                string distinguishedName = null;
                using ( var cmd = database.CreateCommand( tx ) ) {
                    // USER is a reserved word in Firebird SQL, so the table name must be quoted.
                    // At most the first matching row is read.
                    cmd.CommandText = "SELECT UserID, Password, PasswordHash, DistinguishedName, FullName, IsAdmin, Rights, LoginPrivileges, Auth, MFAStatus FROM \"USER\" WHERE UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    using ( var r = cmd.ExecuteReader() ) {
                        if ( r.Read() ) {
                            userID = r.GetInt32( 0 );
                            passwordType = r.GetString( 1 );
                            // Trailing whitespace is trimmed so the stored hash can compare equal
                            // to the freshly computed legacy hash.
                            passwordHash = r.GetString( 2 ).TrimEnd();
                            // The DistinguishedName column may be NULL. The `as string` cast turns
                            // DBNull into null before normalizing.
                            distinguishedName = StringNormalizer.Normalize( r.GetValue( 3 ) as string );
                            fullName = r.GetString( 4 );
                            isAdmin = r.GetInt16( 5 ) == 1;
                            rights = (UserRights2)r.GetInt32( 6 );
                            // A NULL LoginPrivileges column means the user has every privilege.
                            loginPrivileges = r.IsDBNull( 7 ) ? LoginPrivileges.All : (LoginPrivileges)r.GetInt32( 7 );
                            auth = (AuthenticationType)r.GetInt32( 8 );
                            mfaStatus = (MFAStatus)r.GetInt16( 9 );
                        }
                    }
                    // userID is still -1 when no row was read, so ok stays false and no password
                    // check runs.
                    if ( userID != -1 ) {
                        // With checkPassword false, finding the user by name is enough to succeed.
                        if ( !checkPassword ) {
                            ok = true;
                        } else if ( auth == AuthenticationType.Integrated ) {
                            // Legacy hashes are recomputed from _uniqueID, the user name and the
                            // password. A match both authenticates and sets the flag that
                            // re-stores the password in the current format. Newer hashes are
                            // checked against the userID instead of the name.
                            if ( passwordType == PasswordTypeSHA1 ) {
                                ok = upgradePasswordHash = ( passwordHash == GeneratePasswordHashLegacy( _uniqueID, userName, password ) );
                            } else {
                                ok = CheckUserPasswordHash( passwordHash, _uniqueID, userID, password );
                            }
                        } else if ( auth == AuthenticationType.DirectoryServices ) {
                            // Any exception from the directory check is logged and counted as a
                            // failed login. Authentication types other than Integrated and
                            // DirectoryServices leave ok false.
                            try {
                                ok = InternalAuthenticate( database, tx, userID, userName, password, distinguishedName );
                            } catch ( Exception ex ) {
                                Logger.Exception( "Directory Services Authentication failed", ex );
                                ok = false;
                            }
                        }
                    }
                }
                // The transaction is committed even though this path only reads.
                tx.Commit();
            }
        }

        // update password hash outside of database transaction and xlock
        if ( upgradePasswordHash ) {
            Logger.Info( "Upgrading password hash for user " + userName );
            // UserSetPassword runs only after the using blocks above have disposed the lock and
            // the transaction.
            UserSetPassword( userName, password, userID );
        }

        return ok;
    }

    /// <summary>
    /// Initializes MFA for a user.
    /// </summary>
    /// <param name="userName">The username</param>
    /// <exception cref="ArgumentException">Thrown if it is not possible to initialize MFA for this user.</exception>
    public void UserInitializeMFA( string userName ) {

        // Users that PasswordHasher marks as cloud special users are rejected before any lock is
        // taken.
        if ( PasswordHasher.IsCloudSpecialUser( _productType, userName ) ) {
            throw new ArgumentException( $"MFA cannot be initialized for {userName}" );
        }

        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserInitializeMFA" ) ) {
            // The new secret is written with WritePassword, then read back unchanged with
            // ReadString, and that stored form goes into MfaSecret. UserGetMFASecret reverses this
            // with Write followed by ReadPassword.
            var p = new RecoveryProperties();
            p.WritePassword( "mfaSecret", SecretGenerator.GenerateSecretString() );
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    // Calling this again on a user replaces the secret and the timestamp and
                    // returns MFA to Pending. An unknown user name updates zero rows and raises no
                    // error.
                    cmd.CommandText = "UPDATE \"USER\" SET MfaStatus = @MfaStatus, MfaSecret = @MfaSecret, MfaInitializationTime = @MfaInitializationTime WHERE UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    cmd.Parameters.AddWithValue( "@MfaStatus", (short)MFAStatus.Pending );
                    cmd.Parameters.AddWithValue( "@MfaSecret", p.ReadString( "mfaSecret" ) );
                    cmd.Parameters.AddWithValue( "@MfaInitializationTime", DateTime.UtcNow );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Moves MFA to Active. It is called from UserProcessMfaCode once a code has been validated
    /// while the status is Pending.
    /// </summary>
    void UserActivateMFA( string userName ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserActivateMFA" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "UPDATE \"USER\" SET MfaStatus = @MfaStatus WHERE UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    cmd.Parameters.AddWithValue( "@MfaStatus", (short)MFAStatus.Active );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Gets the MFA secret for a user.
    /// </summary>
    /// <param name="userName">The username</param>
    /// <returns>The MFA secret of the given user, or null if the user has no MFA secret.</returns>
    public string UserGetMFASecret( string userName ) {
        // Stays null when the user has no row or the MfaSecret column is NULL. In both cases the
        // method returns null without decoding anything.
        string encryptedSecret = null;
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserGetMFASecret" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = $"SELECT \"MFASECRET\" FROM \"USER\" WHERE USERNAME = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    using ( var r = cmd.ExecuteReader() ) {
                        if ( r.Read() && !r.IsDBNull( 0 ) ) {
                            encryptedSecret = r.GetString( 0 );
                        }
                    }
                }
            }
        }

        if ( encryptedSecret == null ) {
            return null;
        }

        // The stored value is placed under the same key with Write and read back through
        // ReadPassword, mirroring how UserInitializeMFA stored it.
        var p = new RecoveryProperties();
        p.Write( "mfaSecret", encryptedSecret );
        return p.ReadPassword( "mfaSecret" );
    }

    public bool UserProcessMfaCode( string userName, string mfaCode ) {
        // First() throws InvalidOperationException if InternalUserList returns no entry for this
        // name.
        var userInfo = InternalUserList( userName, false, false ).First();
        if ( userInfo.MFAStatus == MFAStatus.Disabled ) {
            // A Disabled status throws instead of returning false, so callers can tell "no MFA"
            // from "wrong code".
            throw new Exception( $"MFA is currently disabled for {userName}." );
        }
        // The secret is loaded again through UserGetMFASecret, which takes its own lock. The
        // status checked here is the one read from InternalUserList above.
        bool isValid = TwoFactor.TimeBasedOneTimePassword.IsValid( UserGetMFASecret( userName ), mfaCode, 1 );

        // Only the first valid code after initialization activates MFA. Later valid codes leave an
        // Active status unchanged.
        if ( isValid && userInfo.MFAStatus == MFAStatus.Pending ) {
            UserActivateMFA( userName );
        }

        return isValid;
    }

    /// <summary>
    /// Clears the secret and the initialization time together with setting Disabled. A later
    /// UserInitializeMFA then starts from a fresh secret.
    /// </summary>
    public void UserDisableMFA( string userName ) {

        if ( PasswordHasher.IsCloudSpecialUser( _productType, userName ) ) {
            throw new ArgumentException( $"MFA cannot be disabled for {userName}" );
        }

        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserDisableMFA" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "UPDATE \"USER\" SET MfaStatus = @MfaStatus, MfaSecret = @MfaSecret, MfaInitializationTime = @MfaInitializationTime WHERE UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    cmd.Parameters.AddWithValue( "@MfaStatus", (short)MFAStatus.Disabled );
                    cmd.Parameters.AddWithValue( "@MfaSecret", null );
                    cmd.Parameters.AddWithValue( "@MfaInitializationTime", null );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Returns null when the user has no row or MFA has never been initialized, including after
    /// UserDisableMFA cleared the time.
    /// </summary>
    public DateTime? UserGetMfaInitializationTime( string userName ) {

        if ( PasswordHasher.IsCloudSpecialUser( _productType, userName ) ) {
            throw new ArgumentException( $"{userName} cannot use this feature." );
        }

        DateTime? mfaInitializationTime = null;
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserGetMfaInitializationTime" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {

                    cmd.CommandText = "SELECT MFAINITIALIZATIONTIME FROM \"USER\" WHERE UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    using ( var r = cmd.ExecuteReader() ) {
                        if ( r.Read() && !r.IsDBNull( 0 ) ) {
                            mfaInitializationTime = r.GetDateTime( 0 );
                        }
                    }

                }
                tx.Commit();
            }
        }
        return mfaInitializationTime;
    }
    /// <summary>
    /// Serializes the token, encrypts it with AES using the decrypted key from keyManagement, and
    /// Base64-encodes the result. TrustedDeviceTokenValidate undoes these steps in reverse order.
    /// </summary>
    public string TrustedDeviceTokenSerializeAndEncrypt( TrustedDeviceToken trustedDeviceToken ) {
        var data = trustedDeviceToken.Serialize();
        return Convert.ToBase64String( KeyManager.KeyCrypto.EncryptAES( keyManagement.DecryptedEncryptionKey, data ) );
    }

    /// <summary>
    /// Invalid Base64, a failed decryption and any exception from TrustedDeviceToken.Validate are
    /// all logged and reported as false, so callers never see an exception from this method.
    /// </summary>
    public bool TrustedDeviceTokenValidate( string serializedTrustedDeviceTokenWithCryptoData, int userId, DateTime? mfaInitializationTime ) {
        try {
            byte[] data = Convert.FromBase64String( serializedTrustedDeviceTokenWithCryptoData );
            return TrustedDeviceToken.Validate( KeyManager.KeyCrypto.DecryptAES( keyManagement.DecryptedEncryptionKey, data ), userId, mfaInitializationTime );
        } catch ( Exception exc ) {
            Logger.Exception( exc );
            return false;
        }
    }

    /// <summary>
    /// Returns the SMTP mapping with the lowest UserMappingID for the user, or null when none
    /// exists or its Object column is NULL.
    /// </summary>
    static string InternalGetPrimaryEmailFromUserId( FirebirdEmbeddedDatabase db, DatabaseTransaction tx, int userID ) {
        string email = null;
        using ( var cmd = db.CreateCommand( tx ) ) {
            cmd.CommandText = "SELECT Object FROM UserMapping WHERE UserID = @UserID AND Type = 'SMTP' ORDER BY UserMappingID";
            FirebirdParameterExtensions.AddEx( cmd.Parameters, "@UserID", userID );
            using ( FbDataReader r = cmd.ExecuteReader() ) {
                if ( r.Read() ) {
                    email = StringNormalizer.Normalize( r.GetValue( 0 ) as string );
                }
            }
        }
        return email;
    }

    /// <summary>
    /// Wraps the caller's database and transaction in an AuthenticationContext, so the resolver
    /// callback can look up the primary email inside the same transaction. The resolver's return
    /// value is ignored. A null resolvedIdentifier makes the Active Directory, LdapGeneric,
    /// MDaemon, Kerio and IceWarp paths return false.
    /// </summary>
    bool InternalAuthenticate( FirebirdEmbeddedDatabase db, DatabaseTransaction tx, int userID, string userName, string password, string distinguishedName ) {
        var context = new AuthenticationContext();
        context.Database = db;
        context.Transaction = tx;
        context.userID = userID;
        string ldapType = _props["public.ldap.type"];
        string resolvedIdentifier = null;
        var resolver = new DirectoryIdentifierResolver.IdentifierResolverCallback( context.TryGetPrimaryEmail );
        DirectoryIdentifierResolver.TryGetIdentifierFromType( ldapType, userName, distinguishedName, resolver, out resolvedIdentifier );
        return AuthenticateDirectoryService( resolvedIdentifier, password );
    }

    /// <summary>
    /// Any type not listed, including a missing property, falls through to Active Directory.
    /// </summary>
    public bool AuthenticateDirectoryService( string identifier, string password ) {
        switch ( _props["public.ldap.type"] ) {
            case "LdapGeneric":
                return InternalAuthenticateLdapGeneric( identifier, password );
            case "MDaemon":
                // MDaemon is refused in Service Provider Edition with NotSupportedException,
                // before any connection is attempted.
                if ( _productType == ProductType.ServiceProviderEdition ) {
                    throw new NotSupportedException( "The MDaemon USERLIST.DAT directory services type is not supported in Service Provider Edition." );
                }
                return InternalAuthenticateMDaemon( identifier, password );
            case "Kerio":
                return InternalAuthenticateKerio( identifier, password );
            case "IceWarp":
                return InternalAuthenticateIceWarp( identifier, password );
            case "AppIntegration":
                return InternalAuthenticateExternal( identifier, password );
            case "GoogleApps":
            case "Office365OpenIDConnect":
            case "Office365ChinaOpenIDConnect":
                // These types cannot check a password on the server. Callers receive an exception
                // telling them an OpenID Connect login is required.
                throw new ServerLoginOpenIDConnectRequiredException();
            default:
                return InternalAuthenticateActiveDirectory( identifier, password );
        }
    }

    bool InternalAuthenticateActiveDirectory( string distinguishedName, string password ) {
        if ( distinguishedName == null ) {
            return false;
        }
        // The resolved identifier is passed to Active Directory as the distinguished name,
        // together with _props and the product type.
        return ActiveDirectorySupport.ValidateCredentials( _props, distinguishedName, password, _productType );
    }

    bool InternalAuthenticateLdapGeneric( string distinguishedName, string password ) {
        // A null password also fails immediately here, unlike the Active Directory path.
        if ( distinguishedName == null || password == null ) {
            return false;
        }
        
        return LdapGeneric.Authenticate( _props, distinguishedName, password );
    }

    /// <summary>
    /// With no IMAP host configured, MDaemon logins fail without a connection attempt.
    /// </summary>
    bool InternalAuthenticateMDaemon( string userEmail, string password ) {
        string host = _props["public.ldap.mdaemon.auth.imap.host"];
        if ( host == null ) {
            return false;
        }

        var imapProtocol = _props["public.ldap.mdaemon.auth.imap.protocol"];
        // Certificate errors are ignored only when the property is exactly "1".
        bool imapIgnoreSSLPolicyErrors = _props["public.ldap.mdaemon.auth.imap.ignoreSslPolicyErrors"] == "1";

        return InternalAuthenticateImap( host, imapProtocol, imapIgnoreSSLPolicyErrors, userEmail, password );
    }

    bool InternalAuthenticateKerio( string userEmail, string password ) {
        string host = _props["public.ldap.kerio.auth.imap.host"];
        if ( host == null ) {
            return false;
        }

        var imapProtocol = _props["public.ldap.kerio.auth.imap.protocol"];
        // Kerio reads the flag as a nullable boolean. A missing or unparsable value counts as
        // false.
        bool? imapIgnoreSSLPolicyErrors = _props.ReadBoolean( "public.ldap.kerio.auth.imap.ignoreSslPolicyErrors" );

        return InternalAuthenticateImap( host, imapProtocol, imapIgnoreSSLPolicyErrors.GetValueOrDefault(), userEmail, password );
    }

    /// <summary>
    /// A null email fails immediately. Otherwise the whole check is delegated to IceWarpDirectory
    /// with _props.
    /// </summary>
    bool InternalAuthenticateIceWarp( string userEmail, string password ) {
        if (userEmail == null) {
            return false;
        }
        return IceWarpDirectory.Authenticate( _props, userEmail, password );
    }

    /// <summary>
    /// Returns false only for a null email or an IMAP authentication failure. Connection errors and
    /// other IMAP errors propagate. In the UserAuthenticate path they are caught, logged and
    /// treated as a failed login.
    /// </summary>
    static bool InternalAuthenticateImap( string imapHost, string imapProtocol, bool imapIgnoreSSLPolicyErrors, string userEmail, string password ) {
        if ( userEmail == null ) {
            return false;
        }
        using ( var client = new Rebex.Net.Imap() ) {
            // The certificate verifier is set only when the protocol maps to an SSL mode. For
            // plain connections the setting is irrelevant.
            var sslMode = PasswordHasher.GetSslModeFromProtocol( imapProtocol );
            if ( sslMode != SslMode.None ) {
                client.Settings.SslServerCertificateVerifier = imapIgnoreSSLPolicyErrors ? CertificateVerifier.AcceptAll : CertificateVerifier.Default;
            }

            // The default port depends only on the protocol string. For example, a host given
            // without a port uses 993 for "IMAP-SSL" and 143 for any other protocol value.
            var serverParser = ServerAddress.Parse( imapHost, imapProtocol == "IMAP-SSL" ? 993 : 143, ServerAddress.AddressFormat.Legacy );

            // connect and sign in
            client.Connect( serverParser.Host, serverParser.Port, sslMode );
            try {
                client.Login( userEmail, password );
            } catch ( Rebex.Net.ImapException e ) when ( e.Status == Rebex.Net.ImapExceptionStatus.AuthenticationFailed ) {
                return false;
            }
        }
        return true;
    }

    bool InternalAuthenticateExternal( string userName, string password ) {
        // The identifier and password go straight to AppIntegrationClient with _props. No null
        // check is made here.
        return AppIntegrationClient.Authenticate( _props, userName, password );
    }

    /// <summary>
    /// Replaces the user's access row for one top-level folder by deleting it and, unless access is
    /// None, inserting a new row. Setting None therefore just removes the entry.
    /// </summary>
    public void UserSetFolderAccess( string userName, string folder, FolderAccess access ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserSetFolderAccess" ) ) {
            var path = FolderPath.ToPath( folder );
            // Paths that do not parse, or that have more than one segment, are rejected before the
            // transaction starts.
            if ( path == null || path.Length != 1 ) {
                throw new NotSupportedException( "UserSetFolderAccess is only supported on user folders." );
            }
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                // An unknown user throws ServerException here, and the transaction is disposed
                // uncommitted.
                int userID = LookupUserID( tx, userName );
                using ( var cmd = database.CreateCommand( tx ) ) {
                    // The same command and its parameters serve both the DELETE and the INSERT.
                    // The INSERT-only parameters are added afterwards.
                    cmd.Parameters.AddWithValue( "@UserID", userID );
                    cmd.Parameters.AddWithValue( "@Folder", folder );

                    cmd.CommandText = "DELETE FROM UserFolder WHERE UserID = @UserID AND Folder = @Folder";
                    cmd.ExecuteNonQuery();

                    if ( access != FolderAccess.None ) {
                        // The new UserFolderID is taken inside the same transaction, so it is
                        // discarded if the insert fails.
                        var id = database.CreateID( tx, "USERFOLDER", "USERFOLDERID" );
                        cmd.CommandText = "INSERT INTO UserFolder (UserFolderID, UserID, Folder, Access) VALUES (@UserFolderID, @UserID, @Folder, @Access)";
                        cmd.Parameters.AddWithValue( "@UserFolderID", id );
                        cmd.Parameters.AddWithValue( "@Access", (short)access );
                        cmd.ExecuteNonQuery();
                    }
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Removes every folder access row for the user. An unknown user throws ServerException through
    /// LookupUserID.
    /// </summary>
    public void UserClearFolderAccess( string userName ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "UserClearFolderAccess" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                int userID = LookupUserID( tx, userName );
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.Parameters.AddWithValue( "@UserID", userID );
                    cmd.CommandText = "DELETE FROM UserFolder WHERE UserID = @UserID";
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }
    /// <summary>
    /// Runs inside the caller's transaction. ExecuteScalar yields null when no row matches, which
    /// fails the int test and throws ServerException with ResourceNotFound.
    /// </summary>
    int LookupUserID( DatabaseTransaction tx, string userName ) {
        int userID;
        using ( var cmd = database.CreateCommand( tx ) ) {
            cmd.CommandText = "SELECT UserID FROM \"USER\" WHERE UserName = @UserName";
            cmd.Parameters.AddWithValue( "@UserName", userName );
            object scalar = cmd.ExecuteScalar();
            if ( !( scalar is int ) ) {
                throw new ServerException( "User not found.", ApiErrorCode.ResourceNotFound );
            }
            userID = (int)scalar;
        }
        return userID;
    }
    public FolderAccess UserGetFolderAccess( string userName, string folder ) {
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserGetFolderAccess" ) ) {
            var path = FolderPath.ToPath( folder );
            // Only the first path segment is looked up, in its encoded form.
            string folderEscaped = FolderPath.EncodePart( path[0] );
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = @"
                            SELECT uf.Access
                            FROM UserFolder uf
                            INNER JOIN ""USER"" u ON u.UserID = uf.UserID
                            WHERE u.UserName = @UserName AND uf.Folder = @Folder";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    cmd.Parameters.AddWithValue( "@Folder", folderEscaped );
                    // A missing row makes ExecuteScalar return null rather than a short, so the
                    // method reports FolderAccess.None.
                    object result = cmd.ExecuteScalar();
                    // The commit runs before the return inside the using blocks, while the reader
                    // work is already finished.
                    tx.Commit();
                    if ( result is short ) {
                        return (FolderAccess)(short)result;
                    }
                    return FolderAccess.None;
                }
            }
        }
    }

    public List<string> UserGetReadableFolders( string userName ) {
        List<string> folders = new List<string>();
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "UserGetReadableFolders" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = @"
                            SELECT uf.Folder, uf.Access
                            FROM UserFolder uf
                            INNER JOIN ""USER"" u ON u.UserID = uf.UserID
                            WHERE u.UserName = @UserName";
                    cmd.Parameters.AddWithValue( "@UserName", userName );
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            // A folder is included when the Read bit is set, whatever other access
                            // bits are stored with it.
                            if ( ( r.GetInt16( 1 ) & (short)FolderAccess.Read ) == (short)FolderAccess.Read ) {
                                folders.Add( r.GetString( 0 ) );
                            }
                        }
                    }
                }
                tx.Commit();
            }
        }
        return folders;
    }

    /// <summary>
    /// Inserts a profile owned by userName and returns its new ProfileID. name is passed by ref
    /// because InternalProfileMakeUniqueName may change it. The caller gets back the name that was
    /// actually stored.
    /// </summary>
    public long ProfileAdd( string userName, char type, string connector, ref string name, RecoveryProperties properties, string serverSideExecution ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "ProfileAdd" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                int userID = LookupUserID( tx, userName );
                long profileID = database.CreateID( tx, "Profile", "ProfileID" );
                // The unique name is computed per user and type inside this transaction, so the
                // check and the insert see the same data.
                InternalProfileMakeUniqueName( tx, userID, type, ref name, -1 );
                using ( var cmd = database.CreateCommand( tx ) ) {
                    // Version takes its value from PROFILE_VERSION_GEN. ProfileUpdate and
                    // ProfileConnectorChange draw from the same generator, so each write gets a
                    // fresh value.
                    cmd.CommandText = "INSERT INTO Profile (ProfileID, UserID, Type, Connector, Name, Properties, ServerSideExecution, Version) VALUES (@ProfileID, @UserID, @Type, @Connector, @Name, @Properties, @ServerSideExecution, NEXT VALUE FOR PROFILE_VERSION_GEN)";
                    cmd.Parameters.AddWithValue( "@ProfileID", profileID );
                    cmd.Parameters.AddWithValue( "@UserID", userID );
                    cmd.Parameters.AddWithValue( "@Type", type );
                    cmd.Parameters.AddWithValue( "@Connector", connector );
                    cmd.Parameters.AddWithValue( "@Name", name );
                    cmd.Parameters.AddWithValue( "@Properties", properties.Serialize() );
                    cmd.Parameters.AddWithValue( "@ServerSideExecution", serverSideExecution );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
                return profileID;
            }
        }
    }

    /// <summary>
    /// An unknown profileID deletes nothing and raises no error.
    /// </summary>
    public void ProfileDelete( long profileID ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "ProfileDelete" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "DELETE FROM Profile WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue( "@ProfileID", profileID );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Maps every ProfileID to its name across all users. A NULL name becomes a null value.
    /// </summary>
    public ProfileDictionary ProfileDict() {
        ProfileDictionary profiles = new ProfileDictionary();
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "ProfileDict" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "SELECT ProfileID, Name FROM Profile";
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            profiles[r.GetInt64( 0 )] = r.GetValue( 1 ) as string;
                        }
                    }
                }
                tx.Commit();
            }
        }
        return profiles;
    }

    public ProfileList ProfileList( long? filterProfileID, string filterUserName, char? filterType ) {
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "ProfileList" ) ) {
            var profiles = new ProfileList();
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    var sb = new StringBuilder();
                    sb.Append( "SELECT p.ProfileID, u.UserName, p.Type, p.Connector, p.Name, p.Properties, p.ServerSideExecution, p.Version" );
                    sb.Append( " FROM Profile p" );
                    sb.Append( " INNER JOIN \"USER\" u ON u.UserID = p.UserID" );
                    bool hasWhere = false;
                    if ( filterProfileID.HasValue ) {
                        sb.Append( hasWhere ? " AND " : " WHERE " );
                        hasWhere = true;
                        sb.Append( "p.ProfileID = @FilterProfileID" );
                        cmd.Parameters.AddWithValue( "@FilterProfileID", filterProfileID.Value );
                    }
                    if ( filterUserName != null ) {
                        sb.Append( hasWhere ? " AND " : " WHERE " );
                        hasWhere = true;
                        sb.Append( "u.UserName = @FilterUserName" );
                        cmd.Parameters.AddWithValue( "@FilterUserName", filterUserName );
                    }
                    if ( filterType.HasValue ) {
                        sb.Append( hasWhere ? " AND " : " WHERE " );
                        hasWhere = true;
                        sb.Append( "p.Type = @FilterType" );
                        // The char filter is passed as a one-character string to match the text
                        // Type column.
                        cmd.Parameters.AddWithValue( "@FilterType", filterType.Value.ToString() );
                    }
                    sb.Append( " ORDER BY p.Name" );
                    cmd.CommandText = sb.ToString();
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            var profile = new Profile2();
                            profile.ProfileID = r.GetInt64( 0 );
                            profile.Owner = r.GetString( 1 );
                            // Type is stored as text, and only its first character becomes the
                            // profile's type.
                            profile.Type = r.GetString( 2 )[0];
                            profile.Connector = r.GetString( 3 );
                            profile.Name = r.GetString( 4 );
                            // Properties are rebuilt from the serialized text written by
                            // ProfileAdd, ProfileUpdate or ProfileConnectorChange.
                            profile.Properties = RecoveryProperties.Deserialize( r.GetString( 5 ) );
                            profile.ServerSideExecution = r.GetValue( 6 ) as string;
                            profile.Version = r.GetInt64( 7 );
                            profiles.Add( profile );
                        }
                    }
                }
                tx.Commit();
            }
            return profiles;
        }
    }

    public ProfileStatus[] ProfileStatusList( string userName, char[] types ) {
        var result = new List<ProfileStatus>();
        using ( _xlock.Acquire( false, DefaultTimeout, false, false, "ProfileStatusList" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( false ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    var sb = new StringBuilder();
                    sb.Append( "SELECT p.ProfileID, r.WorkerResultID, r.CompleteTime, r.Result, p.ServerSideExecution" );
                    sb.Append( " FROM Profile p" );
                    // The outer join keeps profiles that have no worker result yet. Their result
                    // columns come back NULL, and the matching fields stay at their defaults.
                    sb.Append( " LEFT OUTER JOIN WorkerResult r ON r.WorkerResultID = p.MostRecentWorkerResultID" );
                    sb.Append( " WHERE p.Type IN (" );
                    for ( int i = 0; i < types.Length; i++ ) {
                        if ( i != 0 ) {
                            sb.Append( ',' );
                        }
                        // Each type gets its own numbered parameter. For example, types {'A','B'}
                        // produce "IN (@Type0,@Type1)" with the values "A" and "B".
                        string typeParameter = "@Type" + i.ToString( CultureInfo.InvariantCulture );
                        sb.Append( typeParameter );
                        cmd.Parameters.AddWithValue( typeParameter, types[i].ToString() );
                    }
                    sb.Append( ')' );
                    if ( userName != null ) {
                        // The user ID is looked up in the same transaction and appended as an
                        // invariant-culture integer. An unknown user name throws ServerException.
                        sb.Append( " AND p.UserID = " + LookupUserID( tx, userName ).ToString( CultureInfo.InvariantCulture ) );
                    }
                    cmd.CommandText = sb.ToString();
                    using ( var r = cmd.ExecuteReader() ) {
                        while ( r.Read() ) {
                            var info = new ProfileStatus();
                            info.ProfileID = r.GetInt64( 0 );
                            if ( !r.IsDBNull( 1 ) ) {
                                info.LastWorkerResultID = r.GetInt64( 1 );
                            }
                            if ( !r.IsDBNull( 2 ) ) {
                                info.LastCompleteTime = r.GetDateTime( 2 );
                            }
                            if ( !r.IsDBNull( 3 ) ) {
                                info.LastResultType = (ManagedWorkerResultType)r.GetInt32( 3 );
                            }
                            if ( !r.IsDBNull( 4 ) ) {
                                string serverSideExecution = r.GetValue( 4 ) as string;
                                if ( serverSideExecution != null ) {
                                    var sse = ProfileExecutionSettings.Deserialize( serverSideExecution );
                                    // A profile whose execution settings are Automatic is reported
                                    // as running, with ProgressPercentage set to -1. Other
                                    // profiles keep the default values.
                                    if ( sse.Automatic ) {
                                        info.IsRunning = true;
                                        info.ProgressPercentage = -1;
                                    }
                                }
                            }
                            result.Add( info );
                        }
                    }
                }
                tx.Commit();
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Replaces the properties and execution settings and draws a new Version. An unknown profileID
    /// updates nothing.
    /// </summary>
    public void ProfileUpdate( long profileID, RecoveryProperties properties, string serverSideExecution ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "ProfileUpdate" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "UPDATE Profile SET Properties = @Properties, ServerSideExecution = @ServerSideExecution, Version = NEXT VALUE FOR PROFILE_VERSION_GEN WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue( "@ProfileID", profileID );
                    cmd.Parameters.AddWithValue( "@Properties", properties.Serialize() );
                    cmd.Parameters.AddWithValue( "@ServerSideExecution", serverSideExecution );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }

    /// <summary>
    /// Changes the connector and its properties together in one statement and draws a new Version,
    /// so readers never see a new connector with old properties.
    /// </summary>
    public void ProfileConnectorChange( long profileID, string connector, RecoveryProperties properties ) {
        using ( _xlock.Acquire( true, DefaultTimeout, false, false, "ProfileConnectorChange" ) ) {
            using ( DatabaseTransaction tx = database.CreateTransaction( true ) ) {
                using ( var cmd = database.CreateCommand( tx ) ) {
                    cmd.CommandText = "UPDATE Profile SET Connector = @Connector, Properties = @Properties, Version = NEXT VALUE FOR PROFILE_VERSION_GEN WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue( "@ProfileID", profileID );
                    cmd.Parameters.AddWithValue( "@Connector", connector );
                    cmd.Parameters.AddWithValue( "@Properties", properties.Serialize() );
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
        }
    }
}
