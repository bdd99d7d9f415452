/*
 * Reads the LDAP connection settings from a PropertyBag and uses them against Active Directory for
 * four jobs: listing users and groups, checking a user's password, mapping a security ID to a
 * distinguished name, and building a tree of organizational units and containers under the default
 * naming context. Each public method opens its own principal context or DirectoryEntry and
 * disposes it before returning, so calls share no connection state. Every failure is logged and
 * then passed through ConvertException. ConvertException turns known COM and LDAP error codes into
 * ServerException messages that differ depending on whether SSL is configured.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage.DirectoryServices;

internal static class ActiveDirectorySupport
{
  #region Login & user import support

  /// <summary>
  /// Builds a domain-kind principal context from the public.ldap.* settings. The server, base DN
  /// and credentials may each be null here; only the ServiceProviderEdition rejects a missing
  /// server or user name. The wrapper is disposable, and every caller holds it in a using block.
  /// </summary>
  private static AccountManagementReflection.PrincipalContextWrapper CreatePrincipalContext(PropertyBag prop, ProductType productType)
  {
    const AccountManagementReflection.ContextKind contextType = AccountManagementReflection.ContextKind.Domain;
    string serverName = prop["public.ldap.server"];
    bool ssl = prop.ReadBoolean("public.ldap.ssl") ?? false;
    string baseDN = prop["public.ldap.baseDN"];

    string connectUserName = prop["public.ldap.userName"];
    string connectPassword = prop.ReadPassword("public.ldap.password");

    if (productType == ProductType.ServiceProviderEdition && serverName == null)
    {
      throw new Exception("No server name has been specified for the connection to Active Directory.");
    }

    if (productType == ProductType.ServiceProviderEdition && connectUserName == null)
    {
      throw new Exception("No user name has been specified for the connection to Active Directory.");
    }

    return new AccountManagementReflection.PrincipalContextWrapper(contextType, serverName, baseDN, GetContextOptions(ssl), connectUserName, connectPassword);
  }

  /// <summary>
  /// With SSL the bind uses Negotiate over SSL; without SSL it adds signing and sealing.
  /// ValidateCredentials also passes this to the non-SSL password check.
  /// </summary>
  private static AccountManagementReflection.LdapAuthenticationTypes GetContextOptions(bool ssl)
  {
    if (ssl)
    {
      return AccountManagementReflection.LdapAuthenticationTypes.Negotiate | AccountManagementReflection.LdapAuthenticationTypes.SecureSocketLayer;
    }
    else
    {
      return
        AccountManagementReflection.LdapAuthenticationTypes.Negotiate
      | AccountManagementReflection.LdapAuthenticationTypes.Signing
      | AccountManagementReflection.LdapAuthenticationTypes.Sealing;
    }
  }

  /// <summary>
  /// Makes the same SSL choice as GetContextOptions, but as DirectoryEntry flags; only
  /// GetBaseDNBrowseTree uses it.
  /// </summary>
  private static AuthenticationTypes GetAuthenticationTypes(bool ssl)
  {
    if (ssl)
    {
      return AuthenticationTypes.Secure | AuthenticationTypes.Encryption;
    }
    else
    {
      return AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing;
    }
  }

  private static Exception ConvertException(Exception ex, PropertyBag prop)
  {
    bool? ssl = null;
    // The SSL flag is read in its own try block, so a malformed setting cannot replace the
    // exception being converted; if the read fails, ssl stays null and counts as false.
    try
    {
      ssl = prop.ReadBoolean("public.ldap.ssl") ?? false;
    }
    catch (Exception ex2)
    {
      Logger.Exception(nameof(ActiveDirectorySupport) + "." + nameof(ConvertException) + ":prop.ReadBoolean", ex2);
    }
    return ConvertException(ex, ssl);
  }

  /// <summary>
  /// Searches the inner-exception chain for a COMException or an LdapException. For the listed
  /// server-unreachable codes it throws a ServerException itself, using the SSL-specific message
  /// when ssl is true. The referral code is returned for the caller to throw, and any other
  /// exception comes back unchanged.
  /// </summary>
  private static Exception ConvertException(Exception ex, bool? ssl)
  {
    var comEx = FindException<COMException>(ex);
    if (comEx != null)
    {
      switch (comEx.ErrorCode)
      {
        case unchecked((int)0x8007200E):
        case unchecked((int)0x8007200F):
        case unchecked((int)0x8007203A):
          if (ssl ?? false)
          {
            throw new ServerException(SR.ADServerDownSsl);
          }
          else
          {
            throw new ServerException(SR.ADServerDown);
          }
        case unchecked((int)0x8007202B):
          return new ServerException(SR.ADReferralReturnedFromServer);
      }
    }

    var ldapEx = FindException<System.DirectoryServices.Protocols.LdapException>(ex);
    if (ldapEx != null)
    {
      // The code is logged before the switch, so unmapped LDAP codes still show up in the log.
      Logger.Warn("LDAP error code is $.", ldapEx.ErrorCode);
      switch (ldapEx.ErrorCode)
      {
        case 81:
        case 91:
          if (ssl ?? false)
          {
            throw new ServerException(SR.ADServerDownSsl);
          }
          else
          {
            throw new ServerException(SR.ADServerDown);
          }
      }
    }

    return ex;
  }

  /// <summary>
  /// Returns ex itself if it is a T, otherwise the first T found by following InnerException;
  /// returns null if nothing matches or ex is null.
  /// </summary>
  private static T FindException<T>(Exception ex)
    where T : Exception
  {
    while (ex != null)
    {
      if (ex is T tex)
      {
        return tex;
      }
      ex = ex.InnerException;
    }
    return null;
  }

  /// <summary>
  /// Loads either every user or, when public.ldap.group is set, only members of the named groups
  /// including nested members. It filters them by the settings and returns them sorted, with at
  /// most one entry per lower-cased user name.
  /// </summary>
  public static List<DirectoryUser> GetUserList(PropertyBag prop, ProductType productType)
  {
    try
    {
      using (var ctx = CreatePrincipalContext(prop, productType))
      {
        // exchangeOnly is on unless the setting is exactly "0", so a missing setting turns it on;
        // enabledOnly and visibleOnly default to true when unset.
        var ldapExchangeOnly = prop["public.ldap.exchangeOnly"] != "0";
        var ldapEnabledOnly = prop.ReadBoolean("public.ldap.enabledOnly") ?? true;
        var ldapVisibleOnly = prop.ReadBoolean("public.ldap.visibleOnly") ?? true;
        var ldapGroup = prop["public.ldap.group"];
        // "userPrincipalName" uses the whole UPN as the user name, "userPrincipalNameLocal" uses
        // the part before the last '@', and any other value uses the sAMAccountName.
        var upnForUserName = prop["public.ldap.msUserNameFormat"] == "userPrincipalName";
        var upnForUserNameLocal = prop["public.ldap.msUserNameFormat"] == "userPrincipalNameLocal";

        var dirUserList = new List<DirectoryUser>();
        // Runs once for each principal found. It skips non-user objects, principals missing the
        // attribute the chosen name format needs, and, depending on the settings, disabled,
        // non-Exchange or hidden accounts.
        void onPrincipalFound(AccountManagementReflection.UserPrincipalWrapper p)
        {
          if (p.DistinguishedName == null) return;
          if (string.Compare(p.StructuralObjectClass, "user", StringComparison.OrdinalIgnoreCase) != 0) return;

          // These two checks ensure the attribute used below for the user name is non-null before
          // ToLowerInvariant is called on it.
          if (p.SamAccountName == null && !upnForUserName && !upnForUserNameLocal) return;
          if (p.UserPrincipalNameMaybeEmpty == null && (upnForUserName || upnForUserNameLocal)) return;

          if (ldapEnabledOnly)
          {
            if (p.Enabled.HasValue)
            {
              if (!p.Enabled.Value) return;
            }
            else
            {
              // Do not exclude accounts if information cannot be retrieved
            }
          }

          if (ldapExchangeOnly)
          {
            // A principal with no MailNickname is dropped whenever exchangeOnly is on, regardless
            // of the visibility setting.
            if (p.MailNickname == null) return;
            if (ldapVisibleOnly)
            {
              if (p.ExchHideFromAddressLists.HasValue)
              {
                if (p.ExchHideFromAddressLists.Value) return;
              }
              else
              {
                // Do not exclude accounts if information cannot be retrieved
              }
            }
          }

          var info = new DirectoryUser();
          if (upnForUserName)
          {
            info.UserName = p.UserPrincipalNameMaybeEmpty.ToLowerInvariant();
          }
          else if (upnForUserNameLocal)
          {
            var msUserPrincipalName = p.UserPrincipalNameMaybeEmpty.ToLowerInvariant();
            var lastAtIndex = msUserPrincipalName.LastIndexOf('@');
            if (lastAtIndex != -1)
            {
              msUserPrincipalName = msUserPrincipalName.Substring(0, lastAtIndex);
            }
            info.UserName = msUserPrincipalName;
          }
          else
          {
            info.UserName = p.SamAccountName.ToLowerInvariant();
          }
          info.DistinguishedName = p.DistinguishedName;
          // The full name falls back from the display name to the sAMAccountName and then to the
          // UPN.
          info.FullName = p.DisplayName ?? p.SamAccountName ?? p.UserPrincipalNameMaybeEmpty;
          info.SmtpAddresses = BuildSmtpAddresses(p.EmailAddress, p.ProxyAddresses);

          // The first principal with a given user name wins. Later ones with the same lower-cased
          // name, such as equal local parts from two domains under userPrincipalNameLocal, are
          // dropped silently.
          if (dirUserList.FindIndex((DirectoryUser m) => m.UserName == info.UserName) == -1)
          {
            dirUserList.Add(info);
          }
        }

        if (ldapGroup != null)
        {
          // A set gathers member DNs across all groups, so a user in several listed groups is
          // looked up only once.
          var memberDNs = new HashSet<string>();
          // Group names are comma-separated. One unknown group aborts the whole import with
          // ADGroupNotFound instead of returning a partial list.
          foreach (var groupName in StringNormalizer.SafeSplit(ldapGroup, ','))
          {
            if (!ctx.GetUsersInGroupRecursive(AccountManagementReflection.IdentityKind.Name, groupName, memberDNs))
            {
              throw new ServerException(SR.ADGroupNotFound(groupName));
            }
          }
          foreach (string memberDN in memberDNs)
          {
            using (var principal = ctx.FindUserPrincipalByIdentity(AccountManagementReflection.IdentityKind.DistinguishedName, memberDN))
            {
              // A member DN that does not resolve to a user principal also aborts the import.
              if (principal == null)
              {
                throw new Exception("Active Directory user not found: " + memberDN);
              }
              onPrincipalFound(principal);
            }
          }
        }
        else
        {
          ctx.GetAllUsers(onPrincipalFound);
        }

        // The sort uses DirectoryUser's own default ordering.
        dirUserList.Sort();
        return dirUserList;
      }
    }
    catch (Exception ex)
    {
      Logger.Exception(nameof(ActiveDirectorySupport) + "." + nameof(GetUserList), ex);
      // Keeps the original stack trace, because ConvertException may return this same exception to
      // be thrown again.
      ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
      throw ConvertException(ex, prop);
    }
  }

  /// <summary>
  /// Returns every group visible to the context, with none of the filters GetUserList applies.
  /// </summary>
  public static DirectoryGroup[] GetGroups(PropertyBag prop, ProductType productType)
  {
    try
    {
      using (var ctx = CreatePrincipalContext(prop, productType))
      {
        return ctx.GetAllGroups();
      }
    }
    catch (Exception ex)
    {
      Logger.Exception(nameof(ActiveDirectorySupport) + "." + nameof(GetGroups), ex);
      ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
      throw ConvertException(ex, prop);
    }
  }

  /// <summary>
  /// Collects proxyAddresses entries whose prefix is "smtp:" in any case, lower-cased and
  /// deduplicated. An entry whose prefix is exactly upper-case "SMTP:" is inserted at the front.
  /// The mail attribute is appended last if it is not already present. Example: {"smtp:B@x",
  /// "SMTP:A@x", "X400:q"} with mail "a@x" gives {"a@x", "b@x"}. Returns null rather than an empty
  /// array when no address is found.
  /// </summary>
  private static string[] BuildSmtpAddresses(string dirMail, string[] dirProxyAddresses)
  {
    var list = new List<string>();
    if (dirProxyAddresses != null)
    {
      foreach (var dirSmtp in dirProxyAddresses)
      {
        if (dirSmtp.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
        {
          var smtpAddress = dirSmtp.Substring("smtp:".Length).ToLowerInvariant();
          if (!list.Contains(smtpAddress))
          {
            if (dirSmtp.StartsWith("SMTP:", StringComparison.Ordinal))
            {
              list.Insert(0, smtpAddress);
            }
            else
            {
              list.Add(smtpAddress);
            }
          }
        }
      }
    }
    if (dirMail != null)
    {
      // fix for empty proxyAddresses
      var smtpMail = dirMail.ToLowerInvariant();
      if (!list.Contains(smtpMail))
      {
        list.Add(smtpMail);
      }
    }
    if (list.Count > 0)
    {
      return list.ToArray();
    }
    return null;
  }

  /// <summary>
  /// Finds the user by DN and works out a UPN, inferring one when the attribute is empty. Without
  /// SSL it checks the password through the principal context. With SSL it binds directly over
  /// LDAPS. Returns false for an unknown user or a rejected password; other failures go through
  /// ConvertException.
  /// </summary>
  [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities")]
  public static bool ValidateCredentials(
    PropertyBag prop,
    string distinguishedName,
    string password,
    ProductType productType)
  {
    Logger.Info("Validating credentials of user with distinguished name '$'.", distinguishedName);

    string userPrincipalName;
    string connectedServerName;

    try
    {
      using (var ctx = CreatePrincipalContext(prop, productType))
      {
        using (var userPrincipal = ctx.FindUserPrincipalByIdentity(AccountManagementReflection.IdentityKind.DistinguishedName, distinguishedName))
        {
          if (userPrincipal == null)
          {
            Logger.Warn("Unable to find a user with this distinguished name.");
            return false;
          }

          userPrincipalName = userPrincipal.UserPrincipalNameMaybeEmpty;

          if (userPrincipalName == null)
          {
            Logger.Warn("The user principal name field is empty in Active Directory, trying to infer it from the distinguished name.");
            // Note: UserPrincipalName may be null, if UPN is not set or only in foreign domains,
            // an attempt to to infer it on our own.

            var domain = new StringBuilder();
            var componentList = userPrincipal.DistinguishedName.Split(',');
            foreach (var component in componentList)
            {
              if (component.Length > 3
               && string.Compare(component.Substring(0, 3), "DC=", StringComparison.OrdinalIgnoreCase) == 0)
              {
                if (domain.Length > 0)
                {
                  domain.Append('.');
                }
                domain.Append(component.Substring(3));
              }
            }
            userPrincipalName = userPrincipal.SamAccountName + "@" + domain.ToString();
            Logger.Info("Inferred user principal name '$'.", userPrincipalName);
          }
          else
          {
            Logger.Info("The user principal name of this user is '$'.", userPrincipalName);
          }
        }

        bool ssl = prop.ReadBoolean("public.ldap.ssl") ?? false;

        if (ssl)
        {
          // The connected server name is captured before the context is disposed. It is used after
          // the using block when public.ldap.server is unset.
          connectedServerName = ctx.ConnectedServer;
        }
        else
        {
          return ctx.ValidateCredentials(userPrincipalName, password, GetContextOptions(ssl));
        }
      }

      // 636 is passed to the parser as the default port.
      var serverAddress = ServerAddress.Parse(prop["public.ldap.server"] ?? connectedServerName, 636, ServerAddress.AddressFormat.Legacy);
      Logger.Info("Connecting to LDAP server $ port $.", serverAddress.Host, serverAddress.Port);

      using (var serverCon = new System.DirectoryServices.Protocols.LdapConnection(new System.DirectoryServices.Protocols.LdapDirectoryIdentifier(serverAddress.Host, serverAddress.Port, fullyQualifiedDnsHostName: true, connectionless: false)))
      {
        serverCon.AuthType = System.DirectoryServices.Protocols.AuthType.Negotiate;
        serverCon.SessionOptions.ProtocolVersion = 3;
        // LDAP v3 with Negotiate authentication over SSL; the connection exists only for this one
        // bind.
        serverCon.SessionOptions.SecureSocketLayer = true;

        try
        {
          // A successful bind means the password was accepted; the connection is then disposed
          // without any further request.
          serverCon.Bind(new System.Net.NetworkCredential(userPrincipalName, password));
        }
        catch (System.DirectoryServices.Protocols.LdapException lex)
        {
          if (lex.ErrorCode == 49)
          {
            // LDAP_INVALID_CREDENTIALS
            Logger.Warn("LDAP server returned error code LDAP_INVALID_CREDENTIALS.");
            return false;
          }
          else
          {
            throw;
          }
        }
        return true;
      }
    }
    catch (Exception ex)
    {
      Logger.Exception(nameof(ActiveDirectorySupport) + "." + nameof(ValidateCredentials), ex);
      ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
      throw ConvertException(ex, prop);
    }
  }

  /// <summary>
  /// Returns null when no user has the given SID; lookup errors go through ConvertException.
  /// </summary>
  public static string GetUserDistinguishedNameFromSid(PropertyBag prop, string sid, ProductType productType)
  {
    try
    {
      using (var ctx = CreatePrincipalContext(prop, productType))
      {
        using (var userPrincipal = ctx.FindUserPrincipalByIdentity(AccountManagementReflection.IdentityKind.Sid, sid))
        {
          if (userPrincipal != null)
          {
            return userPrincipal.DistinguishedName;
          }

          return null;
        }
      }
    }
    catch (Exception ex)
    {
      Logger.Exception(nameof(ActiveDirectorySupport) + "." + nameof(GetUserDistinguishedNameFromSid), ex);
      ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
      throw ConvertException(ex, prop);
    }
  }

  /// <summary>
  /// Takes its connection values as parameters rather than from a PropertyBag. It reads the default
  /// naming context from RootDSE and makes it the root folder, displayed as dotted names. It then
  /// adds a folder path for every organizationalUnit or container found anywhere beneath it.
  /// </summary>
  public static BrowseTreeNode GetBaseDNBrowseTree(ProductType productType, string serverName, bool ssl, string userName, string password)
  {
    try
    {
      if (productType == ProductType.ServiceProviderEdition && serverName == null)
      {
        throw new Exception("No server name has been specified for the connection to Active Directory.");
      }

      if (productType == ProductType.ServiceProviderEdition && userName == null)
      {
        throw new Exception("No user name has been specified for the connection to Active Directory.");
      }

      string adPathBase = "LDAP://";
      if (serverName != null)
      {
        adPathBase += serverName + "/";
      }

      var auth = GetAuthenticationTypes(ssl);

      Logger.Info("Retrieving the default naming context of $RootDSE...", adPathBase);

      string defaultNamingContext;
      using (var root = new DirectoryEntry(adPathBase + "RootDSE", userName, password, auth))
      {
        defaultNamingContext = (string)root.Properties["defaultNamingContext"].Value;
      }

      Logger.Info("The default naming context is $", defaultNamingContext);

      Logger.Info("Constructing a display name for the default naming context...");

      var displayText = new StringBuilder();
      // Example: "DC=corp,DC=example" is displayed as "corp.example".
      foreach (var component in SplitDistinguishedName(defaultNamingContext))
      {
        if (displayText.Length != 0)
        {
          displayText.Append('.');
        }
        var equalSignIndex = component.IndexOf('=');
        if (equalSignIndex != -1)
        {
          displayText.Append(component.Substring(equalSignIndex + 1));
        }
        else
        {
          displayText.Append(component);
        }
      }

      Logger.Info("The display name is $", displayText.ToString());

      var tree = new BrowseTreeNode();
      var rootNode = tree.CreateFolder(displayText.ToString());
      rootNode.Key = defaultNamingContext;

      using (var root = new DirectoryEntry(adPathBase + defaultNamingContext, userName, password, auth))
      {
        Logger.Info("Recursively searching for organizationalUnit or container objects...");

        string[] propertiesToLoad = new string[] { "ou", "cn", "distinguishedName" };
        using (DirectorySearcher ds = new DirectorySearcher(root, "(|(objectClass=organizationalUnit)(objectClass=container))", propertiesToLoad, SearchScope.Subtree))
        {
          string distinguishedName;
          string ou;
          string cn;
          using (SearchResultCollection results = ds.FindAll())
          foreach (SearchResult result in results)
          {
            distinguishedName = null;
            ou = null;
            cn = null;
            var pvc = result.Properties["distinguishedName"];
            // An attribute with zero values or with several values is treated as missing.
            if (pvc.Count == 1)
            {
              distinguishedName = pvc[0] as string;
            }
            pvc = result.Properties["ou"];
            if (pvc.Count == 1)
            {
              ou = pvc[0] as string;
            }
            pvc = result.Properties["cn"];
            if (pvc.Count == 1)
            {
              cn = pvc[0] as string;
            }

            Logger.Info("Found entry with DN = $, OU = $, CN = $", distinguishedName, ou, cn);

            // Only entries whose DN ends with "," followed by the naming context are added; the
            // others are logged and skipped.
            if (distinguishedName != null && distinguishedName.EndsWith("," + defaultNamingContext, StringComparison.Ordinal))
            {
              // Example: "OU=Sales,OU=Staff,DC=corp,DC=example" loses ",DC=corp,DC=example",
              // leaving "OU=Sales,OU=Staff". Reversed, that is Staff then Sales, so folders are
              // created from the root downward.
              var components = SplitDistinguishedName(distinguishedName.Substring(0, distinguishedName.Length - 1 - defaultNamingContext.Length));
              Array.Reverse(components);
              var node = rootNode;
              foreach (var component in components)
              {
                node = node.CreateFolder(component);
              }
              // The node's name is the raw component such as "OU=Sales", so the cn or ou value is
              // preferred for display.
              node.OverrideDisplayText = cn ?? ou ?? node.Name;
              node.Key = distinguishedName;
            }
            else
            {
              Logger.Warn("The distinguished name cannot be found or it doesn't end with the default naming context.");
            }
          }
        }
      }

      // Sorted by display text, ignoring case under the current culture.
      tree.Sort((a, b) => string.Compare(a.DisplayText, b.DisplayText, StringComparison.CurrentCultureIgnoreCase), sortFolders: true);

      return tree;
    }
    catch (Exception ex)
    {
      Logger.Exception(nameof(ActiveDirectorySupport) + "." + nameof(GetBaseDNBrowseTree), ex);
      ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
      throw ConvertException(ex, ssl);
    }
  }

  /// <summary>
  /// Splits on unescaped commas. A backslash and the character after it are copied together, so
  /// "CN=Doe\, Jane,DC=x" gives "CN=Doe\, Jane" and "DC=x", with the escape kept. Empty components
  /// between consecutive commas are dropped, and whitespace is not trimmed.
  /// </summary>
  private static string[] SplitDistinguishedName(string distinguishedName)
  {
    var list = new List<string>();
    var builder = new StringBuilder();
    int index = 0;
    while (index < distinguishedName.Length)
    {
      char c = distinguishedName[index];
      if (c == '\\')
      {
        builder.Append(c);
        index++;
        if (index < distinguishedName.Length)
        {
          builder.Append(distinguishedName[index]);
        }
      }
      else if (c == ',')
      {
        if (builder.Length != 0)
        {
          list.Add(builder.ToString());
          builder.Length = 0;
        }
      }
      else
      {
        builder.Append(c);
      }
      index++;
    }
    if (builder.Length != 0)
    {
      list.Add(builder.ToString());
      builder.Length = 0;
    }
    return list.ToArray();
  }

  #endregion

}
