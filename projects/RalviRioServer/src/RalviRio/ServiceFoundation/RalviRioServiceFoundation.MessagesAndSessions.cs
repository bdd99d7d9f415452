/*
 * Exposes the server's session-bound operations: archiving messages, managing scheduled archive
 * jobs, searching, reading message content and headers, logging in and out, changing passwords and
 * attaching file groups. Almost every method follows one pattern. It passes a privilege from
 * IUserPrivilegesStatic, or a predicate on the user item, to Session.ugy. It then opens a bkc
 * scope with ukk and calls the matching method on Scope1.Instance. When ulj returns true for the
 * event type, it writes an entry through ulk. Login builds a bng session record and hands it to
 * bnh.vrm.vrq; logout passes the session ID to bnh.vrm.vrr.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using bu;
using dl.aaa;
using eh;
using eq;
using fz;
using hf;
using dm;
using az;
using RalviRio.Core;
using RalviRio.Common;
using RalviRio.Common.IO;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

namespace RalviRio.ServiceFoundation
{
	public sealed partial class RalviRioServiceFoundation : IDisposable, aku<bjs>, akq
	{
		#region API

		/// <summary>
		/// Archives every entry in MessageMetaList with a single call to Scope1.Instance.xpd. All
		/// input checks and all per-message Session.ugy calls run before that call, so a failure on
		/// any entry stops the whole batch before anything is passed on.
		/// </summary>
		apj[] aku<bjs>.xpd(bjs Session, MSMemoryStream Archivables, apk[] MessageMetaList, apb ReferTo, DateTime? ScheduledArchiveTimestampLocal)
		{
			if(Archivables == null)
			{
				throw new ArgumentNullException(ctz.Get(144031));
			}
			if(MessageMetaList == null)
			{
				throw new ArgumentNullException(ctz.Get(144048));
			}
			// An empty list is rejected separately, with ArgumentOutOfRangeException under the
			// same parameter-name key as the null case.
			if(MessageMetaList.Length == 0)
			{
				throw new ArgumentOutOfRangeException(ctz.Get(144048));
			}
			foreach(apk Meta in MessageMetaList)
			{
				rb.hnq(Meta.oad, ctz.Get(144057));
				rb.hnu(Meta.oae, ctz.Get(144078));
				rb.hnw(Meta.oaf, ctz.Get(144103));
			}

			// IsAdmin is passed first; each message's oad then goes to the xtz predicate inside
			// the open scope.
			Session.ugy(IUserPrivilegesStatic.IsAdmin);
			using(bkc Scope1 = ukk(ctz.Get(67556)))
			{
				foreach(apk Meta2 in MessageMetaList)
				{
					Session.ugy(theUserItem => Scope1.Instance.xtz(theUserItem, Meta2.oad));
					wx.iwb(Meta2.oae);
					wx.iwd(Meta2.oaf);
				}


				// The session argument is passed as null here, and LicenseInfo is supplied from
				// this class.
				apj[] Result = Scope1.Instance.xpd(null, Archivables, MessageMetaList, ReferTo, LicenseInfo, ScheduledArchiveTimestampLocal);
				// bjz.uik receives the number of returned entries, which may differ from the
				// number of metadata entries sent.
				bjz.uik(Result.Length);
				return Result;
			}
		}

		/// <summary>
		/// A null ScheduledFolderRelPath is allowed past rb.hnr; the branch below then passes
		/// IsAdmin instead of the per-folder xtz predicate.
		/// </summary>
		void aku<bjs>.xpg(bjs Session, string ScheduledFolderRelPath)
		{
			rb.hnr(ScheduledFolderRelPath, ctz.Get(6905));
			Session.ugy(IUserPrivilegesStatic.CreateScheduledArchiveJobs);
			using(bkc Scope1 = ukk(ctz.Get(67577)))
			{
				if(ScheduledFolderRelPath == null)
				{
					Session.ugy(IUserPrivilegesStatic.IsAdmin);
				}
				else
				{
					Session.ugy(theUserItem => Scope1.Instance.xtz(theUserItem, ScheduledFolderRelPath));
				}

				Scope1.Instance.xpg(ScheduledFolderRelPath);
			}
		}

		/// <summary>
		/// Runs one search per (user name, archive ID) pair and accumulates all hits into one aqv.
		/// Each pair gets its own scope from ukk, so Scope1 only decides which users and archives
		/// to search.
		/// </summary>
		aqv aku<bjs>.SearchMessages(bjs Session, Guid ProgressID, MessageSearchCriteria Criteria, bool RetrieveDetails)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			// Only None and EvaluatedUtc date ranges are accepted; any other value throws before
			// progress reporting starts.
			if((Criteria.ojv != MessageSearchCriteria.DateRangeEnum.None) && (Criteria.ojv != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc))
			{
				throw new ArgumentException(ctz.Get(144128));
			}
			// Naming a specific archive in oko requires IsAdmin; without it every ID from xph is
			// searched.
			if(Criteria.oko.HasValue)
			{
				Session.ugy(IUserPrivilegesStatic.IsAdmin);
			}
			// okk is normalized in place on the caller's Criteria. When xb.iyl yields null, okn is
			// set to true, and the audit entry later records these modified values.
			Criteria.okk = xb.iyl(Criteria.okk);
			if(Criteria.okk == null)
			{
				Criteria.okn = true;
			}
			aqv Result = new aqv();
			// Terminal.lww runs before the try, and the finally block always calls
			// Terminal.lxe(true), even when a part search throws.
			Terminal.lww(ProgressID);
			try
			{
				int[] ArchiveIDs;
				string[] UserNames;
				using(bkc Scope1 = ukk(ctz.Get(67978)))
				{
					if(Criteria.oko.HasValue)
					{
						ArchiveIDs = new int[] { Criteria.oko.Value };
					}
					else
					{
						ArchiveIDs = Scope1.Instance.xph();
					}
					// User selection has three cases: a named user after the xtz predicate passes;
					// admins; and everyone else, who gets the names returned by xra for their own
					// user name.
					if(Criteria.okk != null)
					{
						Session.ugy(theUserItem => Scope1.Instance.xtz(theUserItem, Criteria.okk));
						UserNames = new string[] { Criteria.okk };
					}
					else if(Session.Session.UserIsAdmin)
					{
						// When xpi accepts the criteria, the names come from the child folders one
						// level below the head folder returned by xpk. Each child name is passed
						// through apv.ofy.
						if(Scope1.Instance.xpi(Criteria))
						{
							List<string> FolderCrawlList = new List<string>();
							FolderTreeNode HeadFolder = Scope1.Instance.xpk(Session.Session.UserName, null, 1, true);
							if(HeadFolder.HasChildFolders)
							{
								foreach(FolderTreeNode Node in HeadFolder.ChildFolders)
								{
									FolderCrawlList.Add(apv.ofy(Node.Name));
								}
							}
							UserNames = FolderCrawlList.ToArray();
						}
						else
						{
							// When uli returns false the array holds one null entry, so the loop
							// below still runs once per archive with okk set to null.
							UserNames = uli(Session) ? Scope1.Instance.xra(Session.Session.UserName).ToArray() : new string[1];
						}
					}
					else
					{
						UserNames = Scope1.Instance.xra(Session.Session.UserName).ToArray();
					}
				}

				// Users form the outer loop. With 2 users and 3 archives the steps run 0 to 5 of a
				// total of 6, and every archive of the first user is searched before the second
				// user starts.
				for(int UserIndex = 0; UserIndex < UserNames.Length; UserIndex++)
				{
					for(int ArchiveIndex = 0; ArchiveIndex < ArchiveIDs.Length; ArchiveIndex++)
					{
						// The step index is UserIndex * ArchiveIDs.Length + ArchiveIndex. For user
						// 1 and archive 2 of 3 archives that gives 1 * 3 + 2 = 5, passed with the
						// total 2 * 3 = 6.
						Terminal.lwy(jol.joo(UserIndex * ArchiveIDs.Length + ArchiveIndex, UserNames.Length * ArchiveIDs.Length));
						Terminal.lxc();
						ukj();
						// PartCriteria comes from Criteria.oks(), and only its okk and oko are
						// replaced. Criteria itself keeps the values that the audit entry below
						// records.
						MessageSearchCriteria PartCriteria = Criteria.oks();
						PartCriteria.okk = UserNames[UserIndex];
						PartCriteria.oko = ArchiveIDs[ArchiveIndex];
						DebugLog.hbj(ctz.Get(144225), PartCriteria.okk, PartCriteria.oko);
						using(bkc Scope2 = ukk(ctz.Get(67978)))
						{
							Scope2.Instance.xpj(PartCriteria, Result, RetrieveDetails);
						}
					}
				}
				// MessageCount is taken from the accumulated hit count after all parts have
				// finished.
				Result.MessageCount = Result.Count;
				Terminal.lwy(100);
			}
			finally
			{
				Terminal.lxe(true);
			}
			// The audit entry is written only when the whole search completed; an exception skips
			// it.
			if(ulj(Session, AuditEventType.MessageSearch))
			{
				string DateRange = null;
				// The date range is written only for EvaluatedUtc: ojw and ojx, each formatted by
				// wv.ivg and joined by a fixed separator.
				if(Criteria.ojv == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
				{
					DateRange = wv.ivg(Criteria.ojw) + ctz.Get(28365) + wv.ivg(Criteria.ojx);
				}
				string Priority;
				// Any priority other than Low, Normal or High is logged as null.
				switch(Criteria.okh)
				{
					case MessageSearchCriteria.PriorityEnum.Low:
						Priority = ctz.Get(59874);
						break;
					case MessageSearchCriteria.PriorityEnum.Normal:
						Priority = ctz.Get(76466);
						break;
					case MessageSearchCriteria.PriorityEnum.High:
						Priority = ctz.Get(59865);
						break;
					default:
						Priority = null;
						break;
				}
				ulk(Session, AuditEventType.MessageSearch,
					ctz.Get(77750), Criteria.ojj,
					ctz.Get(77759), Criteria.ojk,
					ctz.Get(77776), Criteria.ojl,
					ctz.Get(77801), Criteria.ojm,
					ctz.Get(77826), Criteria.ojn,
					ctz.Get(77851), Criteria.ojo,
					ctz.Get(59782), Criteria.ojp,
					ctz.Get(59817), Criteria.ojq,
					ctz.Get(77884), DateRange,
					ctz.Get(78114), Criteria.okf,
					ctz.Get(59913), Priority,
					ctz.Get(78135), Criteria.oki,
					ctz.Get(78148), Criteria.okj,
					ctz.Get(78161), Criteria.okk,
					ctz.Get(78170), Criteria.okn,
					ctz.Get(78191), Criteria.oko);
			}
			return Result;
		}

		/// <summary>
		/// Reads the scheduled archive jobs for a folder and also writes them to a history file.
		/// The history file is written after the scope is disposed, so it is written only if the
		/// read succeeded.
		/// </summary>
		aoc aku<bjs>.xpr(bjs Session, string ScheduledFolderRelPath)
		{
			rb.hnq(ScheduledFolderRelPath, ctz.Get(6905));
			Session.ugy(IUserPrivilegesStatic.CreateScheduledArchiveJobs);
			aoc originalArchiveJobs;
			using(bkc Scope1 = ukk(ctz.Get(67722)))
			{
				Session.ugy(theUserItem => Scope1.Instance.xtz(theUserItem, ScheduledFolderRelPath));
				originalArchiveJobs = Scope1.Instance.xpl(ScheduledFolderRelPath);
			}
			// The file name uses only the first element of apv.ofv's result. Folders sharing that
			// first element therefore map to the same file name.
			string[] HeadFolder = apv.ofv(ScheduledFolderRelPath);
			string HistoryFolderPath = GetHistoryFolderPath();
			// CreateDirectory does nothing when the folder already exists, so it is safe to call
			// on every invocation.
			Directory.CreateDirectory(HistoryFolderPath);
			bjy.uic(Path.Combine(HistoryFolderPath, ctz.Get(144282) + wf.ire(HeadFolder[0]) + ctz.Get(144295)), ScheduledFolderRelPath, originalArchiveJobs);
			return originalArchiveJobs;
		}

		/// <summary>
		/// The history folder is a fixed subfolder under uje.
		/// </summary>
		private string GetHistoryFolderPath()
		{
			return Path.Combine(uje, ctz.Get(144304));
		}

		/// <summary>
		/// Admin-only lookup of one folder node. IsReadOnly is passed to xpk together with the
		/// relative path and a null user name.
		/// </summary>
		aqf aku<bjs>.xpx(bjs Session, string FolderRelPath, bool IsReadOnly, bool Fsck)
		{
			rb.hnq(FolderRelPath, ctz.Get(6905));
			Session.ugy(IUserPrivilegesStatic.IsAdmin);
			using(bkc Scope1 = ukk(ctz.Get(67705)))
			{
				Session.ugy(theUserItem => Scope1.Instance.xtz(theUserItem, FolderRelPath));
				return Scope1.Instance.xpk(null, FolderRelPath, IsReadOnly);
			}
		}

		/// <summary>
		/// Both out values are filled inside the scope, after the xtx predicate for DatabaseID
		/// passes.
		/// </summary>
		void aku<bjs>.xpy(bjs Session, int DatabaseID, long EvaluatedUtcTicks, bool RetrieveHeaderString, bool ResetRetrievedFlag, out MessageArchiveInfo Result, out eh.age RetrievedHeader)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			using(bkc Scope1 = ukk(ctz.Get(67760)))
			{
				Session.ugy(theUserItem => Scope1.Instance.xtx(theUserItem, DatabaseID));
				Scope1.Instance.xpm(DatabaseID, EvaluatedUtcTicks, RetrieveHeaderString, ResetRetrievedFlag, out Result, out RetrievedHeader);
			}
			// The header string is filtered by afq.kyg using the caller's admin flag and
			// Result.oaz. When RetrieveHeaderString is false, RetrievedHeader is returned as xpm
			// produced it.
			if(RetrieveHeaderString)
			{
				RetrievedHeader.HeaderString = afq.kyg(RetrievedHeader.HeaderString, Session.Session.UserIsAdmin, (aqc)Result.oaz);
			}
			// A content-retrieve audit entry is written only when the header was fetched and the
			// retrieved flag was reset.
			if(RetrieveHeaderString && ResetRetrievedFlag)
			{
				if(ulj(Session, AuditEventType.MessageRetrieveContent))
				{
					ulk(Session, AuditEventType.MessageRetrieveContent, ctz.Get(78191), DatabaseID, ctz.Get(143909), EvaluatedUtcTicks);
				}
			}
		}

		/// <summary>
		/// Returns the stream from xpn; unlike xqc and xqd, neither this method nor xqb writes an
		/// audit entry.
		/// </summary>
		MSMemoryStream aku<bjs>.xpz(bjs Session, int DatabaseID, long EvaluatedUtcTicks, long Offset)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			using(bkc Scope1 = ukk(ctz.Get(67888)))
			{
				Session.ugy(theUserItem=>Scope1.Instance.xtx(theUserItem, DatabaseID));
				return Scope1.Instance.xpn(DatabaseID, EvaluatedUtcTicks, Offset);
			}
		}

		long aku<bjs>.xqb(bjs Session, int DatabaseID, long EvaluatedUtcTicks, long Offset)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			using(bkc Scope1 = ukk(ctz.Get(67929)))
			{
				Session.ugy(theUserItem=>Scope1.Instance.xtx(theUserItem, DatabaseID));
				return Scope1.Instance.xpo(DatabaseID, EvaluatedUtcTicks, Offset);
			}
		}

		/// <summary>
		/// The audit entry records DatabaseID and EvaluatedUtcTicks after the stream was obtained.
		/// </summary>
		MSMemoryStream aku<bjs>.xqc(bjs Session, int DatabaseID, long EvaluatedUtcTicks, long Offset)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			MSMemoryStream Result;
			using(bkc Scope1 = ukk(ctz.Get(67781)))
			{
				Session.ugy(theUserItem=>Scope1.Instance.xtx(theUserItem, DatabaseID));
				Result = Scope1.Instance.xpp(DatabaseID, EvaluatedUtcTicks, Offset);
			}
			if(ulj(Session, AuditEventType.MessageRetrieveContent))
			{
				ulk(Session, AuditEventType.MessageRetrieveContent, ctz.Get(78191), DatabaseID, ctz.Get(143909), EvaluatedUtcTicks);
			}
			return Result;
		}

		/// <summary>
		/// xpr receives true in its last argument for non-admin sessions.
		/// </summary>
		MSMemoryStream aku<bjs>.xqd(bjs Session, int DatabaseID, long EvaluatedUtcTicks, bool RetrieveMhtFlags)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			MSMemoryStream Result;
			using(bkc Scope1 = ukk(ctz.Get(67818)))
			{
				Session.ugy(theUserItem=>Scope1.Instance.xtx(theUserItem, DatabaseID));
				Result = Scope1.Instance.xpr(DatabaseID, EvaluatedUtcTicks, RetrieveMhtFlags, !Session.Session.UserIsAdmin);
			}
			if(ulj(Session, AuditEventType.MessageRetrieveContent))
			{
				ulk(Session, AuditEventType.MessageRetrieveContent, ctz.Get(78191), DatabaseID, ctz.Get(143909), EvaluatedUtcTicks);
			}
			return Result;
		}

		/// <summary>
		/// The header string from xpq goes through afq.kyg with the aqc value that xpq returned for
		/// the same message.
		/// </summary>
		string aku<bjs>.xqh(bjs Session, int DatabaseID, long EvaluatedUtcTicks)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			aqc MessageHeaderDb;
			string Result;
			using(bkc Scope1 = ukk(ctz.Get(67855)))
			{
				Session.ugy(theUserItem=>Scope1.Instance.xtx(theUserItem, DatabaseID));
				Result = Scope1.Instance.xpq(DatabaseID, EvaluatedUtcTicks, out MessageHeaderDb);
				Result = afq.kyg(Result, Session.Session.UserIsAdmin, MessageHeaderDb);
			}
			return Result;
		}

		/// <summary>
		/// Returns true early for Service Provider Edition users whose name starts with a fixed
		/// prefix. Otherwise it returns false when uke.AdminPreviewBlocked is false, and true when
		/// the owner cannot be determined or differs from the session user.
		/// </summary>
		bool aku<bjs>.xqi(bjs Session, int DatabaseID, long EvaluatedUtcTicks)
		{
			Session.ugy(IUserPrivilegesStatic.IsUser);
			if((ujd.ProductType == ProductType.ServiceProviderEdition) && Session.Session.UserName.StartsWith(ctz.Get(105830), StringComparison.Ordinal))
			{
				return true;
			}
			// ulg is called before uke.AdminPreviewBlocked is read.
			ulg();
			if(uke.AdminPreviewBlocked == false)
			{
				return false;
			}
			using(bkc Scope1 = ukk(ctz.Get(67664)))
			{
				string[] GetOwnerNameResult = apv.ofv(Scope1.Instance.xoy(DatabaseID, EvaluatedUtcTicks));
				if((GetOwnerNameResult == null) || (GetOwnerNameResult.Length == 0))
				{
					return true;
				}
				// The != comparison is ordinal and case-sensitive. An owner "bob" and a session
				// user "Bob" therefore count as different.
				return (GetOwnerNameResult[0] != Session.Session.UserName);
			}
		}

		/// <summary>
		/// Only UserName, FullName and ClientCulture32 pass through xb.iyl; ClientUICulture32 and
		/// UserAgent go to xps as given.
		/// </summary>
		void aku<bjs>.xqj(bjs Session, string UserName, string FullName, string ClientCulture32, string ClientUICulture32, string UserAgent, MSMemoryStream Content)
		{
			Session.ugy(IUserPrivilegesStatic.IsAdmin);

			rb.hno(UserName, ctz.Get(144321));
			rb.hnn(FullName, ctz.Get(33235));
			rb.hnp(ClientCulture32, ctz.Get(144350));
			rb.hno(ClientUICulture32, ctz.Get(144363));
			rb.hno(UserAgent, ctz.Get(144388));
			UserName = xb.iyl(UserName);
			FullName = xb.iyl(FullName);
			ClientCulture32 = xb.iyl(ClientCulture32);
			using(bkc Scope1 = ukk(ctz.Get(67999)))
			{
				Scope1.Instance.xps(UserName, FullName, ClientCulture32, ClientUICulture32, UserAgent, Content);
			}
		}

		void aku<bjs>.NoOperation(bjs Session)
		{
		}

		/// <summary>
		/// Returns a new session ID, or null for any rejected attempt. The one exception is a
		/// non-admin login while ujp is set, which throws instead.
		/// </summary>
		MSBinaryString? akq.xqm(aqn RemoteInfo, ref string UserName, string Password, string ClientCultureName, string ClientUICultureName, string UserAgent, string MachineName, akl Flags)
		{
			// Lowercasing happens before any other check, so the caller's ref variable receives
			// the lowercased name even when the login is rejected.
			if(UserName != null)
			{
				UserName=UserName.ToLowerInvariant();
			}
			if(RemoteInfo == null)
			{
				throw new ArgumentNullException(ctz.Get(137267));
			}
			rb.hnn(RemoteInfo.IPAddress, ctz.Get(144413));
			rb.hnt(UserName, ctz.Get(6140));
			rb.hoc(Password, ctz.Get(6627));
			rb.hno(ClientCultureName, ctz.Get(144442));
			rb.hno(ClientUICultureName, ctz.Get(144463));
			rb.hno(UserAgent, ctz.Get(6153));
			rb.hno(MachineName, ctz.Get(5880));

			// Under IssueAntiXsrfChallenge, a name is required and a password must not be sent.
			// Such a request reaches xqj with a null password.
			if(wc.iqh(Flags, akl.IssueAntiXsrfChallenge))
			{
				if(UserName == null)
				{
					return null;
				}

				if(Password != null)
				{
					return null;
				}
			}

			if(wc.iqh(Flags, akl.IssueAntiXsrfChallenge) == false)
			{
				if((UserName == ctz.Get(2752)) && (Password == ctz.Get(2752)) && (RemoteInfo.IPAddressIsLoopback == false))
				{
					// Blank user/password is only allowed from loopback sender.
					return null;
				}
			}

			// If the UserName parameter is null, then integrated Windows authentication is to be used.
			bool IntegratedAuth = false;
			// A null UserName can only arrive here without the challenge flag, because the
			// challenge branch returned earlier for a null name.
			if(UserName == null)
			{
				if(RemoteInfo.IdentitySid == null)
				{
					return null;
				}
				using(bkc Scope1 = ukk(ctz.Get(79871)))
				{
					UserName = Scope1.Instance.xqi(RemoteInfo.IdentitySid);
				}

				if(UserName == null)
				{
					return null;
				}

				// Password is considered to be unavailable under integrated authentication.
				Password = null;
				IntegratedAuth = true;
			}

			if(!IntegratedAuth)
			{
				if(wc.iqh(Flags, akl.IssueAntiXsrfChallenge) == false)
				{
					if(Password == null)
					{
						return null;
					}
				}
			}

			bool Success;
			int LoginResultID;
			string FullNameOfUser;
			bool LoginResultAdmin;
			UserRights LoginResultRights;
			UserAuth LoginResultAuth;
			using(bkc Scope1 = ukk(ctz.Get(79871)))
			{
				// Only password logins without the challenge flag pass true.
				bool IsAllowedToSetFullDuration = (IntegratedAuth == false) && (wc.iqh(Flags, akl.IssueAntiXsrfChallenge) == false);
				Success = Scope1.Instance.xqj(UserName, Password, RemoteInfo.IPAddress, IsAllowedToSetFullDuration, out LoginResultID, out FullNameOfUser, out LoginResultAdmin, out LoginResultRights, out LoginResultAuth);
			}
			// Success is revoked for non-admins whose rights lack the Login bit; admins pass
			// regardless of their rights.
			if(Success && (LoginResultAdmin == false) && ((LoginResultRights & UserRights.Login) != UserRights.Login))
			{
				Success = false;
			}
			// Only a successful non-admin login throws here; failed logins continue and are
			// audited as failures.
			if(Success && ujp)
			{
				if(LoginResultAdmin == false)
				{
					DebugLog.hbk(ctz.Get(144484));
					throw new LoginDisabledBySafeModeException(bni.LoginErrorSafeModeActive);
				}
			}

			// The session record is built even on failure, so the audit entry below can describe
			// the attempt.
			bng MResult = new bng();
			MResult.SessionID = CreateSessionId();
			// The token comes from a second, separate CreateSessionId call. Its 20 bytes encode to
			// 28 Base64 characters, ending in one '='.
			MResult.AntiXsrfToken = Convert.ToBase64String(CreateSessionId().ToByteArray());
			// Interlocked.Read gives an atomic 64-bit read of ukd.
			MResult.UserInfoVersion = Interlocked.Read(ref ukd);
			MResult.UserName = UserName;
			MResult.UserFullName = FullNameOfUser;
			MResult.UserIsAdmin = LoginResultAdmin;
			MResult.UserRights = LoginResultRights;
			MResult.ClientCulture = ClientCultureName;
			MResult.ClientUICulture = ClientUICultureName;
			MResult.UserAgent = UserAgent;
			MResult.MachineName = MachineName;
			MResult.IPAddress = RemoteInfo.IPAddress;
			MResult.vqi = wc.iqh(Flags, akl.RestrictTrustPeriodInWebInterface);
			// The audit entry records the Success flag, so failed attempts are logged as well,
			// unless IgnoreAuditLog is set.
			if(!wc.iqh(Flags, akl.IgnoreAuditLog))
			{
				bjs Session = new bjs(ujd.ProductType, RemoteInfo, MResult, ReferenceEquals(MResult, ujj));
				if(ulj(Session, AuditEventType.SessionLogin))
				{
					using(bkc dbScope = ukk(ctz.Get(79871)))
					{
						ull(Session, AuditEventType.SessionLogin, Success, dbScope);
					}
				}
			}
			// Only successful logins reach bnh.vrm.vrq.
			if(Success)
			{
				bnh.vrm.vrq(MResult);
				DebugLog.hbj(ctz.Get(144553), UserName, FullNameOfUser, LoginResultAdmin);
				return MResult.SessionID;
			}
			else
			{
				DebugLog.hbl(ctz.Get(144614), UserName);
				return null;
			}
		}

		/// <summary>
		/// Checks the new password with ulq and verifies the current one through xqj before calling
		/// xqe.
		/// </summary>
		void aku<bjs>.xqk(bjs Session, string CurrentPassword, string NewPassword)
		{
			rb.hob(CurrentPassword, ctz.Get(41456));
			rb.hob(NewPassword, ctz.Get(144683));

			Session.ugy(IUserPrivilegesStatic.IsUser);
			Session.ugy(IUserPrivilegesStatic.CanChangePassword);

			string UserName = Session.Session.UserName;

			// ulq runs before the current password is verified.
			ulq(NewPassword, UserName);

			using(bkc Scope1 = ukk(ctz.Get(68651)))
			{
				int UserID;
				string FullNameUnneeded;
				bool Dummy;
				UserRights UserRightsUnneeded;
				UserAuth UserAuth;
				bool IsValidUserPasswordCombination = Scope1.Instance.xqj(UserName, CurrentPassword, Session.RemoteInfo.IPAddress, true, out UserID, out FullNameUnneeded, out Dummy, out UserRightsUnneeded, out UserAuth);
				if(IsValidUserPasswordCombination == false)
				{
					throw new UserErrorException(bni.ChangePwdOldIncorrect, ApiErrorCode.AuthenticationFailed);
				}
				else
				{
					// DirectoryServices accounts are refused with Conflict even when the current
					// password is correct.
					if(UserAuth == UserAuth.DirectoryServices)
					{
						throw new ServerException(ctz.Get(144700), ApiErrorCode.Conflict);
					}
					Scope1.Instance.xqe(UserName, NewPassword, UserID);
				}
			}
			// The audit entry is written only after xqe returned without throwing.
			if(ulj(Session, AuditEventType.UserSetPassword))
			{
				ulk(Session, AuditEventType.UserSetPassword, ctz.Get(144793), UserName);
			}
		}

		/// <summary>
		/// The audit entry and debug log are written before the session ID is passed to
		/// bnh.vrm.vrr.
		/// </summary>
		void aku<bjs>.xql(bjs Session)
		{
			if(ulj(Session, AuditEventType.SessionLogout))
			{
				ulk(Session, AuditEventType.SessionLogout);
			}
			DebugLog.hbj(ctz.Get(144806), Session.Session.UserName, Session.Session.UserFullName);
			bnh.vrm.vrr(Session.Session.SessionID);
		}

		/// <summary>
		/// Passes the ID straight to vrr, with no audit entry or log line.
		/// </summary>
		void akq.xql(MSBinaryString SessionID)
		{
			bnh.vrm.vrr(SessionID);
		}

		string aku<bjs>.xqn(bjs Session)
		{
			return Session.Session.UserName;
		}

		bool aku<bjs>.xqo(bjs Session)
		{
			return Session.Session.UserIsAdmin;
		}

		string aku<bjs>.xtk(bjs Session)
		{
			return Session.Session.AntiXsrfToken;
		}

		/// <summary>
		/// Returns only the result of xqj; all out values are discarded.
		/// </summary>
		bool aku<bjs>.xqq(bjs Session, string UserName, string Password)
		{
			using(bkc Scope1 = ukk(ctz.Get(68813)))
			{
				int UserID;
				string FullNameUnneeded;
				UserRights UserRightsUnneeded;
				bool Dummy;
				UserAuth UserAuth;
				bool IsValidUserPasswordCombination = Scope1.Instance.xqj(UserName, Password, Session.RemoteInfo.IPAddress, true, out UserID, out FullNameUnneeded, out Dummy, out UserRightsUnneeded, out UserAuth);
				return IsValidUserPasswordCombination;
			}
		}

		/// <summary>
		/// The predicate reads IsAdmin from the user item rather than passing
		/// IUserPrivilegesStatic.IsAdmin.
		/// </summary>
		anf[] aku<bjs>.xqr(bjs Session)
		{
			Session.ugy(theUserItem=>theUserItem.IsAdmin);
			return bnh.vrm.vru();
		}

		/// <summary>
		/// Attaches a file group and returns the ID from xng. That ID leads the audit parameters,
		/// followed by the name, the non-null group parameters and LatentState.
		/// </summary>
		int aku<bjs>.xqt(bjs Session, string FileGroupName, aok FileGroupParameters, RalviRio.Common.Types.FileGroupState LatentState)
		{
			rb.hnn(FileGroupName, ctz.Get(6446));
			if(FileGroupParameters == null)
			{
				throw new ArgumentNullException(ctz.Get(37668));
			}
			Session.ugy(IUserPrivilegesStatic.IsAdmin);
			int Result;
			using(bkc Scope1 = ukk(ctz.Get(66401)))
			{
				Result = Scope1.Instance.xng(FileGroupName, FileGroupParameters, LatentState);
			}
			if(ulj(Session, AuditEventType.FileGroupAttach))
			{
				List<object> Params = new List<object>();
				Params.Add(ctz.Get(78191));
				Params.Add(Result);
				Params.Add(ctz.Get(141297));
				Params.Add(FileGroupName);
				AddFileGroupParameters(FileGroupParameters, Params);
				Params.Add(ctz.Get(144856));
				Params.Add(LatentState);
				ulk(Session, AuditEventType.FileGroupAttach, Params.ToArray());
			}
			return Result;
		}

		/// <summary>
		/// Calls noz on the given object and returns the same instance.
		/// </summary>
		aok aku<bjs>.xqu(bjs Session, aok FileGroupParameters)
		{
			if(FileGroupParameters == null)
			{
				throw new ArgumentNullException(ctz.Get(37668));
			}
			FileGroupParameters.noz();
			return FileGroupParameters;
		}

		#endregion

		#region Shared

		/// <summary>
		/// Fills 20 bytes from ukb while holding ukc, so concurrent callers never use ukb at the
		/// same time. A new GUID then overwrites bytes 0 to 15, leaving only bytes 16 to 19 from
		/// ukb.
		/// </summary>
		private static MSBinaryString CreateSessionId()
		{
			byte[] MResult = new byte[20];
			lock(ukc)
			{
				ukb.GetBytes(MResult);
			}

			Buffer.BlockCopy(Guid.NewGuid().ToByteArray(), 0, MResult, 0, 16);
			return new MSBinaryString(MResult);
		}

		/// <summary>
		/// Appends label/value pairs in alternating order, skipping null values. For example, with
		/// only ServerName and DatabaseName set, four entries are added.
		/// </summary>
		private static void AddFileGroupParameters(aok AnnotationMap, List<object> targetList)
		{
			Action<string, string> Addr = delegate(string UiName, string Val) {
				if(Val != null)
				{
					targetList.Add(UiName);
					targetList.Add(Val);
				}
			};
			Addr(ctz.Get(74638), AnnotationMap.Type);
			Addr(ctz.Get(45975), AnnotationMap.ServerName);
			Addr(ctz.Get(144839), AnnotationMap.DatabaseName);
			Addr(ctz.Get(76881), AnnotationMap.DatabasePath);
			Addr(ctz.Get(144793), AnnotationMap.UserName);
			Addr(ctz.Get(76851), AnnotationMap.ContentPath);
			Addr(ctz.Get(76868), AnnotationMap.IndexPath);
		}

		#endregion
	}
}
