/*
 * Implements the server side of profile management calls. Each call checks its arguments,
 * authorizes the caller through RPCContext.AuthorizeUser, opens a ServerInstanceScope from
 * GetInstance and leaves the data work to scope.Instance. Calls that change profiles then notify
 * the worker manager in ujm and write an audit event when IsAuditEventEnabled allows it. Non-admin
 * callers are limited to their own profiles by AssertAccessToProfileOwner or by the same owner and
 * type checks written inline. Profile runs are serialized through ujr, which maps a profile ID to
 * a random token and its last refresh time; entries not refreshed within 60 seconds are dropped by
 * CleanupLockedProfiles.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Connectors.AutoConfig;
using RalviRio.Core;

namespace RalviRio.ServiceFoundation
{
  public sealed partial class RalviRioServiceFoundation : IDisposable, IRDPS<RPCContext>, IExtensionExecution
  {
    // Methods

    string IRDPS<RPCContext>.__n9fb4cb6411a244b5a598ef9d(RPCContext a)
    {
      // Authorization runs before the instance scope is opened, so an unauthorized caller never
      // reaches the server instance.
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.PulseService));
      // The scope is disposed when the using block ends, including when the method returns from
      // inside the block.
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(69923)))
      {
        return scope.Instance.Pulse();
      }
    }

    private void WorkerManagerNotifyConfigChange()
    {
      // The field is copied to a local, so the null check and the call below use the same
      // reference.
      RalviRio.ServiceFoundation.ServerWorker.ServerWorkerManager workerManager = ujm;
      if (workerManager != null)
      {
        workerManager.NotifyConfigChange();
      }
    }

    #region IRDPS Members

    /// <summary>
    ///   Creates a plugin execution profile.
    /// </summary>
    /// <param name="owner">The name of the account owning the profile.</param>
    /// <param name="name">The profile name.</param>
    /// <param name="type">The profile type.</param>
    /// <param name="connector">The name of the connector used.</param>
    /// <param name="properties">The profile properties.</param>
    /// <param name="remoteUsername">The remote user name.</param>
    /// <returns>The ID of the new profile.</returns>
    long IRDPS<RPCContext>.__ne3d54d11b2071f6cbe6d8958(RPCContext a, string owner, char type, string connector, ref string name,
      PropertySet properties, string remoteUsername)
    {
      // All argument checks come before authorization and storage access, so a malformed request
      // fails with an argument error and never touches the server instance.
      Verify.Argument(owner, StringTable.Get(6140));
      Verify.ProfileType(type, StringTable.Get(6537));
      Verify.String(connector, StringTable.Get(145780));
      Verify.String(name, StringTable.Get(6446));

      if (properties == null)
      {
        throw new ArgumentNullException(StringTable.Get(37668));
      }

      // This checks the general privilege. AssertAccessToProfileOwner then limits non-admins to
      // their own profiles and to types their rights allow, and it also checks the remote user
      // name.
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileCreate));

      AssertAccessToProfileOwner(a, owner, type, remoteUsername);

      long result;
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68037)))
      {
        // name is passed by ref, so the instance may change it; the value after this call is the
        // one the audit record and the caller receive.
        result = scope.Instance.CreateProfile(owner, type, connector, ref name, properties, remoteUsername);
      }

      // This runs only after the scope is disposed and the create succeeded; an exception above
      // skips both the notification and the audit event.
      this.WorkerManagerNotifyConfigChange();

      if (IsAuditEventEnabled(a, AuditEventType.ProfileAdd))
      {
        // The audit payload is a flat array of label and value pairs, each label taken from
        // StringTable.
        WriteAuditEvent(a, AuditEventType.ProfileAdd, new object[] {
          StringTable.Get(92677), result,
          StringTable.Get(92660), name,
          StringTable.Get(92690), type,
          StringTable.Get(145793), connector,
          StringTable.Get(145818), owner
          });
      }

      return result;
    }

    /// <summary>
    ///   Deletes a plugin execution profile.
    /// </summary>
    /// <param name="profileId">The ID of the profile to delete.</param>
    void IRDPS<RPCContext>.__nb0d8de158fc870d470bef83c(RPCContext a, long profileId)
    {
      // Only the general delete privilege can be checked before loading. The ownership check needs
      // the stored owner and type, so it runs after the lookup.
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileDelete));

      ProfileInfo profileInfo;
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68083)))
      {
        ProfileInfoCollection profiles = scope.Instance.SelectProfiles(profileId, null, null);
        // No match and several matches raise the same error, so an unknown ID fails before
        // anything is deleted.
        if (profiles.Count != 1)
        {
          throw new Exception(StringTable.Get(78285));
        }

        profileInfo = profiles[0];
        // Passing null as the remote user name skips the automatic user name check in
        // AssertAccessToProfileOwner.
        AssertAccessToProfileOwner(a, profileInfo.Owner, profileInfo.Type, null);

        scope.Instance.DeleteProfile(profileId);
      }

      // profileInfo was read before the deletion, so the audit event can still report the deleted
      // profile's name, type and owner.
      this.WorkerManagerNotifyConfigChange();

      if (IsAuditEventEnabled(a, AuditEventType.ProfileDelete))
      {
        WriteAuditEvent(a, AuditEventType.ProfileDelete, new object[] {
          StringTable.Get(92677), profileId,
          StringTable.Get(92660), profileInfo.Name,
          StringTable.Get(92690), profileInfo.Type,
          StringTable.Get(145818), profileInfo.Owner
          });
      }
    }

    ProfileSummaryCollection IRDPS<RPCContext>.__ne716e5e094dfcefd43060f1f(RPCContext a)
    {
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileList));

      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68167)))
      {
        // Returns summaries of every profile; apart from the PU.ProfileList check there is no
        // filtering by owner.
        return scope.Instance.SelectProfileSummaries();
      }
    }

    /// <summary>
    ///   Selects all configured plugin execution profiles of a user.
    /// </summary>
    /// <param name="owner">The name of the account owning the profiles.</param>
    /// <param name="type">The profile type.</param>
    /// <returns>A collection of <see cref="ProfileInfo" /> objects specifing configuration information.</returns>
    ProfileInfoCollection IRDPS<RPCContext>.__na5408aa3c66a560ec9a1d9e9(RPCContext a, string owner, char? type)
    {
      // owner may be null, which selects the profiles of every owner.
      Verify.ArgumentOptional(owner, StringTable.Get(6140));
      if (type != null)
      {
        Verify.ProfileType(type.Value, StringTable.Get(6537));
      }

      if (owner == null)
      {
        a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileList));
      }
      else
      {
        // With an owner given, the caller must pass the list check and be that owner. Names are
        // compared case-insensitively with the invariant culture, so a caller named user1 may ask
        // for owner USER1.
        a.AuthorizeUser(new Predicate<IUserPrivileges>(user =>
          PU.ProfileList(user) && string.Compare(user.Name, owner, StringComparison.InvariantCultureIgnoreCase) == 0));
      }

      if (type != null)
      {
        switch (type)
        {
          case 'I':
          case 'B':
            a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ArchiveAsUserProfileType));
            break;
          case 'E':
            a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ExtractAllofProfileType));
            break;
          default:
            throw new Exception(StringTable.Get(145839));
        }
      }
      else
      {
        // Without a type filter, the caller still needs the PU.ArchiveAsUserProfileType check.
        a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ArchiveAsUserProfileType));
      }

      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68104)))
      {
        // A null ID makes the instance select by owner and type instead of one profile.
        return scope.Instance.SelectProfiles(null, owner, type);
      }
    }

    /// <summary>
    ///   Selects the status of each configured profile matching the specified owner and profile types. Returns a fixed
    ///   length array.
    /// </summary>
    ProfileStatusInfo[] IRDPS<RPCContext>.__nad18733aadbbdc6a01302838(RPCContext a, string user, char[] typeFilter)
    {
      Verify.ArgumentOptional(user, StringTable.Get(6140));
      // A null filter and an empty filter raise different exceptions with the same parameter name.
      if (typeFilter == null)
      {
        throw new ArgumentNullException(StringTable.Get(145860));
      }

      if (typeFilter.Length == 0)
      {
        throw new ArgumentOutOfRangeException(StringTable.Get(145860));
      }

      foreach (char c in typeFilter)
      {
        Verify.ProfileType(c, StringTable.Get(145860));
      }

      if (user == null)
      {
        a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileList));
      }
      else
      {
        a.AuthorizeUser(new Predicate<IUserPrivileges>(user2 =>
          PU.ProfileList(user2) && string.Compare(user2.Name, user, StringComparison.InvariantCultureIgnoreCase) == 0));
      }

      // Every type in the filter must be authorized, and one unauthorized or unknown type fails
      // the whole call. For example {'I','E'} needs both the archive and the extraction check.
      foreach (char c2 in typeFilter)
      {
        if (c2 == 'I' || c2 == 'B')
        {
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ArchiveAccessRight));
          continue;
        }

        if (c2 == 'E')
        {
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ExtractionAccessRight));
          continue;
        }

        throw new Exception(StringTable.Get(145839));
      }

      ProfileStatusInfo[] array;
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68121)))
      {
        array = scope.Instance.SelectProfileStatus(user, typeFilter);
      }

      // ujm may be null; the run registrations below are then the only source of running state.
      if (ujm != null)
      {
        ujm.ApplyRunningState(array);
      }

      // Stale registrations are purged under the same lock before marking, so a profile whose last
      // refresh is older than 60 seconds is not reported as running.
      lock (ujr)
      {
        CleanupLockedProfiles();
        foreach (ProfileStatusInfo status in array)
        {
          if (ujr.ContainsKey(status.ProfileID))
          {
            // This only sets IsRunning to true and never clears a flag already set by
            // ApplyRunningState.
            status.IsRunning = true;
          }
        }
      }

      return array;
    }

    /// <summary>
    /// Extension path with no RPCContext, so no authorization runs here. It returns only profiles
    /// of type 'A', optionally limited to one ID.
    /// </summary>
    ProfileInfoCollection IExtensionExecution.__n37a87b79821e65539515ecd6(long? limitByProfileId)
    {
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(145869)))
      {
        ProfileInfoCollection profiles = scope.Instance.SelectProfiles(limitByProfileId, null, null);
        // RemoveAll filters the collection in place before it is returned.
        profiles.RemoveAll(_ => _.Type != 'A');
        return profiles;
      }
    }

    /// <summary>
    ///   Retrieves the properties of a plugin execution profile.
    /// </summary>
    /// <param name="profileId">The ID of the profile.</param>
    /// <returns>A <see cref="ProfileInfo" /> object specifing configuration information.</returns>
    ProfileInfo IRDPS<RPCContext>.__n5ab60b6b3b25cb175af07fe5(RPCContext a, long profileId)
    {
      ProfileInfo profileInfo;

      // The general privilege is checked before loading. The per-profile check needs the loaded
      // data, so it runs after the scope closes.
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileModify));
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68146)))
      {
        ProfileInfoCollection profiles = scope.Instance.SelectProfiles(profileId, null, null);
        if (profiles.Count != 1)
        {
          throw new Exception(StringTable.Get(78285));
        }

        profileInfo = profiles[0];
      }

      // The lambda captures the loaded profile; the profile is returned only if this check passes.
      a.AuthorizeUser(new Predicate<IUserPrivileges>(user => PU.CanAccessProfile(user, profileInfo)));

      return profileInfo;
    }

    /// <summary>
    ///   Updates a plugin execution profile.
    /// </summary>
    /// <param name="profileId">The ID of the profile to modify.</param>
    /// <param name="properties">The profile properties to change.</param>
    /// <param name="remoteUsername">The remote user name.</param>
    void IRDPS<RPCContext>.__n48a6e6beb1fd1dd1f68e8970(RPCContext a, long profileId, PropertySet properties, string remoteUsername)
    {
      if (properties == null)
      {
        throw new ArgumentNullException(StringTable.Get(37668));
      }

      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileModify));

      ProfileInfo profileInfo;
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68184)))
      {
        ProfileInfoCollection profiles = scope.Instance.SelectProfiles(profileId, null, null);
        if (profiles.Count != 1)
        {
          throw new Exception(StringTable.Get(78285));
        }

        profileInfo = profiles[0];
        // Ownership is checked against the stored owner and type, not against anything in
        // properties, and the remote user name is checked as well.
        AssertAccessToProfileOwner(a, profileInfo.Owner, profileInfo.Type, remoteUsername);

        scope.Instance.UpdateProfile(profileId, properties, remoteUsername);
      }

      this.WorkerManagerNotifyConfigChange();

      if (IsAuditEventEnabled(a, AuditEventType.ProfileUpdate))
      {
        // The audit record carries the name and type read before the update.
        WriteAuditEvent(a, AuditEventType.ProfileUpdate, new object[] {
          StringTable.Get(92677), profileId,
          StringTable.Get(92660), profileInfo.Name,
          StringTable.Get(92690), profileInfo.Type,
          StringTable.Get(145818), profileInfo.Owner
          });
      }
    }

    /// <summary>
    ///   Changes the name of a plugin execution profile.
    /// </summary>
    /// <param name="profileId">The ID of the profile to modify.</param>
    /// <param name="name">The new name of the profile.</param>
    void IRDPS<RPCContext>.__n92b969586de457656dfe07b5(RPCContext a, long profileId, ref string name)
    {
      // The new name is validated before authorization.
      Verify.String(name, StringTable.Get(6446));
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileRename));

      ProfileInfo profileInfo;
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68205)))
      {
        ProfileInfoCollection profiles = scope.Instance.SelectProfiles(profileId, null, null);
        if (profiles.Count != 1)
        {
          throw new Exception(StringTable.Get(78285));
        }

        profileInfo = profiles[0];
        AssertAccessToProfileOwner(a, profileInfo.Owner, profileInfo.Type, null);

        // name is passed by ref, so the instance may adjust it. The audit record then logs the
        // stored old name next to the final new name.
        scope.Instance.RenameProfile(profileId, ref name);
      }

      this.WorkerManagerNotifyConfigChange();

      if (IsAuditEventEnabled(a, AuditEventType.ProfileRename))
      {
        WriteAuditEvent(a, AuditEventType.ProfileRename, new object[] {
          StringTable.Get(92677), profileId,
          StringTable.Get(92660), profileInfo.Name,
          StringTable.Get(145918), name,
          StringTable.Get(92690), profileInfo.Type,
          StringTable.Get(145818), profileInfo.Owner
          });
      }
    }

    /// <summary>
    ///   Changes the owner of a plugin execution profile to another user.
    /// </summary>
    /// <param name="profileId">The ID of the profile to modify.</param>
    /// <param name="toUser">The new owner user name.</param>
    void IRDPS<RPCContext>.__n75594be3c50152a572cae66f(RPCContext a, long profileId, string toUser)
    {
      // toUser is validated with the same parameter name as an owner.
      Verify.Argument(toUser, StringTable.Get(6140));
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileChangeUserName));

      ProfileInfo profileInfo;
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68054)))
      {
        ProfileInfoCollection profiles = scope.Instance.SelectProfiles(profileId, null, null);
        if (profiles.Count != 1)
        {
          throw new Exception(StringTable.Get(78285));
        }

        // The previous owner is kept so the audit event can record both the old and the new owner.
        profileInfo = profiles[0];
        AssertAccessToProfileOwner(a, profileInfo.Owner, profileInfo.Type, null);
        scope.Instance.ChangeProfileOwner(profileId, toUser);
      }

      this.WorkerManagerNotifyConfigChange();

      if (IsAuditEventEnabled(a, AuditEventType.ProfileChangeUserName))
      {
        WriteAuditEvent(a, AuditEventType.ProfileChangeUserName, new object[] {
          StringTable.Get(92677), profileId,
          StringTable.Get(92660), profileInfo.Name,
          StringTable.Get(92690), profileInfo.Type,
          StringTable.Get(145818), profileInfo.Owner,
          StringTable.Get(145939), toUser
          });
      }
    }

    /// <summary>
    ///   Runs a profile that is not stored on the server side.
    /// </summary>
    /// <param name="owner">The name of the account owning the profile.</param>
    /// <param name="type">The profile type.</param>
    /// <param name="connector">The name of the connector used.</param>
    /// <param name="properties">The profile properties.</param>
    /// <param name="hide">Whether the execution is hidden.</param>
    void IRDPS<RPCContext>.__ncb71b1b55b61fbfb5c0a6918(RPCContext a, string owner, char type, string connector, PropertySet properties,
      bool hide)
    {
      Verify.Argument(owner, StringTable.Get(6140));
      Verify.ProfileType(type, StringTable.Get(6537));
      Verify.String(connector, StringTable.Get(145780));

      if (properties == null)
      {
        throw new ArgumentNullException(StringTable.Get(37668));
      }

      // Running an unsaved profile requires the modify privilege together with the owner and type
      // check.
      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileModify));

      AssertAccessToProfileOwner(a, owner, type, null);

      // The spec manager is bound to this service, the caller's remote info and session ID, and
      // ujq.
      RemotingServerPluginSpecManager r = new RemotingServerPluginSpecManager(
        ServerApiFactory.Create(this, a.RemoteInfo, a.Session.SessionID), ujq);

      // The profile exists only in memory; it is never stored and has no ID.
      ProfileInfo profileInfo = new ProfileInfo();
      profileInfo.Owner = owner;
      profileInfo.Type = type;
      profileInfo.Connector = connector;
      profileInfo.Properties = properties;

      {
        var wa = LegacyWorkflow.CreateExecutable(r, profileInfo);
        // Server-side execution is set to the default before RunOnServerSide is read, so the check
        // below reflects that default.
        wa.ServerSideExecution = ProfileVirtualization.DefaultServerSideExecution();

        wa.Hidden = hide;
        // A profile that will not run on the server fails here, before Prepare is called.
        if (!wa.RunOnServerSide) { throw new Exception(StringTable.Get(145972)); }

        wa.Prepare();
        // Only loop executables are started. Any other kind of executable has already been
        // prepared at this point and is then rejected with an exception.
        if (wa is LegacyWorkflowLoopExecutable) { ((LegacyWorkflowLoopExecutable) wa).__n81f100c8107a0350b7c37d2c(); }
        else { throw new Exception(StringTable.Get(146041)); }
      }
    }

    /// <summary>
    ///   Prepares a profile that is not stored on the server side and returns its folder tree.
    /// </summary>
    /// <param name="owner">The name of the account owning the profile.</param>
    /// <param name="type">The profile type.</param>
    /// <param name="connector">The name of the connector used.</param>
    /// <param name="properties">The profile properties.</param>
    /// <param name="hide">Whether the execution is hidden.</param>
    GenericFolder IRDPS<RPCContext>.__ncf585f88791616b832a781c7(RPCContext a, string owner, char type, string connector,
      PropertySet properties, bool hide)
    {
      Verify.Argument(owner, StringTable.Get(6140));
      Verify.ProfileType(type, StringTable.Get(6537));
      Verify.String(connector, StringTable.Get(145780));

      if (properties == null)
      {
        throw new ArgumentNullException(StringTable.Get(37668));
      }

      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileModify));

      AssertAccessToProfileOwner(a, owner, type, null);

      RemotingServerPluginSpecManager r = new RemotingServerPluginSpecManager(
        ServerApiFactory.Create(this, a.RemoteInfo, a.Session.SessionID), ujq);

      ProfileInfo profileInfo = new ProfileInfo();
      profileInfo.Owner = owner;
      profileInfo.Type = type;
      profileInfo.Connector = connector;
      profileInfo.Properties = properties;

      // The executable is used as a GenericFolderEnumeration so that its folder tree can be read
      // after Prepare.
      var wa = LegacyWorkflow.CreateExecutable(r, profileInfo) as GenericFolderEnumeration;
      wa.ServerSideExecution = ProfileVirtualization.DefaultServerSideExecution();

      wa.Hidden = hide;
      if (!wa.RunOnServerSide) { throw new Exception(StringTable.Get(145972)); }

      wa.Prepare();
      GenericFolder rootGenericFolder = wa.GetRootGenericFolder(false);
      // Folder keys are replaced with new GUID strings before the tree is returned, so the keys
      // differ on every call.
      RenameGenericFolderKeys(rootGenericFolder);
      return rootGenericFolder;
    }

    /// <summary>
    ///   Looks up the automatic configuration for the specified address.
    /// </summary>
    AutoConfigLookupResult IRDPS<RPCContext>.__n42544a08531208e25c92e810(RPCContext a, string name)
    {
      // The address is validated before any authorization.
      Verify.Address(name, StringTable.Get(146094));

      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileModify));

      // The caller's own user name and type 'I' are passed, so a non-admin needs the archive right
      // to look up mail server settings.
      AssertAccessToProfileOwner(a, a.Session.UserName, 'I', null);

      // The lookup depends only on the address; the server instance is not opened.
      return ThunderbirdAutoConfig.Lookup(name);
    }

    /// <summary>
    ///   Determines profile settings from the automatic configuration of the specified address.
    /// </summary>
    AutoConfigProfileResult IRDPS<RPCContext>.__na4ba1d5559be76ad20392aee(RPCContext a, string displayName, string address, string serverName,
      string password, bool imap, bool tls)
    {
      Verify.Argument(displayName, StringTable.Get(7590));
      Verify.Address(address, StringTable.Get(146094));
      Verify.Property(password, StringTable.Get(6627));

      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ProfileModify));

      // displayName is checked as the profile owner, so a non-admin must pass their own user name
      // here.
      AssertAccessToProfileOwner(a, displayName, 'I', null);

      // The server name, password and flags go to the wizard unchanged, together with a spec
      // manager for the calling session.
      return ProfileWizard
          .UpdateThunderbirdAutoConfig(
            new RemotingServerPluginSpecManager(ServerApiFactory.Create(this, a.RemoteInfo, a.Session.SessionID), ujq),
            displayName, address, serverName, password, imap, tls);
    }

    /// <summary>
    /// Registers the execution of a profile and returns a token identifying the registration.
    /// </summary>
    /// <returns>The token required to refresh or release the registration.</returns>
    MSBinaryString IRDPS<RPCContext>.__n9993dfd8423c77cc27e542a9(RPCContext a, long profileId)
    {
      // The profile is loaded before any authorization, so an unknown ID fails with the not-found
      // error even for a caller without rights.
      ProfileInfo profileInfo;
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(68338)))
      {
        ProfileInfoCollection profiles = scope.Instance.SelectProfiles(profileId, null, null);
        if (profiles.Count != 1)
        {
          throw new Exception(StringTable.Get(78285));
        }

        profileInfo = profiles[0];
      }

      a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ForceProfileExecution));

      // Admins skip the owner and type checks. Others must own the profile, and any type other
      // than I, B or E is refused.
      if (!a.Session.UserIsAdmin)
      {
        if (string.Compare(profileInfo.Owner, a.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
          throw new ServerAccessDeniedException(StringTable.Get(65626));
        }

        if (profileInfo.Type == 'I' || profileInfo.Type == 'B')
        {
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ArchiveAccessRight));
        }
        else if (profileInfo.Type == 'E')
        {
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ExtractionAccessRight));
        }
        else
        {
          throw new ServerAccessDeniedException(StringTable.Get(65626));
        }
      }

      // The check and the insert happen under one lock, so two concurrent registrations for the
      // same profile cannot both succeed.
      lock (ujr)
      {
        // Expired entries are removed first, so a registration abandoned for more than 60 seconds
        // no longer blocks a new one.
        CleanupLockedProfiles();
        if (ujr.ContainsKey(profileId))
        {
          throw new Exception(StringTable.Get(146111));
        }

        // The token is the 16 bytes of a new GUID; the caller must pass it back to refresh or
        // release the registration.
        MSBinaryString output = new MSBinaryString(Guid.NewGuid().ToByteArray());
        // The UTC time stored here is what CleanupLockedProfiles compares against.
        ujr[profileId] =
          new KeyValuePair<MSBinaryString, DateTime>(output, DateTime.UtcNow);
        return output;
      }
    }

    /// <summary>
    /// Refreshes a previously registered execution of a profile.
    /// </summary>
    /// <remarks>
    /// Registrations that are not refreshed are released by the server after 60 seconds.
    /// </remarks>
    void IRDPS<RPCContext>.__nb9adf1aeb3d90ecbddbdfc82(RPCContext a, long profileId, MSBinaryString requestToken)
    {
      // No authorization runs here; the only requirement is the matching token.
      lock (ujr)
      {
        KeyValuePair<MSBinaryString, DateTime> existingToken;
        // A missing entry and a wrong token raise the same error, so a caller whose entry has
        // expired must register again. On success the timestamp is reset to now, which gives
        // another 60 seconds.
        if (!ujr.TryGetValue(profileId, out existingToken) || !existingToken.Key.Equals(requestToken))
        {
          throw new Exception(StringTable.Get(146160));
        }

        // Acknowlegde...
        ujr[profileId] =
          new KeyValuePair<MSBinaryString, DateTime>(requestToken, DateTime.UtcNow);
      }
    }

    /// <summary>
    /// Releases a previously acquired execution status lock for a profile.
    /// </summary>
    void IRDPS<RPCContext>.__nfd5a0fd66d5b35b61b6be155(RPCContext a, long profileId, MSBinaryString requestToken)
    {
      lock (ujr)
      {
        KeyValuePair<MSBinaryString, DateTime> existingToken;
        // Release needs the same token as the registration. A matching entry is removed, so a
        // second release with the same token fails.
        if (!ujr.TryGetValue(profileId, out existingToken) || !existingToken.Key.Equals(requestToken))
        {
          throw new Exception(StringTable.Get(146160));
        }

        // Release
        ujr.Remove(profileId);
      }
    }

    /// <summary>
    ///   Stores the result of a worker run.
    /// </summary>
    void IRDPS<RPCContext>.__n42807c47a1e815a5f32b3068(RPCContext a, long? profileId, string user, char type, int processId,
      DateTime startTime, DateTime relatedDataTimestamp, string processShortName, int sessionId, WorkerReport resultAndReport)
    {
      // A result is tied to a profile ID or to a user name, not both. Supplying both is rejected,
      // while supplying neither passes.
      if (profileId != null && user != null)
      {
        throw new ArgumentOutOfRangeException(StringTable.Get(146217));
      }

      Verify.ProfileType(type, StringTable.Get(6537));
      switch (type)
      {
        case 'I':
        case 'B':
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ResultsImportRight));
          break;
        case 'E':
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ResultsExportRight));
          break;
        default:
          throw new ServerAccessDeniedException();
      }

      using (ServerInstanceScope scope = GetInstance(StringTable.Get(69606)))
      {
        // Only non-admins reporting with a profile ID are checked against the stored profile; a
        // result reported by user name skips this lookup.
        if (!a.Session.UserIsAdmin && profileId != null)
        {
          ProfileInfoCollection profiles = scope.Instance.SelectProfiles(profileId, null, null);
          if (profiles.Count != 1)
          {
            throw new Exception(StringTable.Get(78285));
          }

          ProfileInfo profileInfo = profiles[0];
          // The declared type must match the stored type, so the right checked above is the one
          // that fits the profile.
          if (profileInfo.Type != type)
          {
            throw new ServerAccessDeniedException();
          }

          if (string.Compare(profileInfo.Owner, a.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
          {
            throw new ServerAccessDeniedException();
          }
        }

        // The caller's session user name is stored along with the reported user.
        scope.Instance.WriteWorkerResult(a.Session.UserName, profileId, user, type, processId, startTime, relatedDataTimestamp,
          processShortName, sessionId, resultAndReport);
      }
    }

    /// <summary>
    ///   Selects the stored archiving job results.
    /// </summary>
    /// <returns>The stored archiving job results.</returns>
    WorkerResultInfoCollection IRDPS<RPCContext>.__naa1cb5bfed29bebb86cbf6c2(RPCContext a, WorkerResultFilter filter, long? limitByProfileId, string remoteUsername)
    {
      // A null remoteUsername asks for everyone's results and needs the show-all check. Otherwise
      // the name must equal the caller's own, compared case-insensitively.
      if (remoteUsername == null)
      {
        a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ArchivingResultsShowAll));
      }
      else
      {
        a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ArchivingResultsShowOwn));
        if (string.Compare(remoteUsername, a.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
          throw new ServerAccessDeniedException();
        }
      }

      using (ServerInstanceScope scope = GetInstance(StringTable.Get(69627)))
      {
        // Results are read in full and then trimmed in memory for non-admins.
        WorkerResultInfoCollection results = scope.Instance.SelectWorkerResults(filter, limitByProfileId, remoteUsername);

        if (!a.Session.UserIsAdmin)
        {
          // Import stats purged?
          if (!a.Session.UserRights.HasFlag(UserRights.Import) &&
              !a.Session.UserRights.HasFlag(UserRights.ModifyImportProfiles))
          {
            results.RemoveAll(_ => _.ResultType == 'I');
          }

          // Export stats purged?
          if (!a.Session.UserRights.HasFlag(UserRights.Export) &&
              !a.Session.UserRights.HasFlag(UserRights.ModifyExportProfiles))
          {
            results.RemoveAll(_ => _.ResultType == 'E');
          }
        }

        return results;
      }
    }

    /// <summary>
    ///   Retrieves the stored report of a worker run.
    /// </summary>
    /// <returns>The stored report.</returns>
    WorkerReport IRDPS<RPCContext>.__n95d13c4742a28410c751dee9(RPCContext a, long processId)
    {
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(69652)))
      {
        string username;
        char type;
        // The report is read before authorization because the owner and type needed for the check
        // come from the stored record.
        WorkerReport report = scope.Instance.GetWorkerReport(processId, out username, out type);

        // Admins receive any report; others receive only their own, and only with the results
        // right that matches its type.
        if (!a.Session.UserIsAdmin)
        {
          if (string.Compare(username, a.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
          {
            throw new ServerAccessDeniedException();
          }

          switch (type)
          {
            case 'I':
            case 'B':
              a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ResultsImportRight));
              break;
            case 'E':
              a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ResultsExportRight));
              break;
            default:
              throw new ServerAccessDeniedException();
          }
        }

        return report;
      }
    }

    #endregion

    /// <summary>
    /// Once uke is set, later calls reuse it and nothing is reloaded.
    /// </summary>
    private void EnsureAuditConfiguration()
    {
      if (uke == null)
      {
        LoadAuditConfiguration();
      }
    }

    /// <summary>
    /// Adds the path of every folder below the given one, depth first and each parent before its
    /// children; the starting folder itself is not added. A root holding A, which holds B, adds A
    /// and then B.
    /// </summary>
    private static void CollectFolders(List<string> filter, GenericFolder folder)
    {
      foreach (GenericFolder gf in folder.Folders)
      {
        filter.Add(gf.Path);
        CollectFolders(filter, gf);
      }
    }

    /// <summary>
    ///   Checks access to the specified user-related data. Throws a <see cref="ServerAccessDeniedException" /> if a user is
    ///   not authorized to access the specified entity (e.g. user profile).
    /// </summary>
    private void AssertAccessToProfileOwner(RPCContext a, string profileOwnerUserName, char type,
      string remoteUsernameAccessed)
    {
      // Admins pass without any check.
      if (!a.Session.UserIsAdmin)
      {
        if (string.Compare(profileOwnerUserName, a.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
          throw new ServerAccessDeniedException(StringTable.Get(65626));
        }

        // Type S is accepted only in this helper, where it requires the purge check.
        if (type == 'I' || type == 'B')
        {
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ArchiveAccessRight));
        }
        else if (type == 'E')
        {
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.ExtractionAccessRight));
        }
        else if (type == 'S')
        {
          a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.PurgeAccessRight));
        }
        else
        {
          throw new ServerAccessDeniedException(StringTable.Get(65626));
        }

        // The automatic user check runs only when a remote name is given and IsAutomaticUsername
        // marks it as automatic.
        if (remoteUsernameAccessed != null)
        {
          if (ProfileVirtualization.IsAutomaticUsername(remoteUsernameAccessed).Automatic)
          {
            if (type == 'I' || type == 'B')
            {
              a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.CanHandleAutomaticImportProfiles));
            }
            else if (type == 'E')
            {
              a.AuthorizeUser(new Predicate<IUserPrivileges>(PU.CanHandleAutomaticExtractionProfiles));
            }
            else
            {
              // For example, type S with an automatic remote name passes the purge check above but
              // is refused here.
              throw new ServerAccessDeniedException(StringTable.Get(65626));
            }
          }
        }
      }
    }

    #region Worker progress synchronization

    #region Profile execution sync

    /// <summary>
    /// Callers that already hold the ujr lock can call this, because monitor locks are re-entrant.
    /// </summary>
    private void CleanupLockedProfiles()
    {
      lock (ujr)
      {
        List<long> clearedLocks = new List<long>();
        DateTime utcNow = DateTime.UtcNow;
        // An entry stamped 10:00:00 and checked at 10:01:01 falls before the cutoff of 10:00:01
        // and is removed; checked at 10:00:59, it stays.
        DateTime validUntil = utcNow.AddSeconds(-60);

        foreach (var pe in ujr)
        {
          if (pe.Value.Value < validUntil)
          {
            clearedLocks.Add(pe.Key);
          }
        }

        // Keys are removed in a second pass because a Dictionary cannot be changed while it is
        // being enumerated.
        foreach (long timedOutToken in clearedLocks)
        {
          ujr.Remove(timedOutToken);
        }
      }
    }

    #endregion

    #endregion

    /// <summary>
    /// Walks the whole tree; null keys stay null and every other key becomes a new GUID string.
    /// </summary>
    private void RenameGenericFolderKeys(GenericFolder gf)
    {
      if (gf.Key != null)
      {
        gf.Key = Guid.NewGuid().ToString();
      }

      foreach (GenericFolder subfolder in gf.Folders)
      {
        RenameGenericFolderKeys(subfolder);
      }
    }

    /// <summary>
    /// Builds the audit configuration from the product type in ujd and from settings read through
    /// the server instance, then stores it in uke.
    /// </summary>
    private void LoadAuditConfiguration()
    {
      using (ServerInstanceScope scope = GetInstance(StringTable.Get(146230)))
      {
        List<AuditEventType> events = new List<AuditEventType>();
        // Event types not valid for the product type are skipped. Locked events are always
        // enabled; others are enabled only when their setting equals StringTable.Get(16410).
        foreach (AuditEventType eventType in Enum.GetValues(typeof(AuditEventType)))
        {
          AuditableEventInfo eii = AuditEventInfo.Get(eventType);
          if (!eii.IsValidProductType(ujd.ProductType))
          {
            continue;
          }

          bool enabledForProduct = eii.IsEnabledLocked;
          if (!enabledForProduct)
          {
            string settingName = AuditSettingNames.Get(eventType);
            if (scope.Instance.Properties.__n527142f5c10d590cdc8b2416(settingName) == StringTable.Get(16410))
            {
              enabledForProduct = true;
            }
          }

          if (enabledForProduct)
          {
            events.Add(eventType);
          }
        }

        // Extension logging is always off for the Home product type.
        bool logExtensions =
          ujd.ProductType != ProductType.Home &&
          scope.Instance.Properties.__n527142f5c10d590cdc8b2416(StringTable.Get(81639)) == StringTable.Get(16410);
        bool logLicenseErrors = scope.Instance.Properties.__n527142f5c10d590cdc8b2416(StringTable.Get(81680)) == StringTable.Get(16410);
        // A missing setting falls back to the comparison value, so hideCertChange is true unless
        // the setting is present and has another value.
        bool hideCertChange = (scope.Instance.Properties.__n527142f5c10d590cdc8b2416(StringTable.Get(81725)) ?? StringTable.Get(16410)) == StringTable.Get(16410);
        RetentionPolicies policies = scope.Instance.GetRetentionPolicies();
        // The whole configuration object in uke is replaced at once.
        uke = new AuditConfiguration(events.ToArray(), logExtensions, policies, logLicenseErrors, hideCertChange);
      }
    }

    private bool EvaluateInContext(RPCContext a)
    {
      // Runs CheckCondition through RPCContext.Evaluate and returns its result.
      return a.Evaluate(new Func<bool>(CheckCondition));
    }
  }
}
