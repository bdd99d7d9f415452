/*
 * The pool LdapGeneric takes its LDAP connections from (the namespaced
 * twin's LdapGenericConnectionManager does the same for its own connection class). One
 * LdapConnectionHolder per distinct set of settings; a holder nobody references is disposed by
 * a timer after its idle time (at once for a password check), and the next Bind makes a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using RalviRio.Storage.DirectoryServices;

/// <summary>The settings one pooled LDAP connection binds with (also the pool's key).</summary>
internal sealed class LdapSettings : IEquatable<LdapSettings>
{
    public LdapSettings(string protocol, string serverName, string bindDN, string password, bool ignoreSslPolicyErrors, TimeSpan? requestTimeout, bool isAuthRequest)
    {
        Protocol = protocol;
        ServerName = serverName;
        BindDN = bindDN;
        Password = password;
        IgnoreSslPolicyErrors = ignoreSslPolicyErrors;
        RequestTimeout = requestTimeout;
        IsAuthRequest = isAuthRequest;
    }

    public string Protocol { get; }
    public string ServerName { get; }
    public string BindDN { get; }
    public string Password { get; }
    public bool IgnoreSslPolicyErrors { get; }
    public TimeSpan? RequestTimeout { get; }
    public bool IsAuthRequest { get; }

    public bool Equals(LdapSettings other)
    {
        return other != null && Protocol == other.Protocol && ServerName == other.ServerName && BindDN == other.BindDN
            && Password == other.Password && IgnoreSslPolicyErrors == other.IgnoreSslPolicyErrors
            && RequestTimeout == other.RequestTimeout && IsAuthRequest == other.IsAuthRequest;
    }

    public override bool Equals(object obj) { return Equals(obj as LdapSettings); }

    public override int GetHashCode()
    {
        return (ServerName ?? "").GetHashCode() ^ (BindDN ?? "").GetHashCode() ^ (Protocol ?? "").GetHashCode();
    }
}

internal static class LdapConnectionPool
{
    static readonly Dictionary<LdapSettings, LdapConnectionHolder> _connections = new Dictionary<LdapSettings, LdapConnectionHolder>();
    static readonly Timer _cleanUpTimer = new Timer(FlushNotReferencedConnections, null, 30000, 30000);

    /// <summary>
    /// A handle on a bound connection for the public.ldap.generic.* settings; bindDN/password, when
    /// given, replace the configured account (a user's password check: isAuthRequest).
    /// </summary>
    public static LdapConnectionHandle Bind(PropertyBag prop, bool isAuthRequest, string bindDN, string password)
    {
        var settings = new LdapSettings(
            prop["public.ldap.generic.protocol"],
            prop["public.ldap.generic.server"],
            bindDN ?? prop["public.ldap.generic.userName"],
            password ?? prop.ReadPassword("public.ldap.generic.password"),
            prop.ReadBoolean("public.ldap.generic.ignoreSslPolicyErrors") ?? false,
            null,
            isAuthRequest);
        if (settings.ServerName == null || settings.BindDN == null || settings.Password == null)
        {
            throw new Exception(SR.LdapSettingsIncomplete);
        }

        while (true)
        {
            LdapConnectionHolder holder;
            bool created = false;
            lock (_connections)
            {
                if (!_connections.TryGetValue(settings, out holder) || holder.Disposed)
                {
                    holder = new LdapConnectionHolder(settings);
                    _connections[settings] = holder;
                    created = true;
                }
            }
            var handle = new LdapConnectionHandle(holder);
            if (!handle.Valid)
            {
                continue; // disposed in between: take a new one
            }
            if (created)
            {
                try
                {
                    holder.Rebind();
                }
                catch
                {
                    handle.Dispose();
                    lock (_connections)
                    {
                        _connections.Remove(settings);
                    }
                    throw;
                }
            }
            return handle;
        }
    }

    static void FlushNotReferencedConnections(object state)
    {
        try
        {
            lock (_connections)
            {
                foreach (var entry in _connections.Where(c => c.Value.TryDispose()).ToArray())
                {
                    _connections.Remove(entry.Key);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("LdapConnectionPool.FlushNotReferencedConnections", ex);
        }
    }
}
