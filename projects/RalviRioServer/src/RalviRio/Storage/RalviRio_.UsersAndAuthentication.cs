/*
 * Stores and reads archive users, their folder rights, aliases, folder watches and filter lists in
 * the embedded Firebird database, checks logins, and sends mail over SMTP. Each public method
 * enters xle, passing true as the first argument when it writes and false when it only reads, then
 * opens an xlf transaction with the same flag and commits it before returning. Private helpers
 * that take a Transaction never enter xle, so they must run inside a caller that already has.
 * Login checks go from Authenticate to either a stored credential comparison or
 * VerifyDirectoryConnection, which picks a directory or mail-server check from the xlg setting.
 */
using System.Net;
namespace RalviRio.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using FirebirdSql.Data.FirebirdClient;
    using RalviRio.Common;
    using RalviRio.Common.Interfaces;
    using RalviRio.Common.Types;
    using RalviRio.Storage.DirectoryServices;
    using RalviRio.Storage.DirectoryServices.LdapGeneric;
    using RalviRio.Storage.FirebirdEmbedded;
    using Rebex.Mail;
    using Rebex.Net;
    public sealed partial class RalviRio_:IDisposable, IRalviRioSqlProvider
    {
        /// <summary>
        /// Connects, optionally logs in, sends a, and disconnects. Host b and the port from
        /// SslSecurity.GetSmtpPort(c) go through Endpoint.Create, c also sets the SSL mode, d and e
        /// are the login, and f set to true accepts any server certificate. Connect, login and send
        /// failures are not caught and reach the caller.
        /// </summary>
        private void SendMessage(MailMessage a, string b, string c, string d, string e, bool f)
        {
            // prepare smtp
            using(Rebex.Net.Smtp smtp=new Rebex.Net.Smtp())
            {
                // get host name in a format which more or less
                // conforms to the RFC 2821 
                string clientDomain=StringHelpers.EmptyToNull(Dns.GetHostName());
                // An empty host name becomes null through EmptyToNull, so a fixed fallback name
                // from the string table is used instead.
                if(clientDomain==null)clientDomain=StringTable.Get(28702);
                else
                {
                    var sb=new StringBuilder();
                    // Keeps only the host-name characters that appear in the allowed-character
                    // entry of the string table and drops every other one, keeping the order of
                    // those that remain.
                    for(int i=0;i<clientDomain.Length;i++)
                    {
                        if(StringTable.Get(122489).IndexOf(clientDomain[i])!=-1)
                            sb.Append(clientDomain[i]);
                    }
                    // If no character survives the filter, the same fallback name used for an
                    // empty host name is used, so ClientDomain is never set to an empty string.
                    if(sb.Length==0)sb.Append(StringTable.Get(28702));
                    clientDomain=sb.ToString();
                }
                smtp.ClientDomain=clientDomain;
                // get endpoint info
                Endpoint ep=Endpoint.Create(b,SslSecurity.GetSmtpPort(c),Endpoint.EndpointLookup.None);
                // set cert validation
                smtp.Settings.SslServerCertificateVerifier=f?CertificateVerifier.AcceptAll:CertificateVerifier.Default;
                // connect
                smtp.Connect(ep.Host,ep.Port,SslSecurity.Convert(c));
                // log on if user has specified credentials
                if((d!=null)&&(e!=null))
                {
                    // Login runs only when both d and e are non-null. If either one is null the
                    // message is sent without authentication.
                    smtp.Login(d,e,SmtpAuthentication.Auto);
                }
                // send message
                DebugLog.Message(string.Format(StringTable.Get(211071),a.Subject,a.To));
                smtp.Send(a);
                // disconnect, no biggie in case this fails
                try
                {
                    // The message has already been sent at this point, so a failed Disconnect is
                    // only logged and the method still returns normally.
                    smtp.Disconnect();
                }catch(Exception x)
                {
                    DebugLog.Exception(x);
                }
            }
        }
        /// <summary>
        /// Reads every folder id and name pair with one query under a read section. Each row is
        /// stored in the map by its int id, and a name value that is not a string becomes null
        /// because of the `as string` cast.
        /// </summary>
        public IdNameMap GetFolderList()
        {
            var colFolders=new IdNameMap();
            using(xle.Enter(false,15000,false,false,StringTable.Get(69880))){
                using(var t=xlf.BeginTransaction(false))
                {
                    using(var cmd=xlf.CreateCommand(t)){
                        cmd.CommandText=StringTable.Get(211136);
                        using(var rdr=cmd.ExecuteReader())
                        {
                            while(rdr.Read())
                            {
                                colFolders[rdr.GetInt32(0)]=rdr.GetValue(1) as string;
                            }
                        }
                    }
                    t.Commit();
                }
            }
            return colFolders;
        }
        /// <summary>
        /// Enumerate all users
        /// </summary>
        public UserInfoSet GetUsers(bool includeFolderAccessList, bool includeAliases)
        {
            using(xle.Enter(false,15000,false,false,StringTable.Get(69910))){
                // The private overload does not enter xle on its own, so this wrapper holds the
                // read section for the whole load. A null name asks the overload for all users.
                return GetUsers(null, includeFolderAccessList, includeAliases);
            }
        }
        /// <summary>
        /// Loads a single user through the private GetUsers with a name filter and returns the
        /// first match, throwing when no row matches.
        /// </summary>
        public UserInfo GetUser(string name, bool includeFolderAccessList, bool includeAliases)
        {
            using (xle.Enter(false, 15000, false, false, StringTable.Get(69893)))
            {
                // Passing a non-null name adds the name parameter to every query in the overload,
                // so only this user's row, access list and aliases are read.
                var users = GetUsers(name, includeFolderAccessList, includeAliases);
                if (users.Count == 0)
                    throw new Exception(StringTable.Get(211185));
                return users[0];
            }
        }
        /// <summary>
        /// Enumerate users
        /// </summary>
        private UserInfoSet GetUsers(string name, bool includeFolderAccessList, bool includeAliases)
        {
            // Reads the users and then, if asked, their folder access lists and aliases, all in
            // one read transaction. Later rows are tied to users already loaded through
            // FindByName, so the user query must run first.
            var users = new UserInfoSet();
            using (var tr = xlf.BeginTransaction(false))
            {
                using (var cmd = xlf.CreateCommand(tr))
                {
                    // The base query is completed by one of two suffixes. With a name it gets the
                    // filter clause and parameter, and without one it gets a different suffix.
                    cmd.CommandText = StringTable.Get(211206);
                    if (name != null)
                    {
                        cmd.CommandText += StringTable.Get(211315);
                        cmd.Parameters.AddWithValue(StringTable.Get(200073), name);
                    }
                    else cmd.CommandText += StringTable.Get(211352);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var user = new UserInfo();
                            user.UserName = reader.GetString(0);
                            // Column 1 may be DBNull, and DistinguishedName is then left at its
                            // default. Column 2 goes through EmptyToNull, so an empty stored full
                            // name reads as null.
                            if (!reader.IsDBNull(1))
                                user.DistinguishedName = reader.GetString(1);
                            user.FullName = StringHelpers.EmptyToNull(reader.GetString(2));
                            // A stored flag of exactly 1 means admin, and any other value means
                            // not admin. Columns 4 and 5 are cast straight to the UserRights and
                            // UserAuth enums without range checks.
                            user.IsAdmin = reader.GetInt16(3) == 1;
                            user.Rights = (UserRights)reader.GetInt32(4);
                            user.Auth = (UserAuth)reader.GetInt32(5);
                            // currently all fields in UserInfo class are optional. to
                            // support that, we initialize optional fields to a default
                            // value instead of null if they are to be returned by the
                            // database

                            if (includeFolderAccessList)
                                user.FolderAccessList = new UserFolderAccessSet();
                            // When the caller asks for aliases, Mappings starts as an empty
                            // dictionary. A user with no alias rows therefore gets an empty
                            // dictionary, and the alias loop can add to it without a null check.
                            if (includeAliases)
                                user.Mappings = new Dictionary<string, string[]>();
                            users.Add(user);
                        }
                    }
                }
                if (includeFolderAccessList)
                {
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        // The optional name filter goes between the base query and the suffix that
                        // is always appended, so the filtered and unfiltered queries share one
                        // ending.
                        cmd.CommandText = StringTable.Get(211377);
                        if (name != null)
                        {
                            cmd.CommandText += StringTable.Get(211515);
                            cmd.Parameters.AddWithValue(StringTable.Get(200073), name);
                        }
                        cmd.CommandText += StringTable.Get(211556);
                        using (var reader = cmd.ExecuteReader())
                        {
                            UserInfo currentUser = null;
                            while (reader.Read())
                            {
                                var userName = reader.GetString(0);
                                // Rows are looked up in users only when the user name changes from
                                // the previous row. Rows that come grouped by user therefore cost
                                // one FindByName per user, and ungrouped rows still work at the
                                // cost of more lookups.
                                if ((currentUser == null) || (currentUser.UserName != userName))
                                {
                                    currentUser = users.FindByName(userName);
                                    // A row whose user is missing from the loaded set throws
                                    // InvalidOperationException, which ends the whole load.
                                    if (currentUser == null)
                                        throw new InvalidOperationException();
                                }
                                var path = reader.GetString(1);
                                var access = (FolderAccess)reader.GetInt16(2);
                                // Writing by path means a later row for the same user and path
                                // replaces the access value of an earlier one.
                                currentUser.FolderAccessList[path] = access;
                            }
                        }
                    }
                }
                if (includeAliases)
                {
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        cmd.CommandText = StringTable.Get(211585);
                        if (name != null)
                        {
                            cmd.CommandText += StringTable.Get(211515);
                            cmd.Parameters.AddWithValue(StringTable.Get(200073), name);
                        }
                        cmd.CommandText += StringTable.Get(211723);
                        using (var reader = cmd.ExecuteReader())
                        {
                            UserInfo currentUser = null;
                            while (reader.Read())
                            {
                                var userName = reader.GetString(0);
                                if ((currentUser == null) || (currentUser.UserName != userName))
                                {
                                    currentUser = users.FindByName(userName);
                                    if (currentUser == null)
                                        throw new InvalidOperationException();
                                }
                                var scope = reader.GetString(1);
                                var tofrom = reader.GetString(2);
                                string[] existing;
                                // Aliases are grouped by scope, and each new value is added to the
                                // end of that scope's array. For example, rows (u, "s", "a") and
                                // (u, "s", "b") give Mappings["s"] = ["a"] and then ["a", "b"].
                                // Each addition copies the array into a new one that is one
                                // element longer.
                                if (currentUser.Mappings.TryGetValue(scope, out existing))
                                {
                                    var updated = new string[existing.Length + 1];
                                    Array.Copy(existing, updated, existing.Length);
                                    updated[updated.Length - 1] = tofrom;
                                    currentUser.Mappings[scope] = updated;
                                }
                                else currentUser.Mappings[scope] = (new string[] { tofrom });
                            }
                        }
                    }
                }
                // The transaction is committed only after all three readers have finished. An
                // exception earlier leaves it uncommitted when it is disposed.
                tr.Commit();
            }
            return users;
        }
        /// <summary>
        /// Count the users defined in the database
        /// </summary>
        public int GetUserCount()
        {
            // Runs the count query in a read transaction without entering xle. This is the same
            // count query CreateUser uses for its license check.
            using (var cn = xlf.BeginTransaction(false))
            {
                using (var ci = xlf.CreateCommand(cn))
                {
                    ci.CommandText = StringTable.Get(211776);
                    int c = Convert.ToInt32(ci.ExecuteScalar());
                    cn.Commit();
                    return c;
                }
            }
        }
        /// <summary>
        /// Creates one user row after checking the license and that the name is not taken. All of
        /// it runs in one write transaction, so a failed check commits nothing.
        /// </summary>
        public void CreateUser(string user, string password, string dn, string fullName, bool admin, UserRights priv, UserAuth auth, ServerLicense license)
        {
            if (user == null)
                throw new ArgumentNullException(StringTable.Get(6140));
            using (xle.Enter(true, 15000, false, false, StringTable.Get(69761))){
                using (var tr = xlf.BeginTransaction(true))
                {
                    int nCurrentMailboxUsers;
                    // check max user license restriction
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        cmd.CommandText = StringTable.Get(211776);
                        nCurrentMailboxUsers = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    // A null license skips both license checks. An invalid license throws before
                    // the named-user limit is looked at.
                    if (license != null)
                    {
                        if (!license.IsValid)
                        {
                            throw new ServerLicenseException(Loc.RalviRio_InvalidLicense);
                        }
                        if (license.MaxNamedUsers != null)
                        {
                            // The limit check compares the current count plus 1 with MaxNamedUsers
                            // plus 1, which is the same as requiring the current count to be no
                            // more than MaxNamedUsers. With MaxNamedUsers 5, creation goes ahead
                            // while 5 or fewer users exist and throws once 6 exist. A null
                            // MaxNamedUsers means no limit is checked.
                            int nMaxNamedUsers = (int)license.MaxNamedUsers + 1;
                            if ((nCurrentMailboxUsers + 1) > nMaxNamedUsers)
                            {
                                throw new ServerLicenseException(Loc.RalviRio_ConfigErr_NamedUsersLimitReached(license.MaxNamedUsers.Value), ApiErrorCode.LicenseUserLimitReached);
                            }
                        }
                    }
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        // Counts existing rows with this user name, and any count above zero
                        // throws. This check and the insert share one write transaction.
                        cmd.CommandText = StringTable.Get(211813);
                        cmd.Parameters.AddWithValue(StringTable.Get(200073), user);
                        // check if we are creating a duplicate
                        if (Convert.ToInt64(cmd.ExecuteScalar()) > 0)
                            throw new Exception(Loc.RalviRio_UserAlreadyExists);
                    }
                    // create a new folder for the user
                    using (var uc = xlf.CreateCommand(tr))
                    {
                        // The new user's id comes from xlf.QueryLong and is cast to int. The same
                        // value is the row id and an input to the stored credential, so the
                        // credential is tied to this id.
                        int folderid = (int)xlf.QueryLong(tr, StringTable.Get(211886), StringTable.Get(211895));
                        uc.CommandText = StringTable.Get(211904);
                        uc.Parameters.AddWithValue(StringTable.Get(196702), folderid);
                        uc.Parameters.AddWithValue(StringTable.Get(200073), user);
                        uc.Parameters.AddWithValue(StringTable.Get(212210), xkq);
                        // The password is not stored as given. The stored value comes from
                        // GetUserManagerProvidedCredentialValue with xlc, the user name and the
                        // new id.
                        uc.Parameters.AddWithValue(StringTable.Get(200052), GetUserManagerProvidedCredentialValue(xlc, user, folderid, password));
                        uc.Parameters.AddWithValue(StringTable.Get(212223), StringHelpers.NormalizeNewlines(dn));
                        // An empty or null full name is stored as String.Empty. The distinguished
                        // name has its newlines normalized before it is written.
                        uc.Parameters.AddWithValue(StringTable.Get(212248), (StringHelpers.EmptyToNull(fullName) ?? String.Empty));
                        uc.Parameters.AddWithValue(StringTable.Get(212261), (admin ? (short)1 : (short)0));
                        // Admins are always stored with UserRights.All, and the priv argument is
                        // then ignored. UpdateUser applies the same rule.
                        uc.Parameters.AddWithValue(StringTable.Get(212274), ((int)(admin ? UserRights.All : priv)));
                        uc.Parameters.AddWithValue(StringTable.Get(212287), ((int)auth));
                        uc.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Writes the distinguished name, full name, admin flag, rights and auth mode of an
        /// existing user in one write transaction. It uses the same normalizations as CreateUser,
        /// and it does not check how many rows the update changed.
        /// </summary>
        public void UpdateUser(string user, string dn, string fullName, bool admin, UserRights priv, UserAuth auth)
        {
            using (xle.Enter(true, 15000, false, false, StringTable.Get(70060)))
            {
                using (var tr = xlf.BeginTransaction(true))
                {
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        cmd.CommandText = StringTable.Get(212296);
                        cmd.Parameters.AddWithValue(StringTable.Get(200073), user);
                        cmd.Parameters.AddWithValue(StringTable.Get(212223), StringHelpers.NormalizeNewlines(dn));
                        cmd.Parameters.AddWithValue(StringTable.Get(212248), StringHelpers.EmptyToNull(fullName) ?? String.Empty);
                        cmd.Parameters.AddWithValue(StringTable.Get(212261), (admin ? (short)1 : (short)0));
                        cmd.Parameters.AddWithValue(StringTable.Get(212274), ((int)(admin ? UserRights.All : priv)));
                        cmd.Parameters.AddWithValue(StringTable.Get(212287), ((int)auth));
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Replaces a user's stored credential. A uid of zero or less is looked up with GetUserId
        /// before the write section is entered, because GetUserId enters its own read section.
        /// </summary>
        public void ChangeUserPassword(string user, string password, int uid = 0)
        {
            if (uid <= 0) uid = GetUserId(user);
            using (xle.Enter(true, 15000, false, false, StringTable.Get(70039)))
            {
                using (var tr = xlf.BeginTransaction(true))
                {
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        // The statement text is built around the value of xkq, and the credential
                        // is made with uid. The uid must therefore be the same id CreateUser gave
                        // the user, or the stored credential will not match later checks.
                        cmd.CommandText = StringTable.Get(199926) + xkq + StringTable.Get(199971);
                        cmd.Parameters.AddWithValue(StringTable.Get(200073), user);
                        cmd.Parameters.AddWithValue(StringTable.Get(200052), GetUserManagerProvidedCredentialValue(xlc, user, uid, password));
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Rename user
        /// </summary>
        public void RenameUser(string oldname, string newname)
        {
            if (oldname == null)
                throw new ArgumentNullException(StringTable.Get(7240));
            if (newname == null)
                throw new ArgumentNullException(StringTable.Get(7257));
            // The check for an existing new name and the rename share one write transaction. If
            // the new name already exists, the method throws before anything is changed. The old
            // name is not checked to exist.
            using (xle.Enter(true, 15000, false, false, StringTable.Get(69863))){
                using (var db = xlf.BeginTransaction(true))
                {
                    using (var cmd = xlf.CreateCommand(db))
                    {
                        // check if we are renaming to a duplicate name
                        cmd.CommandText = StringTable.Get(211813);
                        cmd.Parameters.AddWithValue(StringTable.Get(200073), newname);
                        if (Convert.ToInt64(cmd.ExecuteScalar()) > 0)
                            throw new Exception(Loc.RalviRio_UserAlreadyExists);
                    }
                    using (var cmd = xlf.CreateCommand(db))
                    {
                        cmd.CommandText = StringTable.Get(212510);
                        cmd.Parameters.AddWithValue(StringTable.Get(212607), oldname);
                        cmd.Parameters.AddWithValue(StringTable.Get(212624), newname);
                        cmd.ExecuteScalar();
                    }
                    db.Commit();
                }
                // Runs after the commit but still inside the write section, and reports the old
                // name's folder path as Modified through DropFolderPath.
                DropFolderPath(Common.Types.FolderPath.Build(oldname), WatchEventModes.Modified);
            }
        }
        /// <summary>
        /// Delete a user.
        /// </summary>
        public void DeleteUser(string user)
        {
            // delete the mailbox from the database
            using (xle.Enter(true, 15000, false, false, StringTable.Get(69846))){
                // Deletes the user by name. A name with no matching row raises no error here.
                using (var db = xlf.BeginTransaction(true))
                {
                    using (var cmd = xlf.CreateCommand(db))
                    {
                        cmd.CommandText = StringTable.Get(212641);
                        cmd.Parameters.AddWithValue(StringTable.Get(200073), user);
                        cmd.ExecuteNonQuery();
                    }
                    db.Commit();
                }
                // notify client folder watchers in case user folder is watched
                DropFolderPath(Common.Types.FolderPath.Build(user), WatchEventModes.Modified);
            }
        }
        /// <summary>
        /// Get the id of a user
        /// </summary>
        public int GetUserId(string username)
        {
            // Returns the user's id from GetUserFolderIdByUserName inside a read section and
            // transaction. An unknown name throws the helper's ResourceNotFound ServerException.
            using (xle.Enter(false, 15000, false, false, StringTable.Get(212702)))
            {
                using (var db = xlf.BeginTransaction(false))
                {
                    int r = GetUserFolderIdByUserName(db, username);
                    db.Commit();
                    return r;
                }
            }
        }

        /// <summary>
        /// Maps a Windows security id to an archive user name. First ActiveDirectorySupport finds
        /// the directory name, then the database is searched for users stored with that name. Any
        /// error in the directory lookup is logged and gives null.
        /// </summary>
        public string GetUserNameFromWindowsId(string Id)
        {
            if (Id == null) throw new ArgumentNullException(StringTable.Get(212719));
            string userDn;
            try
            {
                userDn = ActiveDirectorySupport.FindUserNameByWindowsSecurityId(xlg, Id, xkz);
            }
            catch(Exception X)
            {
                DebugLog.Exception(StringTable.Get(212724),X);
                return null;
            }
            // look up the single user stored with this directory name
            string userNameById = null;
            using (xle.Enter(false, 15000, false, false, StringTable.Get(212829)))
            {
                using (var tr = xlf.BeginTransaction(false))
                {
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        cmd.CommandText = StringTable.Get(212850);
                        cmd.Parameters.AddWithValue(StringTable.Get(212223), userDn);
                        using (var reader = cmd.ExecuteReader())
                        {
                            // A name is returned only when exactly one row matches. Zero rows give
                            // null, and so do two or more rows, because the second Read succeeding
                            // leaves userNameById null.
                            if (reader.Read())
                            {
                                string dbAccountName = reader.GetString(0);
                                if (!reader.Read())
                                    userNameById = dbAccountName;
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            return userNameById;
        }
        /// <summary>
        /// Verify a username and password. Note that this doesn't throw if user name was wrong.
        /// It returns false in that case.
        /// </summary>
        public bool Authenticate(string user, string password, string additionalInfo, bool verifyPassword, out int userid, out string dn, out bool isAdmin, out UserRights priv, out UserAuth auth)
        {
            // The out values start as defaults, and userid stays -1 when no account row is found.
            // In that case the method returns false without an exception, as its summary says.
            bool b = false;
            userid = -1;
            dn = null;
            isAdmin = false;
            priv = UserRights.None;
            auth = UserAuth.Integrated;
            bool rehashPassword = false;
            using (xle.Enter(false, 15000, false, false, StringTable.Get(212947)))
            {
                // log on user
                using (var tr = xlf.BeginTransaction(false))
                {
                    string credentialType = null;
                    string authData = null;
                    string fullName = null;
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        cmd.CommandText = StringTable.Get(212972);
                        cmd.Parameters.AddWithValue(StringTable.Get(200073), user);
                        using (var reader = cmd.ExecuteReader())
                        {
                            // if user account was found, set variables
                            if (reader.Read())
                            {
                                userid = reader.GetInt32(0);
                                credentialType = reader.GetString(1);
                                // Trailing whitespace is trimmed from the stored credential before
                                // it is compared with freshly computed values.
                                authData = reader.GetString(2).TrimEnd();
                                fullName = StringHelpers.EmptyToNull(reader.GetValue(3) as string);
                                dn = reader.GetString(4);
                                isAdmin = (reader.GetInt16(5) == 1);
                                priv = ((RalviRio.Common.Types.UserRights)reader.GetInt32(6));
                                auth = ((RalviRio.Common.Types.UserAuth)reader.GetInt32(7));
                            }
                        }
                        if (userid != -1)
                        {
                            // With verifyPassword false, any existing account returns true, and
                            // the password is not checked at all.
                            if (!verifyPassword)
                            {
                                b = true; // no authentication required
                            }
                            else if ((int)auth == (int)UserAuth.Integrated)
                            {
                                // A credentialType equal to xkp marks the stored value as made by
                                // GetUserManagerProvidedCredentialValue_. On a match,
                                // rehashPassword is set so the credential is stored again with
                                // ChangeUserPassword. Any other type is checked with
                                // VerifyCredentialValue.
                                if (credentialType == xkp)
                                {
                                    b = rehashPassword = (authData == GetUserManagerProvidedCredentialValue_(xlc, user, password));
                                }
                                else b = VerifyCredentialValue(authData, xlc, userid, password);
                            }
                            else if (auth == UserAuth.DirectoryServices) // directory service + password
                            {
                                // Any directory-service exception is logged and counts as a failed
                                // login rather than reaching the caller. An auth value that is
                                // neither Integrated nor DirectoryServices leaves b false.
                                try
                                {
                                    b = AuthenticateDirectoryUser(xlf, tr, userid, user, password, fullName, additionalInfo);
                                }
                                catch (Exception x)
                                {
                                    DebugLog.Exception(StringTable.Get(213146), x);
                                    b = false;
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            // The rewrite runs after the read section and transaction have been disposed.
            // ChangeUserPassword enters its own write section and transaction. Passing userid
            // avoids a second id lookup.
            if (rehashPassword)
            {
                DebugLog.Message(StringTable.Get(213203) + user);
                ChangeUserPassword(user, password, userid);
            }
            return b;
        }
        /// <summary>
        /// Reads the stored full name for userId in the caller's transaction. It returns null when
        /// no row exists or the value is empty or not a string.
        /// </summary>
        private static string GetUserFullName(FirebirdEmbeddedDatabase x, Transaction tr, int userId)
        {
            string r = null;
            using (var cmd = x.CreateCommand(tr))
            {
                cmd.CommandText = StringTable.Get(213248);
                SqlHelper.AddParameter(cmd.Parameters, StringTable.Get(196702), new int?(userId));
                using (var rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        r = StringHelpers.EmptyToNull(rdr.GetValue(0) as string);
                    }
                }
            }
            return r;
        }
        /// <summary>
        /// Resolves the login name into directory-specific account data through
        /// DirectoryUserResolver, then checks the password with VerifyDirectoryConnection. The full
        /// name is passed as f, and a delegate is also passed, so a database lookup of the name
        /// runs in this transaction only if Resolve calls it.
        /// </summary>
        private bool AuthenticateDirectoryUser(FirebirdEmbeddedDatabase x,Transaction tr,int userId,string u,string p,string f,string additionalInfo)
        {
            string directoryService=xlg[StringTable.Get(8959)];
            string dirSvcInf=null;
            var fullNameProvider=new DirectoryUserResolver.FullNameProvider(()=>GetUserFullName(x,tr,userId));
            DirectoryUserResolver.Resolve(directoryService, u, f, fullNameProvider, out dirSvcInf);
            return VerifyDirectoryConnection(dirSvcInf,userId,p,additionalInfo);
        }
        /// <summary>
        /// Picks the check from the directory-service setting in xlg by comparing it with fixed
        /// string-table values in a set order. A value that matches none of them falls through to
        /// Active Directory.
        /// </summary>
        public bool VerifyDirectoryConnection(string dirSvcInf, int? userId, string password, string additionalInfo)
        {
            string fn = xlg[StringTable.Get(8959)];
            if (fn == StringTable.Get(74329))
                return AuthenticateLdapGeneric(dirSvcInf, password);
            if (fn == StringTable.Get(74257))
            {
                // This branch throws NotSupportedException for the ServiceProviderEdition product
                // type before any connection is tried.
                if (xkz == ProductType.ServiceProviderEdition)
                    throw new NotSupportedException(StringTable.Get(213378));
                return AuthenticateMailServer(dirSvcInf, password);
            }
            if (fn == StringTable.Get(74248))
                return AuthenticateImapServer(dirSvcInf, password);
            if (fn == StringTable.Get(74235))
                return AuthenticateDirectoryLogon(dirSvcInf, password, additionalInfo);
            if (fn == StringTable.Get(74287))
                return AuthenticateExchange(dirSvcInf, password);
            if (fn == StringTable.Get(74270))
            {
                // When a second xlg setting equals a specific value, this branch requires OpenID
                // Connect and throws instead of trying the IMAP login.
                if (xlg[StringTable.Get(84007)] == StringTable.Get(84343))
                {
                    throw new ServerLoginOpenIDConnectRequiredException();
                }
                return AuthenticateOffice365(dirSvcInf, password);
            }
            // Three different setting values all lead to the same Azure AD check.
            if (fn == StringTable.Get(74346) || fn == StringTable.Get(74359) || fn == StringTable.Get(74380))
                return AuthenticateAzureAd(dirSvcInf, userId, password);
            if (fn == StringTable.Get(86532))
                throw new ServerLoginOpenIDConnectRequiredException();
            return AuthenticateActiveDirectory(dirSvcInf, password);
        }

        /// <summary>
        /// Checks the login with IMAP against a server and protocol that are both fixed in the
        /// string table, always using the default certificate check.
        /// </summary>
        private bool AuthenticateOffice365(string upn, string password)
        {
            return AuthenticateImap(StringTable.Get(135457), StringTable.Get(16065), false, upn, password);
        }

        private bool AuthenticateAzureAd(string upn, int? userId, string password)
        {
            string user = null;
            // A missing upn is logged, with the user id when one is known, and fails the login
            // without contacting Azure AD.
            if (upn == null)
            {
                DebugLog.Warning(userId.HasValue ? string.Format(StringTable.Get(213605), userId.Value) : StringTable.Get(213520));
                return false;
            }
            AzureAdClient client;
            try
            {
                // Resolving the user name and creating the client from a stored property are both
                // in the try, so a failure in either is logged and returns false. Errors from the
                // final Authenticate call are not caught here.
                user = AzureAdAuthentication.ResolveUserName(upn);
                client = AzureAdClient.Create(Properties.GetString(StringTable.Get(83651)));
            }
            catch (Exception x)
            {
                DebugLog.Exception(userId.HasValue ? string.Format(StringTable.Get(213812), upn, userId.Value) : StringTable.Get(213682) + upn + StringTable.Get(213739), x);
                return false;
            }
            if (user == null) return false;
            return AzureAdAuthentication.Authenticate(client, user, password);
        }
        private bool AuthenticateActiveDirectory(string userName, string password)
        {
            if (userName == null) return false;
            return ActiveDirectorySupport.Authenticate(xlg, userName, password, xkz);
        }
        private bool AuthenticateLdapGeneric(string userName, string password)
        {
            // Fails without contacting the server when either the name or the password is null.
            // The Active Directory and directory-logon checks test only the name.
            if (userName == null || password == null) return false;
            return LdapGenericSupport.Authenticate(xlg, userName, password);
        }
        private bool AuthenticateMailServer(string userName, string password)
        {
            string server = xlg[StringTable.Get(84471)];
            if (server == null) return false;
            string protocol = xlg[StringTable.Get(84520)];
            // Certificates are accepted without checking only when the stored setting equals one
            // specific string-table value, so a missing setting keeps the default check.
            bool acceptAll = xlg[StringTable.Get(84573)] == StringTable.Get(16410);
            return AuthenticateImap(server, protocol, acceptAll, userName, password);
        }
        private bool AuthenticateImapServer(string userName, string password)
        {
            string server = xlg[StringTable.Get(86029)];
            if (server == null) return false;
            string protocol = xlg[StringTable.Get(86074)];
            // Unlike AuthenticateMailServer, this setting is read with GetBool. A missing value is
            // null and becomes false, which keeps the default certificate check.
            bool? acceptAll = xlg.GetBool(StringTable.Get(86123));
            bool certMode = acceptAll.GetValueOrDefault();
            return AuthenticateImap(server, protocol, certMode, userName, password);
        }
        private bool AuthenticateDirectoryLogon(string userName, string password, string additionalInfo)
        {
            if (userName == null) return false;
            return DirectoryLogonService.Authenticate(xlg, userName, password, additionalInfo);
        }
        /// <summary>
        /// Tries an IMAP login and returns true only if it succeeds. A null account name returns
        /// false before any connection is made.
        /// </summary>
        private static bool AuthenticateImap(string server, string protocol, bool certMode, string existingEntry, string p)
        {
            if (existingEntry == null) return false;
            using (var ms = new Rebex.Net.Imap())
            {
                SslMode sm = SslSecurity.Convert(protocol);
                // The certificate verifier is set only when the protocol gives an SSL mode other
                // than None.
                if (sm != SslMode.None)
                    ms.Settings.SslServerCertificateVerifier = certMode ? CertificateVerifier.AcceptAll : CertificateVerifier.Default;
                // Uses port 993 when protocol equals one string-table value and 143 otherwise.
                // These are the usual IMAP ports for implicit TLS and for plain or STARTTLS
                // connections.
                Endpoint ep = Endpoint.Create(server, protocol == StringTable.Get(16065) ? 993 : 143, Endpoint.EndpointLookup.None);
                ms.Connect(ep.Host, ep.Port, sm);
                try
                {
                    ms.Login(existingEntry, p);
                }
                catch (Rebex.Net.ImapException x)
                {
                    // Only an ImapException with ProtocolError status is treated as a rejected
                    // login. Other IMAP errors and connection errors are passed on to the caller.
                    if (x.Status==ImapExceptionStatus.ProtocolError)
                        return false;
                    else
                        throw;
                }
            }
            return true;
        }
        private bool AuthenticateExchange(string userName, string password)
        {
            return ExchangeIntegrationService.Authenticate(xlg, userName, password);
        }

        /// <summary>
        /// Sets one user's access to a top-level folder by deleting the existing row and then
        /// inserting a new one. With FolderAccess.None, only the delete runs, so the right is
        /// removed.
        /// </summary>
        public void SetFolderAccess(string user, string path, FolderAccess fa)
        {
            using (xle.Enter(true, 15000, false, false, StringTable.Get(69960)))
            {
                string[] parts = Common.Types.FolderPath.Split(path);
                // The path must split into exactly one part. A null split or a nested path throws
                // NotSupportedException before any transaction is opened.
                if ((parts == null) || (parts.Length != 1))
                    throw new NotSupportedException(StringTable.Get(213942));
                using (var tr = xlf.BeginTransaction(true))
                {
                    int userid = GetUserFolderIdByUserName(tr, user);
                    using (var ci = xlf.CreateCommand(tr))
                    {
                        ci.Parameters.AddWithValue(StringTable.Get(196702), userid);
                        ci.Parameters.AddWithValue(StringTable.Get(188264), path);
                        ci.CommandText = StringTable.Get(214015);
                        ci.ExecuteNonQuery();
                        // Both statements use the same command, so the user id and path parameters
                        // added for the delete are reused by the insert, together with the new row
                        // id and the access value stored as a short.
                        if (fa != FolderAccess.None)
                        {
                            long folderId = xlf.QueryLong(tr, StringTable.Get(196776), StringTable.Get(196793));
                            ci.CommandText = StringTable.Get(196810);
                            ci.Parameters.AddWithValue(StringTable.Get(195375), folderId);
                            ci.Parameters.AddWithValue(StringTable.Get(196960), (short)fa);
                            ci.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Deletes every folder-access row of the user in one statement. An unknown user name
        /// throws from GetUserFolderIdByUserName before anything is deleted.
        /// </summary>
        public void PurgeFolderAcls(string user)
        {
            using (xle.Enter(true, 15000, false, false, StringTable.Get(69989)))
            {
                using (var tr = xlf.BeginTransaction(true))
                {
                    int uid = GetUserFolderIdByUserName(tr, user);
                    using (var ci = xlf.CreateCommand(tr))
                    {
                        ci.Parameters.AddWithValue(StringTable.Get(196702), uid);
                        ci.CommandText = StringTable.Get(196715);
                        ci.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Looks up a user's id inside the caller's transaction. A result that is not an int, such
        /// as null when no row matches, throws a ServerException with ResourceNotFound.
        /// </summary>
        private int GetUserFolderIdByUserName(Transaction tr, string userName)
        {
            using (var cmd = xlf.CreateCommand(tr))
            {
                cmd.CommandText = StringTable.Get(214104);
                cmd.Parameters.AddWithValue(StringTable.Get(200073), userName);
                object v = cmd.ExecuteScalar();
                if (!(v is int))
                {
                    throw new ServerException(StringTable.Get(211185), ApiErrorCode.ResourceNotFound);
                }
                return (int)v;
            }
        }
        public FolderAccess GetFolderAccess(string username, string path)
        {
            using (xle.Enter(false, 15000, false, false, StringTable.Get(214177)))
            {
                // Only the first part of the path is used, rebuilt with FolderPath.Build. Access
                // for a nested path is therefore read from its top-level folder, which matches
                // SetFolderAccess accepting only top-level paths.
                string name = Common.Types.FolderPath.Build(Common.Types.FolderPath.Split(path)[0]);
                using (var tr = xlf.BeginTransaction(false))
                {
                    using (var ci = xlf.CreateCommand(tr))
                    {
                        ci.CommandText = StringTable.Get(214206);
                        ci.Parameters.AddWithValue(StringTable.Get(200073), username);
                        ci.Parameters.AddWithValue(StringTable.Get(188264), name);
                        object v = ci.ExecuteScalar();
                        tr.Commit();
                        // The result is returned as an access value only when it is a short. No
                        // row, or a value of another type, gives FolderAccess.None.
                        if (v is short) return (FolderAccess)(short)v;
                        return FolderAccess.None;
                    }
                }
            }
        }
        /// <summary>
        /// List the folders that the user is allowed to view
        /// </summary>
        public List<string> GetViewableFolderList(string user)
        {
            var viewables = new List<string>();

            using (xle.Enter(false, 15000, false, false, StringTable.Get(214540))){
                using (var tr = xlf.BeginTransaction(false))
                {
                    using (var ci = xlf.CreateCommand(tr))
                    {
                        ci.CommandText = StringTable.Get(214573);
                        ci.Parameters.AddWithValue(StringTable.Get(200073), user);
                        using (var r = ci.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                // A folder is listed only when bit 0 of its access value is set.
                                // For example, a value of 3 is listed and a value of 2 is not.
                                if ((r.GetInt16(1) & 1) == 1)
                                    viewables.Add(r.GetString(0));
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            return viewables;
        }

        /// <summary>
        /// Adds a watch row for the user and returns its new id. The id comes from xlf.QueryLong,
        /// and ResolveFolderPath runs in the same write transaction before the insert, so the
        /// stored path is the one it produced.
        /// </summary>
        public long CreateWatch(string user, char mode, string path, ref string folderPath, PropertySet attrSet, string authkey)
        {
            using (xle.Enter(true, 15000, false, false, StringTable.Get(68037)))
            {
                using (var tr = xlf.BeginTransaction(true))
                {
                    // check for user id
                    int userId = GetUserFolderIdByUserName(tr, user);
                    // get uid
                    long uid = xlf.QueryLong(tr, StringTable.Get(214891), StringTable.Get(92677));
                    // check folder path if it exists
                    ResolveFolderPath(tr, userId, mode, ref folderPath, -1);
                    // add watched folder
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        cmd.CommandText = StringTable.Get(214904);
                        cmd.Parameters.AddWithValue(StringTable.Get(197338), uid);
                        cmd.Parameters.AddWithValue(StringTable.Get(196702), userId);
                        cmd.Parameters.AddWithValue(StringTable.Get(215214), mode);
                        cmd.Parameters.AddWithValue(StringTable.Get(215223), path);
                        cmd.Parameters.AddWithValue(StringTable.Get(195720), folderPath);
                        // attrSet is turned into a string before it is stored, so a null attrSet
                        // throws a NullReferenceException here before anything is inserted.
                        cmd.Parameters.AddWithValue(StringTable.Get(195729), attrSet.SerializeToString());
                        cmd.Parameters.AddWithValue(StringTable.Get(215240), authkey);
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                    return uid;
                }
            }
        }
        /// <summary>
        /// Removes a watch. This is not being validated against the user!
        /// </summary>
        public void DeleteWatch(long id)
        {
            using (xle.Enter(true, 15000, false, false, StringTable.Get(68083))){
                using (var tr = xlf.BeginTransaction(true))
                {
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        // Deletes the watch by id alone. The user is not checked, and an id with
                        // no matching row raises no error.
                        cmd.CommandText = StringTable.Get(215269);
                        cmd.Parameters.AddWithValue(StringTable.Get(197338), id);
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Returns a dictionary of all filters
        /// </summary>
        public IdNameMap GetFilters()
        {
            // Unlike GetFolderList, ids are read as 64-bit values. A name that is not a string
            // becomes null because of the `as string` cast.
            var result=new IdNameMap();
            using(xle.Enter(false, 15000, false, false, StringTable.Get(68167))){
                using (var tr = xlf.BeginTransaction(false))
                {
                    using (var cmd = xlf.CreateCommand(tr))
                    {
                        cmd.CommandText = StringTable.Get(215334);
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                                result[rdr.GetInt64(0)] = rdr.GetValue(1) as string;
                        }
                    }
                    tr.Commit();
                }
            }
            return result;
        }
    }
}
