/*
 * Serves the retention-policy, password-policy, credential and OpenID Connect parts of the archive
 * service's session interfaces, with most methods leasing a store handle through GetStoreHandle
 * only for the store calls they make. Retention processing first validates the archive state
 * through the GetRetentionPolicyErrors overloads. It then walks every search index, asks the store
 * for deletion candidates and deletes them one by one with audit records, reporting progress to
 * the terminal. The OpenID Connect methods share _authenticationSessionManager:
 * AuthenticationSessionCreate opens a session and builds its state,
 * AuthenticationSessionGetProviderRedirect turns that state into the provider's authorize URL,
 * AuthenticationSessionAuthenticateOpenID redeems the returned code and logs the user in, and the
 * state queries read the outcome back. UseOpenIDConnect decides from the store's directory
 * properties whether OpenID Connect applies and with which endpoint, audience and redirect URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;
using AuthenticationSessionState2 = RalviRio.Common.Communication.AuthenticationSessionState;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
	#region RetentionPoliciesProcess

	/// <summary>
	///     Process retention policies
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="terminalID">ID of the terminal</param>
	void ISessionHost<AccessContext>.RetentionPoliciesProcess(AccessContext context, Guid terminalID)
	{
		// Both rights are checked before ProgressReporter.Attach and the try block, so the finally
		// that writes the summary and detaches only runs once the terminal is attached.
		context.Require(p => p.IsArchiveAdmin);
		context.Require(p => p.CanDeleteMessages);

		// Declared outside the try so the finally block can report the total even when the run
		// stops early, is cancelled or throws during a deletion.
		var totalDeletionCount = 0;

		// Attach pairs with Detach(true) in the finally; every early return below still passes
		// through that block, which sets progress to 100 and writes the finished marker.
		ProgressReporter.Attach(terminalID);
		try
		{
			ProgressReporter.SetPercentProgress(0);

			// Loads the compliance configuration into _complianceConfigCache when needed; every
			// check below reads that cache.
			this.ComplianceConfigCacheNeeded();

			// A global legal hold blocks all automated deletion, so the run ends before any store
			// access.
			if (this._complianceConfigCache.GlobalLegalHoldEnabled)
			{
				ProgressReporter.WriteLine("Aborting. Legal Hold enabled.");
				return;
			}

			if (this._complianceConfigCache.RetentionPolicies == null || this._complianceConfigCache.RetentionPolicies.Count == 0)
			{
				ProgressReporter.WriteLine("Aborting. No Retention Policies set.");
				return;
			}

			// At least one policy must be both enabled and marked for deletion; enabled policies
			// without Delete give nothing to delete.
			if (!this._complianceConfigCache.RetentionPolicies.Any(x => x.Delete && x.Enabled))
			{
				ProgressReporter.WriteLine("Aborting. No Retention Policy for deletion enabled.");
				return;
			}

			// With terminal output on, GetRetentionPolicyErrors prints the abort reason itself, so
			// this early return writes nothing of its own.
			var retentionPolicyErrors = this.GetRetentionPolicyErrors(this._complianceConfigCache.RetentionPolicies, true);
			if (retentionPolicyErrors != RetentionPolicyErrors.None)
				return;

			// The rest of the run uses the copy returned by DeepCopy rather than the cached
			// collection; that copy is what gets audited, printed and passed to the store for
			// every index.
			var retentionPolicies = this._complianceConfigCache.RetentionPolicies.DeepCopy();

			List<IndexInfo> indices;
			FileGroupList fileGroups;
			// This handle is disposed before the loop; the candidate search for each index and
			// each single deletion later lease their own handles.
			using (var storeHandle = this.GetStoreHandle("RetentionPoliciesProcess.Start"))
			{
				if (this.AuditEnabled(context, AuditEventType.RetentionPoliciesProcessStart))
				{
					this.AuditSuccess(context, AuditEventType.RetentionPoliciesProcessStart, storeHandle
						, "RetentionPolicies"
						, retentionPolicies.Serialize(false)
						);
				}

				// Sorting by FileGroupID and then FolderFullName keeps all indexes of one archive
				// store together, so the loop prints each store header once; indexes of stores 2,
				// 1, 2 are visited as 1, 2, 2.
				indices = storeHandle.Instance.IndexList().OrderBy(x => x.FileGroupID).ThenBy(x => x.FolderFullName).ToList();
				fileGroups = storeHandle.Instance.FileGroupList(false);
			}

			// SafeToCancel is called only outside the using blocks, between one unit of work and
			// the next.
			ProgressReporter.SafeToCancel();

			ProgressReporter.WriteLine("Used retention policies:");
			ProgressReporter.WriteLine(retentionPolicies.Serialize(true));
			ProgressReporter.WriteLine("");

			if (indices == null || indices.Count == 0)
			{
				ProgressReporter.WriteLine("No processable search indexes found.");
				return;
			}

			ProgressReporter.WriteLine($"{indices.Count} search indexes found for processing.");

			// Each index counts as two progress steps: one for the candidate search and one for
			// deleting its candidates. With 3 indexes, steps is 6; the second index starts at step
			// 2 of 6, and its deletions report inside the child context built at step 3.
			var step = 0;
			var steps = indices.Count * 2;

			// -1 makes the first index print a store header, as long as no store has -1 as its ID.
			var currentFilegroupID = -1;
			foreach (var index in indices)
			{
				ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(step, steps));

				if (currentFilegroupID != index.FileGroupID)
				{
					currentFilegroupID = index.FileGroupID;

					// A store missing from fileGroups is printed with an empty name, but its
					// numeric ID still appears.
					var archiveStore = fileGroups.FirstOrDefault(x => x.FileGroupID == currentFilegroupID)?.Name ?? string.Empty;

					ProgressReporter.WriteLine("");
					ProgressReporter.WriteLine($"Processing archive store \"{archiveStore}\"({currentFilegroupID})");
					ProgressReporter.WriteLine("");
				}

				ProgressReporter.WriteLine("Processing search index \"" + index.FolderFullName + "\"(" + index.FileName + ")");

				Dictionary<long, RetentionPolicy> deletionCandidates;
				using (var storeHandle = this.GetStoreHandle("RetentionPoliciesProcess.Process"))
				{
					// The store evaluates the policy copy against one index of one store and fills
					// deletionCandidates; each key is later passed as the message to delete and
					// each value as the policy behind that deletion.
					storeHandle.Instance.RetentionPoliciesProcess(retentionPolicies, index.FileGroupID, index.SearchIndexID, out deletionCandidates);
				}

				ProgressReporter.SafeToCancel();
				step++;

				// An index without candidates still consumes both of its progress steps through
				// the two increments.
				if (deletionCandidates.Count > 0)
				{
					ProgressReporter.WriteLine($"Going to delete {deletionCandidates.Count} messages.");

					// Progress for the deletions is reported inside a child context for the
					// current step, so per-message percentages stay within that index's share of
					// the bar.
					var messageDeleteContext = ProgressContext.Default.GetChildContext(step, steps);

					// Counts deletions for this index only; the inner finally prints it even if a
					// delete throws or the run is cancelled, so the log shows partial progress.
					var messageDeletionCount = 0;
					try
					{
						foreach (var deletionCandidate in deletionCandidates)
						{
							ProgressReporter.SetPercentProgress(messageDeleteContext.GetProgressPercentage(messageDeletionCount, deletionCandidates.Count));

							// A new handle per message keeps each lease to a single deletion.
							using (var storeHandle = this.GetStoreHandle("RetentionPoliciesProcess.MessageDelete"))
							{
								// Each deletion passes the calling context, the store ID, the
								// message key, a fixed reason text and the policy that selected
								// the message.
								this.UncheckedAuditedMessageDelete(
										storeHandle
									, context
									, index.FileGroupID
									, deletionCandidate.Key
									, "Retention period has ended (automated deletion)."
									, deletionCandidate.Value
									, true
									);

								// Both counters advance only after the delete call returns, so a
								// delete that throws is not counted.
								totalDeletionCount++;
								messageDeletionCount++;
							}

							ProgressReporter.SafeToCancel();
						}
					}
					finally
					{
						ProgressReporter.WriteLine($"Done deleting {messageDeletionCount} messages.");
					}
				}
				else
				{
					ProgressReporter.WriteLine("No messages found to delete.");
				}

				// Second step for this index, covering its deletion phase; after the last index
				// step equals steps.
				step++;
			}

			ProgressReporter.WriteLine("Finished.");
		}
		finally
		{
			// Runs on every exit from the try, so the total deleted count and the finished marker
			// are written even after an abort message or an exception.
			ProgressReporter.WriteLine("");
			ProgressReporter.WriteLine($"{totalDeletionCount} messages have been deleted.");
			ProgressReporter.SetPercentProgress(100);
			ProgressReporter.WriteFinished();
			ProgressReporter.Detach(true);
		}
	}

	#endregion RetentionPoliciesProcess

	#region RetentionPolicyDetails

	/// <summary>
	/// Get the retention details for an indexed message including policy errors
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="gid">Identifies an archive store uniquely.</param>
	/// <param name="mid">Mail id</param>
	/// <param name="keepPolicy">The KeepPolicy which would be used for this message (or null)</param>
	/// <param name="maximumKeepPolicy">The maximum KeepPolicy which would be used for this message (or null)</param>
	/// <param name="deletePolicy">The DeletePolicy which would be used for this message (or null)</param>
	void ISessionHost<AccessContext>.RetentionPoliciesGetRetentionDetails(AccessContext context, int gid, long mid, out RetentionPolicy keepPolicy, out RetentionPolicy maximumKeepPolicy, out RetentionPolicy deletePolicy)
	{
		// The outputs are assigned first, so every return path, including the early return when no
		// policy is enabled, leaves them at their default.
		keepPolicy = default(RetentionPolicy);
		maximumKeepPolicy = default(RetentionPolicy);
		deletePolicy = default(RetentionPolicy);

		context.Require(p => p.IsArchiveAdmin);

		this.ComplianceConfigCacheNeeded();

		// Any enabled policy, not only deletion policies, lets the lookup continue, unlike
		// RetentionPoliciesProcess, which needs an enabled deletion policy.
		if (this._complianceConfigCache.RetentionPolicies == null || this._complianceConfigCache.RetentionPolicies.Count == 0 || !this._complianceConfigCache.RetentionPolicies.Any(x => x.Enabled))
			return;

		var retentionPolicyErrors = RetentionPolicyErrors.None;
		// An invalid archive state reaches the caller as a UserErrorException whose text comes
		// from BuildRetentionPolicyErrorMessage; since IsArchiveAdmin is required above, that text
		// is always the itemized list here.
		if ((retentionPolicyErrors = this.GetRetentionPolicyErrors(this._complianceConfigCache.RetentionPolicies, true)) != RetentionPolicyErrors.None)
		{
			throw new UserErrorException(this.BuildRetentionPolicyErrorMessage(context, retentionPolicyErrors), ApiErrorCode.InvalidArchiveStateForProcessingRetentionPolicies);
		}

		using (var storeHandle = this.GetStoreHandle("RetentionPoliciesGetRetentionDetails"))
		{
			// The store receives the cached policies directly, not a copy, together with the store
			// ID and the message ID.
			storeHandle.Instance.RetentionPoliciesGetRetentionDetails(this._complianceConfigCache.RetentionPolicies, gid, mid, out keepPolicy, out maximumKeepPolicy, out deletePolicy);
		}
	}

	/// <summary>
	/// Get errors, that would prevent processing retention policies
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <returns>the processing errors, or Errors.None if valid</returns>
	RetentionPolicyErrors ISessionHost<AccessContext>.RetentionPoliciesGetErrors(AccessContext context)
	{
		// Cloud system admins may also read the errors; doTerminalOutput keeps its default of
		// false, so nothing is printed.
		context.Require(p => p.IsArchiveAdmin || p.IsCloudSysAdmin);

		this.ComplianceConfigCacheNeeded();

		return this.GetRetentionPolicyErrors(this._complianceConfigCache.RetentionPolicies);
	}

	/// <summary>
	/// Runs every check instead of stopping at the first, so the result can combine several flags;
	/// one disabled store plus one store needing an upgrade yields ArchiveStoreDisabled |
	/// ArchiveStoreNeedsUpgrade. With doTerminalOutput, at most one store-related abort line is
	/// printed.
	/// </summary>
	private RetentionPolicyErrors GetRetentionPolicyErrors(RetentionPolicies retentionPolicies, FileGroupList fileGroupList, IndexInfoList indexList, bool doTerminalOutput = false)
	{
		var abortWritten = false;

		var errors = RetentionPolicyErrors.None;

		// An empty store list is an error on its own; the Any checks that follow then find
		// nothing.
		if (fileGroupList.Count == 0)
		{
			WriteAbortOnce("Aborting. No archive stores attached.");
			errors |= RetentionPolicyErrors.NoArchiveStores;
		}

		if (fileGroupList.Any(x => x.RequestedState == FileGroupState.Disabled))
		{
			WriteAbortOnce("Aborting. At least one archive store is disabled.");
			errors |= RetentionPolicyErrors.ArchiveStoreDisabled;
		}

		if (fileGroupList.Any(x => x.RequestedState == FileGroupState.WriteProtected))
		{
			WriteAbortOnce("Aborting. At least one archive store is write protected.");
			errors |= RetentionPolicyErrors.ArchiveStoreWriteProtected;
		}

		if (fileGroupList.Any(x => x.NeedsUpgrade.GetValueOrDefault()))
		{
			WriteAbortOnce("Aborting. At least one archive store needs upgrading.");
			errors |= RetentionPolicyErrors.ArchiveStoreNeedsUpgrade;
		}

		if (fileGroupList.Any(x => x.ErrorKind != FileGroupErrorKind.None))
		{
			WriteAbortOnce("Aborting. At least one archive store is in an error state.");
			errors |= RetentionPolicyErrors.ArchiveStoreError;
		}

		// All indexes with RebuildRecommended set add a single IndexNeedsRebuild flag; the
		// per-index lines print only when no store abort line was written, and this block does not
		// set abortWritten itself.
		var indicesNeedingRebuild = indexList.Where(x => x.RebuildRecommended).ToList();
		if (indicesNeedingRebuild.Count > 0)
		{
			errors |= RetentionPolicyErrors.IndexNeedsRebuild;
			if (!abortWritten && doTerminalOutput)
			{
				ProgressReporter.WriteLine("Aborting. At least one index needs to be rebuilt.");
				foreach (var indexNeedingRebuild in indicesNeedingRebuild)
				{
					ProgressReporter.WriteLine($"Index {indexNeedingRebuild.SearchIndexID} in archive store {indexNeedingRebuild.FileGroupID} needs a rebuild.");
				}
			}
		}

		if (retentionPolicies != null)
		{
			// The ! applies to the nullable IsValid result before ??: a policy with null
			// SearchCriteria gives null, which ?? turns into false, so it is not counted; criteria
			// whose IsValid returns false give true and are counted.
			var retentionPoliciesWithInvalidSearchCriteria = retentionPolicies.Where(x => !x.SearchCriteria?.IsValid() ?? false);
			if ((retentionPoliciesWithInvalidSearchCriteria?.Count() ?? 0) > 0)
			{
				errors |= RetentionPolicyErrors.InvalidSearchCriteria;
				if (!abortWritten && doTerminalOutput)
				{
					ProgressReporter.WriteLine("Aborting. At least one retention policy is using invalid search criteria.");
					foreach (var p in retentionPoliciesWithInvalidSearchCriteria)
						ProgressReporter.WriteLine("The search criteria for retention policy \"" + p.Name + "\" are invalid.");
				}
			}
		}

		return errors;

		// Writes only the first abort message of the store checks, and only when terminal output
		// was requested; abortWritten is shared with the enclosing method.
		void WriteAbortOnce(string message)
		{
			if (!abortWritten && doTerminalOutput)
			{
				ProgressReporter.WriteLine(message);

				abortWritten = true;
			}
		}
	}

	/// <summary>
	/// Get errors, that would prevent processing retention policies
	/// </summary>
	/// <param name="retentionPolicies">retention policies to check</param>
	/// <param name="doTerminalOutput">output result to terminal</param>
	/// <returns>the repor of errors</returns>
	private RetentionPolicyErrors GetRetentionPolicyErrors(RetentionPolicies retentionPolicies, bool doTerminalOutput = false)
	{
		// Reads the current store list and all indexes through one handle and delegates to the
		// overload; the handle stays open until the checks return.
		using (var storeHandle = this.GetStoreHandle("GetRetentionPolicyErrors"))
		{
			var fileGroupList = storeHandle.Instance.FileGroupList(false);

			var indexList = storeHandle.Instance.IndexList();

			return this.GetRetentionPolicyErrors(retentionPolicies, fileGroupList, indexList, doTerminalOutput);
		}
	}

	string BuildRetentionPolicyErrorMessage(AccessContext context, RetentionPolicyErrors retentionPolicyErrors)
	{
		// Only archive admins get the itemized reasons: two flags give the header text, a blank
		// line, then two lines each starting with a bullet. Other callers get a text telling them
		// to contact an admin.
		var archiveAdmin = ((IAccessControl)context).IsArchiveAdmin;

		string errorMessage;
		if (archiveAdmin)
		{
			errorMessage = RalviRio.ServiceFoundation.SR.RetentionPolicyInvalidArchiveState + Environment.NewLine + Environment.NewLine +
						   "• " + string.Join(Environment.NewLine + "• ", ErrorTextProvider.GetTexts(retentionPolicyErrors));
		}
		else
		{
			errorMessage = RalviRio.ServiceFoundation.SR.RetentionPolicyInvalidArchiveStateContactAdmin;
		}

		return errorMessage;
	}

	#endregion RetentionPolicyDetails

	#region PasswordChange

	void CheckPassword(string password, string userName)
	{
		// On Home the password policy applies only when enabled in the compliance configuration;
		// on every other product type it is always enforced.
		if (this._host.ProductType == ProductType.Home)
		{
			this.ComplianceConfigCacheNeeded();

			if (!this._complianceConfigCache.PasswordPolicyEnabled)
				return;
		}

		var errors = PasswordPolicy.CheckPassword(password, userName);

		// TooShort is tested first, so a short password gets the length message even when other
		// flags are also set; any remaining flag yields the too-simple error.
		if (EnumFlags.IsSet(errors, PasswordPolicy.PasswordCheckResult.TooShort))
			throw new UserErrorException(RalviRio.ServiceFoundation.SR.ChangePwdNewTooShort(PasswordPolicy.MinimumLength), ApiErrorCode.PasswordTooShort);

		if (errors != PasswordPolicy.PasswordCheckResult.None)
			throw new UserErrorException(RalviRio.ServiceFoundation.SR.ChangePwdNewTooSimple, ApiErrorCode.PasswordTooSimple);
	}

	#endregion PasswordChange

	/// <summary>
	/// Check if a new password complies to the configured password policy's minimum requirements.
	/// </summary>
	/// <param name="context">The calling context.</param>
	/// <param name="password">The new password to check.</param>
	/// <param name="userName">The user name for the new password.</param>
	void ISessionHost<AccessContext>.PasswordPolicyCheck(AccessContext context, string password, string userName)
	{
		// The context is not used; the result depends only on the password, the user name and the
		// product type.
		this.CheckPassword(password, userName);
	}

	#region CredentialsManagement

	/// <summary>
	///     Get information on all credentials
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <returns>Array of all credentials</returns>
	CredentialList ISessionHost<AccessContext>.CredentialsGet(AccessContext context)
	{
		// Reads go straight to the store and write no audit record.
		using (var storeHandle = this.GetStoreHandle("CredentialsGet"))
		{
			return storeHandle.Instance.CredentialsGet();
		}
	}

	/// <summary>
	///     get a specific credential
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="credentialID">The id of the credential</param>
	/// <returns>The credential</returns>
	Credential ISessionHost<AccessContext>.CredentialGet(AccessContext context, long credentialID)
	{
		using (var storeHandle = this.GetStoreHandle("CredentialGet"))
		{
			return storeHandle.Instance.CredentialGet(credentialID);
		}
	}

	/// <summary>
	///     add a new credential
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="credential">Credential to add.</param>
	/// <returns>credential with credential ID assigned</returns>
	Credential ISessionHost<AccessContext>.CredentialAdd(AccessContext context, Credential credential)
	{
		using (var storeHandle = this.GetStoreHandle("CredentialAdd"))
		{
			// The store returns the credential with its assigned ID; the audit record uses that
			// returned object, so it carries the new ID.
			credential = storeHandle.Instance.CredentialAdd(credential);

			if (this.AuditEnabled(context, AuditEventType.CredentialsAdd))
			{
				this.AuditSuccess(context, AuditEventType.CredentialsAdd
					, "CredentialID", credential.CredentialId
					, "CredentialType", credential.Type.ToString()
					, "Description", credential.Description
					);
			}

			return credential;
		}
	}

	/// <summary>
	///     change credential description
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="credentialID">credential to affect</param>
	/// <param name="description">new description text</param>
	void ISessionHost<AccessContext>.CredentialChangeDescription(AccessContext context, long credentialID, string description)
	{
		using (var storeHandle = this.GetStoreHandle("CredentialChangeDescription"))
		{
			// The audit record is written only after the store call returns, so a failing change
			// leaves no success record; only the credential ID is logged, not the new description.
			storeHandle.Instance.CredentialChangeDescription(credentialID, description);
			if (this.AuditEnabled(context, AuditEventType.CredentialsChange))
			{
				this.AuditSuccess(context, AuditEventType.CredentialsChange, "CredentialID", credentialID);
			}
		}
	}

	/// <summary>
	///     change credential settings
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="credentialID">credential to affect</param>
	/// <param name="setting">new values</param>
	void ISessionHost<AccessContext>.CredentialChangeSettings(AccessContext context, long credentialID, CredentialSetting setting)
	{
		using (var storeHandle = this.GetStoreHandle("CredentialChangeSettings"))
		{
			// As with the description change, the audit follows the store call and records only
			// the credential ID, not the new settings.
			storeHandle.Instance.CredentialChangeSettings(credentialID, setting);
			if (this.AuditEnabled(context, AuditEventType.CredentialsChange))
			{
				this.AuditSuccess(context, AuditEventType.CredentialsChange, "CredentialID", credentialID);
			}
		}
	}

	/// <summary>
	///     delete credential
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="credentialID">credential to delete</param>
	void ISessionHost<AccessContext>.CredentialDelete(AccessContext context, long credentialID)
	{
		using (var storeHandle = this.GetStoreHandle("CredentialDelete"))
		{
			// The deletion is audited only after the store call returns, recording just the
			// removed ID.
			storeHandle.Instance.CredentialDelete(credentialID);
			if (this.AuditEnabled(context, AuditEventType.CredentialsDelete))
			{
				this.AuditSuccess(context, AuditEventType.CredentialsDelete, "CredentialID", credentialID);
			}
		}
	}

	#endregion CredentialsManagement

	#region OpenIDConnect

	/// <summary>
	/// Turns a tracked authentication session into the state returned to callers; both state
	/// queries use it.
	/// </summary>
	private AuthenticationSessionState3 InternalGetAuthenticationSessionState(
			AuthenticationSession3 session
		, bool keepSession
		)
	{
		if (session.State == AuthenticationSessionState2.OpenIDAuthenticated)
		{
			// With keepSession false the first caller to see the authenticated state removes the
			// session, so later queries for the same ID get NotFound from TryGetSession.
			if (!keepSession)
				this._authenticationSessionManager.TryRemoveSession(session.SessionId);

			return new AuthenticationSessionState3
			{
				State = AuthenticationSessionState2.OpenIDAuthenticated
				,
				SessionID = session.RalviRioSessionId
				,
				UserName = session.Username
			};
		}

		// Other states return only the state and any OpenID error; no login session ID or user
		// name is handed out before authentication completes.
		return new AuthenticationSessionState3
		{
			State = session.State
			,
			OpenIDError = session.OpenIDError
		};
	}

	/// <summary>
	/// Create a new authentication session for the supplied user.
	/// </summary>
	/// <param name="remoteInfo">Information related to connecting client/host.</param>
	/// <param name="request">Authentication session request.</param>
	/// <returns>Authentication session response.</returns>
	AuthenticationSession2 ServiceHost.AuthenticationSessionCreate(
			RemoteClientInfo remoteInfo
		, AuthenticationSessionRequest request
		)
	{
		// Home installations have no authentication sessions; the method throws before the try, so
		// this exception reaches the caller instead of becoming a failed session.
		if (ProductInfo.ProductType == ProductType.Home)
			throw new InvalidOperationException("Function not supported in RalviRio Home");

		ArgumentValidator.String(request.Username, "Username");

		try
		{
			using (var storeHandle = this.GetStoreHandle("AuthenticationSessionCreate"))
			{
				// User names are lowercased with the invariant culture, so the lookup and the
				// session record use one spelling regardless of input case.
				var normalizedUserName = request.Username.ToLowerInvariant();

				UserInfo userInfo = null;
				// Any exception from UserGetInfo is taken as an unknown user, and the method
				// answers with an internal-user session instead of failing.
				try
				{
					userInfo = storeHandle.Instance.UserGetInfo(normalizedUserName, false, false);
				}
				catch (Exception)
				{
					// Treat unknown user as internal user
					Logger.Info($"Unknown user {normalizedUserName} is treated as an internal user (Integrated authentication).");

					return AuthenticationSession2.CreatedForInternalUser(normalizedUserName);
				}

				switch (userInfo.Auth)
				{
					case AuthenticationType.Integrated:
						Logger.Info($"User {normalizedUserName} is configured to use Integrated authentication.");

						return AuthenticationSession2.CreatedForInternalUser(normalizedUserName);

					case AuthenticationType.DirectoryServices:
						// Directory users go through OpenID Connect only when UseOpenIDConnect
						// finds a usable configuration; otherwise they get the same internal-user
						// session as integrated users.
						if (this.UseOpenIDConnect(storeHandle, out var discoveryEndpoint, out var tokenAudience, out var redirectUrl))
						{
							Logger.Info($"Creating authentication session for user {normalizedUserName} (OpenID connect).");

							// If the provider's discovery information cannot be fetched, the
							// caller gets a failed session carrying the discovery error text.
							if (!this.TryDiscoverOpenIDInformation(discoveryEndpoint, out var discoveryDocumentResponse, out var discoveryErrorMessage))
							{
								return AuthenticationSession2.Failed(new UserErrorException(discoveryErrorMessage, ApiErrorCode.OpenIdDiscoveryFailed));
							}

							// The session keeps the discovery response, the expected token
							// audience and the web app redirect URL for the later code redemption.
							var authenticationSession = this._authenticationSessionManager.CreateOpenIDConnectSession(
									remoteInfo
								, normalizedUserName
								, request.ClientCulture
								, request.ClientUICulture
								, request.UserAgent
								, request.MachineName
								, discoveryDocumentResponse
								, tokenAudience
								, request.WebAppRedirectUrl
								, false // not a test session
								);

							// The state ties the provider round trip back to this session through
							// its ID and also carries the UI culture and the caller's session
							// context.
							var openIDState = new OpenIdState
							{
								SessionId = authenticationSession.SessionId
								,
								ClientUICulture = authenticationSession.ClientUICulture
								,
								Context = request.SessionContext
							};

							var encodedOpenIDState = openIDState.Encode();
							// The encoded state is the only query parameter appended to the
							// configured redirect URL: a redirect URL R becomes R?state= followed
							// by the encoded state.
							var authorizeUrl = redirectUrl + "?state=" + encodedOpenIDState;

							return AuthenticationSession2.CreatedForOpenIDConnect(
									openIDState
								, authenticationSession.ValidUntil
								, normalizedUserName
								, authorizeUrl
								);
						}

						Logger.Info($"Creating authentication session for user {normalizedUserName} (Directory service authentication).");

						return AuthenticationSession2.CreatedForInternalUser(normalizedUserName);

					// An unrecognized authentication mode throws here and is turned into a failed
					// session by the catch below.
					default:
						throw new InvalidOperationException("The authentication mode for the user is invalid.");
				}
			}
		}
		catch (Exception ex)
		{
			// Every failure inside the try, including the invalid-mode exception, is logged and
			// returned as a failed session instead of propagating.
			Logger.ExceptionInContext("RalviRioServiceFoundation", ex, "AuthenticationSessionCreate", 8050);

			return AuthenticationSession2.Failed(ex);
		}
	}

	/// <summary>
	/// Get current state of authentication session.
	/// </summary>
	/// <param name="sessionId">Unique ID of authentication session.</param>
	/// <param name="keepSession">True to keep the session alive (may cause performance problems if never released), false to remove the session when it is authenticated.</param>
	/// <returns>(Partial) response for authentication session create request.</returns>
	AuthenticationSessionState3 ServiceHost.AuthenticationSessionState(
			MSBinaryString sessionId
		, bool keepSession
		)
	{
		if (this._host.ProductType == ProductType.Home)
			throw new InvalidOperationException("Function not supported in RalviRio Home");

		// An unknown or already removed session ID yields NotFound rather than an exception.
		if (!this._authenticationSessionManager.TryGetSession(sessionId, out var session))
		{
			return new AuthenticationSessionState3 { State = AuthenticationSessionState2.NotFound };
		}

		return this.InternalGetAuthenticationSessionState(session, keepSession);
	}

	/// <summary>
	/// Query the authentication type of a specific user.
	/// </summary>
	/// <param name="username">Username to query.</param>
	/// <returns>Authentication type.</returns>
	/// <remarks>Security note: this function leaks information about user status and user configurations.</remarks>
	AuthenticationType2 ServiceHost.UserGetAuthenticationType(string username)
	{
		if (ProductInfo.ProductType == ProductType.Home)
			throw new InvalidOperationException("Function not supported in RalviRio Home");

		ArgumentValidator.String(username, "username");

		try
		{
			using (var storeHandle = this.GetStoreHandle("UserGetAuthenticationType"))
			{
				// Lowercased the same way as in AuthenticationSessionCreate, so both methods look
				// up the same user record.
				var normalizedUserName = username.ToLowerInvariant();

				UserInfo userInfo = null;
				try
				{
					userInfo = storeHandle.Instance.UserGetInfo(normalizedUserName, false, false);
				}
				catch
				{
					// Unknown users, like any failure caught below, map to None, so callers cannot
					// tell the two apart from the result.
					return AuthenticationType2.None;
				}

				switch (userInfo.Auth)
				{
					case AuthenticationType.Integrated:
						return AuthenticationType2.Internal;

					case AuthenticationType.DirectoryServices:
						// Mirrors the decision in AuthenticationSessionCreate, so the reported
						// type matches the session that method would create.
						if (this.UseOpenIDConnect(storeHandle, out _, out _, out _))
						{
							return AuthenticationType2.OpenIDConnect;
						}

						return AuthenticationType2.Internal;

					default:
						throw new InvalidOperationException("The authentication mode for the user is invalid.");
				}
			}
		}
		catch (Exception ex)
		{
			Logger.ExceptionInContext("RalviRioServiceFoundation", ex, "UserGetAuthenticationType", 8107);

			return AuthenticationType2.None;
		}
	}

	/// <summary>
	/// Get current state of authentication session.
	/// </summary>
	/// <param name="context">The calling context</param>
	/// <param name="sessionId">Unique ID of authentication session.</param>
	/// <returns>(Partial) response for authentication session create request.</returns>
	AuthenticationSessionState3 ISessionHost<AccessContext>.AuthenticationSessionGetState(
			AccessContext context
		, MSBinaryString sessionId
		)
	{
		if (this._host.ProductType == ProductType.Home)
			throw new InvalidOperationException("Function not supported in RalviRio Home");

		// Admin-only variant; it always passes keepSession false, so reading an authenticated
		// session here removes it.
		context.Require(p => p.IsArchiveAdmin);

		if (!this._authenticationSessionManager.TryGetSession(sessionId, out var session))
		{
			return new AuthenticationSessionState3 { State = AuthenticationSessionState2.NotFound };
		}

		return this.InternalGetAuthenticationSessionState(session, false);
	}

	/// <summary>
	/// Get/check whether an open id connect provider is configured.
	/// </summary>
	/// <returns>True if an open id provider is configured, otherwise false.</returns>
	bool ISessionHost<AccessContext>.UseOpenIDConnect(AccessContext context)
	{
		using (var storeHandle = this.GetStoreHandle("UseOpenIDConnect"))
		{
			// Only the boolean is needed; the endpoint, audience and redirect outputs are
			// discarded.
			return this.UseOpenIDConnect(storeHandle, out _, out _, out _);
		}
	}

	private bool UseOpenIDConnect(InstanceLease handle, out string discoveryEndpoint, out string tokenAudience, out string redirectUrl)
	{
		discoveryEndpoint = null;
		tokenAudience = null;
		redirectUrl = null;

		// The directory type property selects which set of properties supplies the endpoint,
		// audience and redirect URL.
		var ldapType = handle.Instance.Properties["public.ldap.type"];
		switch (ldapType)
		{
			case "GoogleApps":
				discoveryEndpoint = "https://accounts.google.com";
				tokenAudience = handle.Instance.Properties["public.ldap.googleApps.openId.clientId"];
				redirectUrl = handle.Instance.Properties["public.ldap.googleApps.openId.redirectUrl"];
				return true;

			case "Office365OpenIDConnect":
			case "Office365ChinaOpenIDConnect":
				var environment = AuthSettings.GetEnvironmentFromLdapType(ldapType);
				// Both cloud directory types need stored credentials for their environment;
				// without them OpenID Connect is reported as unavailable.
				if (!this.TryGetOffice365Credentials(handle, out var credential, environment))
				{
					return false;
				}

				// The environment's discovery endpoint template is filled with the stored
				// credential's tenant ID, and the credential's application ID becomes the expected
				// token audience.
				discoveryEndpoint = string.Format(AuthSettings.GetDiscoveryEndpointTemplate(environment), credential.TenantId);
				tokenAudience = credential.ApplicationId;
				redirectUrl = handle.Instance.Properties[AuthSettings.GetRedirectUrlGlobalPropertyName(environment)];
				return true;

			case "ActiveDirectory":
				// This directory type uses OpenID Connect only when its authentication protocol
				// property equals adfsOpenIdConnect; any other value means no OpenID Connect.
				if (handle.Instance.Properties["public.ldap.authenticationProtocol"] != "adfsOpenIdConnect")
					return false;

				discoveryEndpoint = handle.Instance.Properties["public.ldap.openId.discoveryUrl"];
				tokenAudience = handle.Instance.Properties["public.ldap.openId.clientId"];
				redirectUrl = handle.Instance.Properties["public.ldap.openId.redirectUrl"];
				return true;

			case "LdapGeneric":
				if (handle.Instance.Properties["public.ldap.generic.authenticationProtocol"] != "adfsOpenIdConnect")
					return false;

				discoveryEndpoint = handle.Instance.Properties["public.ldap.generic.openId.discoveryUrl"];
				tokenAudience = handle.Instance.Properties["public.ldap.generic.openId.clientId"];
				redirectUrl = handle.Instance.Properties["public.ldap.generic.openId.redirectUrl"];
				return true;
		}

		// Any other directory type reports false with all three outputs null.
		tokenAudience = null;
		discoveryEndpoint = null;

		return false;
	}

	/// <summary>
	/// Return a URL which we should be redirect the user to at their identity provider.
	/// </summary>
	/// <param name="openIDState">The supplied open id connect state.</param>
	/// <returns>A full URL.</returns>
	string ServiceHost.AuthenticationSessionGetProviderRedirect(OpenIdState openIDState)
	{
		if (ProductInfo.ProductType == ProductType.Home)
			throw new InvalidOperationException("Function not supported in RalviRio Home");

		// An unknown session yields null instead of a URL.
		if (!this._authenticationSessionManager.TryGetSession(openIDState.SessionId, out var session))
			return null;

		using (var storeHandle = this.GetStoreHandle("AuthenticationSessionGetProviderRedirect"))
		{
			var ldapType = storeHandle.Instance.Properties["public.ldap.type"];
			switch (ldapType)
			{
				case "GoogleApps":
					// Requests only an authorization code with the openid, email and profile
					// scopes; only the redirect URL is URL-encoded, while the state, nonce and
					// user name are appended as they are.
					return session.DiscoveryDocumentResponse.AuthorizeEndpoint + "?state=" + openIDState.Encode() + "&nonce=" + session.Nonce + "&client_id="
						   + storeHandle.Instance.Properties["public.ldap.googleApps.openId.clientId"]
						   + "&response_type=code&scope=openid%20email%20profile&redirect_uri="
						   + System.Web.HttpUtility.UrlEncode(storeHandle.Instance.Properties["public.ldap.googleApps.openId.redirectUrl"])
						   + "&login_hint=" + session.Username;

				case "Office365OpenIDConnect":
				case "Office365ChinaOpenIDConnect":
					var environment = AuthSettings.GetEnvironmentFromLdapType(ldapType);
					// Missing credentials throw here, unlike UseOpenIDConnect, which returns false
					// for the same case.
					if (!this.TryGetOffice365Credentials(storeHandle, out var credential, environment))
					{
						throw new InvalidOperationException("OpenID Connect credentials for " + AuthSettings.GetName(environment) + " are missing.");
					}

					// Requests an ID token and a code posted back as a form, with the scope taken
					// from the environment's settings.
					return session.DiscoveryDocumentResponse.AuthorizeEndpoint + "?state=" + openIDState.Encode() + "&nonce=" + session.Nonce + "&client_id=" + credential.ApplicationId
						   + "&response_type=id_token%20code&scope=" + AuthSettings.GetAuthorizationScope(environment)
						   + "&redirect_uri=" + System.Web.HttpUtility.UrlEncode(storeHandle.Instance.Properties[AuthSettings.GetRedirectUrlGlobalPropertyName(environment)])
						   + "&response_mode=form_post&login_hint=" + session.Username;

				case "ActiveDirectory":
					// break leaves the switch and reaches the throw at the end, just like an
					// unsupported directory type.
					if (storeHandle.Instance.Properties["public.ldap.authenticationProtocol"] != "adfsOpenIdConnect")
						break;

					// The redirect URL is sent both as resource and as redirect_uri. prompt=login
					// is added for authentication tests or when the force flag is set; a missing
					// flag reads as false.
					return session.DiscoveryDocumentResponse.AuthorizeEndpoint + "?state=" + openIDState.Encode() + "&nonce=" + session.Nonce + "&client_id=" + storeHandle.Instance.Properties["public.ldap.openId.clientId"] +
						   "&resource=" + System.Web.HttpUtility.UrlEncode(storeHandle.Instance.Properties["public.ldap.openId.redirectUrl"]) +
						   "&response_type=id_token%20code&response_mode=form_post&scope=openid%20profile%20allatclaims&redirect_uri="
						   + System.Web.HttpUtility.UrlEncode(storeHandle.Instance.Properties["public.ldap.openId.redirectUrl"]) +
						   "&login_hint=" + session.Username +
						   (openIDState.Context == AuthenticationContext.AuthenticationTest || storeHandle.Instance.Properties.ReadBoolean("public.ldap.openId.forceAdfsLogin").GetValueOrDefault(false) ? "&prompt=login" : "");

				case "LdapGeneric":
					if (storeHandle.Instance.Properties["public.ldap.generic.authenticationProtocol"] != "adfsOpenIdConnect")
						break;

					return session.DiscoveryDocumentResponse.AuthorizeEndpoint + "?state=" + openIDState.Encode() + "&nonce=" + session.Nonce + "&client_id=" + storeHandle.Instance.Properties["public.ldap.generic.openId.clientId"] +
						   "&resource=" + System.Web.HttpUtility.UrlEncode(storeHandle.Instance.Properties["public.ldap.generic.openId.redirectUrl"]) +
						   "&response_type=id_token%20code&response_mode=form_post&scope=openid%20profile%20allatclaims&redirect_uri="
						   + System.Web.HttpUtility.UrlEncode(storeHandle.Instance.Properties["public.ldap.generic.openId.redirectUrl"]) +
						   "&login_hint=" + session.Username +
						   (openIDState.Context == AuthenticationContext.AuthenticationTest || storeHandle.Instance.Properties.ReadBoolean("public.ldap.generic.forceAdfsLogin").GetValueOrDefault(false) ? "&prompt=login" : "");
			}
		}

		// Reached for directory types without OpenID Connect support and for directory types whose
		// protocol is not adfsOpenIdConnect.
		throw new InvalidOperationException("OpenID Connect is not supported by the configured directory service.");
	}

	/// <summary>
	/// Authenticate an open id connect session by code.
	/// </summary>
	/// <param name="sessionId">The authentication session id.</param>
	/// <param name="code">The supplied provider response code.</param>
	/// <returns>Successful or failed authentication response or null.</returns>
	OpenIdAuthenticationResult ServiceHost.AuthenticationSessionAuthenticateOpenID(
			MSBinaryString sessionId
		, string code
		)
	{
		if (this._host.ProductType == ProductType.Home)
			throw new InvalidOperationException("Function not supported in RalviRio Home");

		// A missing code is a caller error and throws, unlike the session problems below, which
		// return a failed result.
		if (string.IsNullOrEmpty(code))
			throw new ArgumentException("Parameter required.", nameof(code));

		// An unknown session is logged as an authentication error and answered with a failed
		// result.
		if (!this._authenticationSessionManager.TryGetSession(sessionId, out var session))
		{
			this.HandleOpenIDAuthenticationError("OpenID Connect authentication failed. Authentication session '" + sessionId.ToString() + "' not found.", null, null);

			return OpenIdAuthenticationResult.Failed(session?.WebAppRedirectUrl);
		}

		// Only a session still in OpenIDConnectInProgress can take a code; any other state is
		// refused before the provider is contacted.
		if (session.State != AuthenticationSessionState2.OpenIDConnectInProgress)
		{
			this.HandleOpenIDAuthenticationError("OpenID Connect authentication failed. Authentication session '" + sessionId.ToString() + "' is not in the correct state.", null, null);

			return OpenIdAuthenticationResult.Failed(session?.WebAppRedirectUrl);
		}

		bool authSuccess;
		string userLoginName;

		using (var storeHandle = this.GetStoreHandle("AuthenticationSessionAuthenticateOpenID"))
		{
			switch (storeHandle.Instance.Properties["public.ldap.type"])
			{
				// Only this directory type has a code flow here; AsyncHelper.RunSyncContextFree
				// blocks on the async exchange and yields the success flag and the login name.
				case "GoogleApps":
					(authSuccess, userLoginName) = AsyncHelper.RunSyncContextFree(this.AuthenticateOpenIDGoogle(storeHandle, session, code));
					break;

				default:
					Logger.Warn("The code flow for OpenID Connect is not implemented for '" + storeHandle.Instance.Properties["public.ldap.type"] + "'.");
					return OpenIdAuthenticationResult.Failed(session?.WebAppRedirectUrl);
			}

			if (!authSuccess)
			{
				this.HandleOpenIDAuthenticationError("OpenID Connect authentication failed.", session, null);

				return OpenIdAuthenticationResult.Failed(session?.WebAppRedirectUrl);
			}

			// Test sessions are marked authenticated without a service login session and without a
			// redirect, so no user session is created.
			if (session.TestSession)
			{
				session.SetOpenIDAuthenticated(userLoginName, null);

				return OpenIdAuthenticationResult.Successful(null);
			}

			// Signs in through the regular SessionLogin with ExternalAuthentication; userLoginName
			// is passed by ref, so the name stored on the session below is whatever SessionLogin
			// leaves in it.
			var sessionId2 = ((ServiceHost)this).SessionLogin(
					  session.RemoteInfo
					, ref userLoginName
					, null
					, session.ClientCulture
					, session.ClientUICulture
					, session.UserAgent
					, session.MachineName
					, LoginFlags.ExternalAuthentication
					, null
					, out _
					, out _
					);

			// A null session ID means the login did not produce a session, reported as an unknown
			// user.
			if (sessionId2 == null)
			{
				this.HandleOpenIDAuthenticationError("OpenID Connect authentication failed. User unknown.", session, null);

				return OpenIdAuthenticationResult.Failed(session.WebAppRedirectUrl);
			}

			// The stored login session ID and user name are what
			// InternalGetAuthenticationSessionState later hands to the state queries.
			session.SetOpenIDAuthenticated(userLoginName, sessionId2);

			return OpenIdAuthenticationResult.Successful(session.WebAppRedirectUrl);
		}
	}

	#endregion OpenIDConnect
}
