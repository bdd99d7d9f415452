/*
 * Keeps one shared LDAP connection per distinct settings combination in a static dictionary.
 * AquireConnection reads the settings from the service on every call, reuses the matching
 * connection or creates and connects a new one, and wraps it. A timer periodically calls
 * FlushNotReferencedConnections, which removes entries whose connection has closed itself as idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common;
using RalviRio.Core.Licensing;
using RalviRio.Storage.DirectoryServices.DAL;
using RalviRio.Storage.StorageSoap.SystemSettings;
using RalviRioLanguage;

namespace RalviRio.Storage.DirectoryServices.LDAPGeneric
{
  internal sealed class LdapGenericConnectionManager
  {
    private static Dictionary<LdapGenericConnectionSettings, LdapGenericConnection> gResources = new Dictionary<LdapGenericConnectionSettings, LdapGenericConnection>();

    private static readonly MSTimer gCleanUpTimer =
      new MSTimer(FlushNotReferencedConnections, null, 30000);

    public static MSConnectionWrapper<LdapGenericConnection> AquireConnection(
      IRalviRioService svc, string overridenBindDN = null, string overridenPassword = null)
    {
      MSConnectionWrapper<LdapGenericConnection> wrapper = null;
      // Repeats the whole acquisition, settings included, until the wrapper reports Valid; an
      // exception from acquisition ends the loop.
      while (wrapper == null || !wrapper.Valid)
        wrapper = new MSConnectionWrapper<LdapGenericConnection>(AquireConnectionInternal(svc, overridenBindDN, overridenPassword));
      return wrapper;
    }

    private static LdapGenericConnection AquireConnectionInternal(
      IRalviRioService svc, string overridenBindDN, string overridenPassword)
    {
      var protocol = svc[SystemSettingsNames.DirectoryServicesLDAPProtocol];
      var serverName = svc[SystemSettingsNames.DirectoryServicesLDAPServerName];
      var ignoreSslPolicyErrors = svc[SystemSettingsNames.DirectoryServicesLDAPIgnoreSsl] == "1";
      var bindDN = overridenBindDN ?? svc[SystemSettingsNames.DirectoryServicesLDAPBindDN];
      // Overridden credentials form their own pool entry, since bind DN and password are part of
      // the key.
      var password = overridenPassword ?? svc.VerifyAndDecryptByMachineKey(svc[SystemSettingsNames.DirectoryServicesLDAPPassword]);
      var timeoutText = svc[SystemSettingsNames.DirectoryServicesLDAPTimeout];
      // The timeout text is whole seconds; a null parse result leaves no timeout, so sends use the
      // library's default.
      var timeoutValue = timeoutText.TryParseToInt32();
      TimeSpan? timeout;
      if (timeoutValue != null)
        timeout = new TimeSpan(0, 0, timeoutValue.Value);
      else
        timeout = null;
      var ldapSettings = new LdapGenericConnectionSettings(protocol, serverName, bindDN, password, ignoreSslPolicyErrors, timeout);

      LdapGenericConnection conn;
      // A quick lookup first. The second locked block repeats it because another thread may have
      // added the entry between the two locks.
      lock (gResources)
        if (gResources.TryGetValue(ldapSettings, out conn))
          return conn;

      lock(gResources)
      {
        if (gResources.TryGetValue(ldapSettings, out conn))
          return conn;

        // Checked only when creating a new entry. A null protocol is allowed and makes Connect use
        // plain LDAP on port 389.
        if (serverName == null || bindDN == null || password == null)
          throw new Exception(StringResources.LdapSettingsIncomplete);

        conn = new LdapGenericConnection(ldapSettings);
        // Connect runs while the dictionary lock is held, so other acquirers wait for it; if it
        // throws, nothing is stored.
        conn.Connect();
        gResources[ldapSettings] = conn;
        return conn;
      }
    }

    public static void FlushNotReferencedConnections(object obj)
    {
      try
      {
        lock (gResources)
        {
          KeyValuePair<LdapGenericConnectionSettings, LdapGenericConnection>[] disposed =
            gResources.Where(c => c.Value.DisposeIfUnreferenced()).ToArray();
          if (disposed.Length > 0)
          {
            foreach (var disposedConn in disposed)
              gResources.Remove(disposedConn.Key);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged here rather than thrown out of the timer callback.
        DebugLog.LogException("Exception in LdapGenericConnectionManager.FlushNotReferencedConnections:", ex);
      }
    }
  }
}
