/*
 * Holds audit settings, guards a lazily created archive store behind a named lock, and tracks user
 * sessions in one process-wide registry. Callers get the store through GetInstanceHandle, which
 * returns a lease that owns the lock handle, so each lease must be disposed. Freeze disposes the
 * store and keeps the lock handle until Thaw, and the next lease rebuilds the store through the
 * factory. SessionRegistry keeps sessions in a dictionary under its own monitor and drops idle
 * ones from a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalviRio;
using RalviRio.AccessLayer;
using RalviRio.Common;
using RalviRio.Common.Datatypes;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.DataStore.Database.Integra;
using RalviRio.DataStore.Search;
using RalviRio.DataStore.Stores;
using RalviRio.Server;
using RalviRio.Server.Mailings;
using Newtonsoft.Json;
using Rebex.Mime;

#region Audit configuration...

/// <summary>
/// Read-only once built: every setter is private and is set only in the constructor, though the
/// EnabledEventTypes array is stored as passed and is not copied.
/// </summary>
internal sealed class AuditConfiguration
{
    public AuditEventType[] EnabledEventTypes { get; private set; }

    public bool AdminPreviewBlocked { get; private set; }

    public RetentionPolicies RetentionPolicies { get; private set; }

    public bool GlobalLegalHoldEnabled { get; private set; }

    public bool PasswordPolicyEnabled { get; private set; }

    public AuditConfiguration(AuditEventType[] enabledEventTypes, bool adminPreviewBlocked, RetentionPolicies retentionPolicies, bool globalLegalHoldEnabled, bool passwordPolicyEnabled)
    {
        EnabledEventTypes = enabledEventTypes;
        AdminPreviewBlocked = adminPreviewBlocked;
        RetentionPolicies = retentionPolicies;
        GlobalLegalHoldEnabled = globalLegalHoldEnabled;
        PasswordPolicyEnabled = passwordPolicyEnabled;
    }
}
#endregion

#region StoreAccessor class...

internal sealed class StoreAccessor : IDisposable
{
    #region Fields...

    /// <summary>
    /// Acquired by GetInstanceHandle with the first flag false, and by Freeze and Dispose with it
    /// true, and it guards replacing or disposing _instance.
    /// </summary>
    private NamedLock _xlock = new NamedLock("RalviRioAccess", true);

    private Func<ArchiveFileGroupManager> _createInstance;
    /// <summary>
    /// Volatile because GetInstanceHandle reads it outside _instanceCreationLock in its
    /// double-checked creation.
    /// </summary>
    private volatile ArchiveFileGroupManager _instance;

    /// <summary>
    /// Set before Dispose waits on _xlock, so new callers are turned away by RequireNotDisposed
    /// rather than queueing.
    /// </summary>
    private volatile bool _isDisposed;

    private object _instanceCreationLock = new object();

    private object _externalAccessLockObj = new object();
    private bool _externalAccessIsLongRunning = false;
    /// <summary>
    /// A non-null value means the accessor is frozen, and the handle stays held until Thaw disposes
    /// it; both freeze fields change only under _externalAccessLockObj.
    /// </summary>
    private IDisposable _lockHandleWhenFrozen = null;
    #endregion

    #region Constructor...

    /// <summary>
    /// optionalInstance may be null, and then the first GetInstanceHandle builds the store with
    /// createInstance.
    /// </summary>
    public StoreAccessor(Func<ArchiveFileGroupManager> createInstance, ArchiveFileGroupManager optionalInstance)
    {
        if (createInstance == null)
        {
            throw new ArgumentNullException(nameof(createInstance));
        }

        this._createInstance = createInstance;
        this._instance = optionalInstance;
    }
    #endregion

    #region Dispose...

    public void Dispose()
    {
        Logger.Info("Disposing RalviRioAccess");

        _isDisposed = true;

        // Waits without a timeout, unlike the 15000 ms used by GetInstanceHandle and Freeze.
        using (_xlock.Acquire(true, Timeout.Infinite, false, false, "Dispose"))
        {
            // _instance is set to null before disposal so nothing picks up a store that is being
            // disposed.
            IDisposable t = _instance;
            _instance = null;

            if (t != null)
            {
                t.Dispose();
            }
        }

        Logger.Info("Disposed RalviRioAccess");
    }
    #endregion

    #region Implementation details...

    private void RequireNotDisposed()
    {
        if (_isDisposed)
        {
            throw new Exception("The server is currently stopping.");
        }
    }

    /// <summary>
    /// A short-running freeze does not throw here, so callers go on to the lock acquisition
    /// instead.
    /// </summary>
    private void RequireNoLongRunningExternalAccess()
    {
        lock (_externalAccessLockObj)
        {
            if (_lockHandleWhenFrozen != null && _externalAccessIsLongRunning)
            {
                throw new ServerUnavailableException("The store is being accessed by external software.");
            }
        }
    }
    #endregion

    #region Interactions with the rest of the program
    /// <summary>
    /// Checks disposal and a long-running freeze, takes _xlock for up to 15000 ms, then checks
    /// disposal again because Dispose may have run while this call waited. If the store is null it
    /// is created once under _instanceCreationLock; a second thread that also saw null finds it set
    /// inside the lock and reuses it.
    /// </summary>
    public InstanceLease GetInstanceHandle(string methodName)
    {
        this.RequireNotDisposed();
        this.RequireNoLongRunningExternalAccess();

        IDisposable rlockHandle = _xlock.Acquire(false, 15000, false, false, methodName);
        try
        {
            this.RequireNotDisposed();

            if (this._instance == null)
            {
                lock (_instanceCreationLock)
                {
                    if (_instance == null)
                    {
                        this._instance = this._createInstance();
                    }
                }
            }

            return new InstanceLease(rlockHandle, this._instance);   // _xlock is released by the lease...
        }
        catch
        {
            // Any failure, including one from the factory, releases the handle so the lock is not
            // kept with no lease to free it.
            rlockHandle.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Disposes the current store and keeps _xlock held until Thaw. isLongRunning decides whether
    /// later GetInstanceHandle calls throw ServerUnavailableException at once.
    /// </summary>
    public void Freeze(bool isLongRunning)
    {
        this.RequireNotDisposed();
        this.RequireNoLongRunningExternalAccess();

        IDisposable rlockHandle = _xlock.Acquire(true, 15000, true, false, "Freeze");
        try
        {
            this.RequireNotDisposed();

            IDisposable t = _instance;
            _instance = null;

            if (t != null)
            {
                t.Dispose();
            }
        }
        catch
        {
            rlockHandle.Dispose();
            throw;
        }

        // Reached only after the lock was acquired and the store released, so a failed Freeze
        // leaves no frozen state behind.
        lock (_externalAccessLockObj)
        {
            _externalAccessIsLongRunning = isLongRunning;
            _lockHandleWhenFrozen = rlockHandle;   // hold (= lock) _xlock in here...
        }
    }

    /// <summary>
    /// Does nothing when not frozen, so calling it twice is harmless.
    /// </summary>
    public void Thaw()
    {
        lock (_externalAccessLockObj)
        {
            if (_lockHandleWhenFrozen == null)
            {
                return;
            }

            _lockHandleWhenFrozen.Dispose();   // release _xlock in here...
            _externalAccessIsLongRunning = false;
            _lockHandleWhenFrozen = null;
        }
    }
    #endregion
}
#endregion

#region Session class & related...

internal sealed class UserSession
{
    public MSBinaryString SessionID { get; set; }

    public string AntiXsrfToken { get; set; }

    public DateTime CreatedUtc { get; set; }

    public DateTime LastAccessUtc { get; set; }

    /// <summary>
    /// When true, the session is skipped by the timer expiry and by
    /// UnregisterUserSessionsExceptThis.
    /// </summary>
    public volatile bool DontExpire;

    public string ClientCulture { get; set; }

    public string ClientUICulture { get; set; }

    public string UserAgent { get; set; }

    public string MachineName { get; set; }

    public string IPAddress { get; set; }

    public string UserName { get; set; }

    public long UserInfoVersion { get; set; }

    public string UserFullName { get; set; }

    public bool UserIsAdmin { get; set; }

    public UserRights2 UserRights { get; set; }

    public bool MfaCodeRequired { get; set; }

    public UserSession()
    {
        CreatedUtc = DateTime.UtcNow;
    }

    public void Touch()
    {
        LastAccessUtc = DateTime.UtcNow;
    }
}

/// <summary>
/// One shared instance, since the constructor is private, and every dictionary access happens under
/// lock(this).
/// </summary>
internal sealed class SessionRegistry
{
    public static SessionRegistry Global = new();

    private Dictionary<MSBinaryString, UserSession> dict;

    private Timer maintenanceTimer;

    private SessionRegistry()
    {
        dict = new Dictionary<MSBinaryString, UserSession>();
        // First runs 60 s after creation and then every 60 s.
        maintenanceTimer = new Timer(this.MaintenanceTimerCallback, null, 60000, 60000);
    }

    public void RegisterSession(UserSession session)
    {
        lock (this)
        {
            session.Touch();
            // The indexer replaces any session already stored under the same ID.
            dict[session.SessionID] = session;
        }
    }

    public void UnregisterSession(MSBinaryString sessionID)
    {
        lock (this)
        {
            dict.Remove(sessionID);
        }
    }

    public UserSession FindSession(MSBinaryString sessionID)
    {
        lock (this)
        {
            UserSession session;
            if (dict.TryGetValue(sessionID, out session))
            {
                return session;
            }

            return null;
        }
    }

    /// <summary>
    /// Removes sessions idle longer than MSConstants.SessionExpirationInMinutes unless DontExpire
    /// is set; with a value of 20, a session last touched 21 minutes ago is removed. IDs are
    /// gathered first because removing entries while enumerating dict.Values throws.
    /// </summary>
    private void MaintenanceTimerCallback(object ignored)
    {
        lock (this)
        {
            DateTime limit = DateTime.UtcNow.AddMinutes(-MSConstants.SessionExpirationInMinutes);
            List<MSBinaryString> kill = new();
            foreach (UserSession session in dict.Values)
            {
                if (session.LastAccessUtc < limit && !session.DontExpire)
                {
                    kill.Add(session.SessionID);
                }
            }

            foreach (MSBinaryString k in kill)
            {
                dict.Remove(k);
            }
        }
    }

    public ActiveSession[] CreateActiveSessionList()
    {
        lock (this)
        {
            List<ActiveSession> listing = new();
            foreach (UserSession session in dict.Values)
            {
                ActiveSession info = new();

                info.CreatedUtc = session.CreatedUtc;
                info.LastAccessTimeUtc = session.LastAccessUtc;
                info.UserName = session.UserName;
                info.IPAddress = session.IPAddress;
                info.UserAgent = session.UserAgent;
                info.MachineName = session.MachineName;

                listing.Add(info);
            }

            return listing.ToArray();
        }
    }

    /// <summary>
    /// Counts distinct user, IP, agent and machine combinations: two sessions that match on all
    /// four count as 1, and a different IP makes 2. A null field joins as an empty string.
    /// </summary>
    public int GetLoggedOnUserCount()
    {
        lock (this)
        {
            List<string> userIDList = new();

            foreach (UserSession session in dict.Values)
            {
                string uid = session.UserName + "|" + session.IPAddress + "|" + session.UserAgent + "|" + session.MachineName;
                if (!userIDList.Contains(uid))
                {
                    userIDList.Add(uid);
                }
            }

            return userIDList.Count;
        }
    }

    /// <summary>
    /// Also throws on an empty name. The name match ignores case, the current session and
    /// DontExpire sessions are kept, and the monitor is released before removal because
    /// UnregisterSession takes it again for each ID.
    /// </summary>
    public void UnregisterUserSessionsExceptThis(string userName, MSBinaryString currentSessionID)
    {
        if (string.IsNullOrEmpty(userName))
        {
            throw new ArgumentNullException(nameof(userName));
        }

        List<MSBinaryString> sessionIDsToRemove;
        lock (this)
        {
            sessionIDsToRemove = dict.Values
                                .Where(session => string.Equals(session.UserName, userName, StringComparison.InvariantCultureIgnoreCase))
                                .Where(session => !session.SessionID.Equals(currentSessionID))
                                .Where(session => session.DontExpire == false)
                                .Select(session => session.SessionID).ToList();
        }

        foreach (MSBinaryString sessionID in sessionIDsToRemove)
        {
            UnregisterSession(sessionID);
        }
    }
}
#endregion
