/*
 * Implements the administration service's commands, jobs, searches and update-check settings as
 * explicit interface methods. Most methods first pass a cached privilege predicate to context.ugy,
 * then work through a database handle from ukk that a using block disposes. Console commands run
 * on a delegate thread while the calling thread polls their progress and forwards it to the
 * Terminal. Job methods combine stored jobs from the database with live statuses from ujn, and
 * search methods forward to ujt together with the session user name. On the ServiceProviderEdition
 * product type, untagged commands and the update-check settings are refused, and a cloud archive
 * admin may touch only jobs whose Owner equals the name from az.ctz.Get(81080).
 */
using eq;
using bu;
using dd;
using dg;
using dk;
using dm;
using dr;
using fz;
using gn;
using hf;
using hi;
using hp;
using hr;
using hv;
using hy;
using ig;
using io.jx;
using io.ng;
using iz;
using jz;
using kk;
using m.qi;
using RalviRio.ApiCommon;
using RalviRio.Common.Security;
using RalviRio.Common.AzureAccess;
using RalviRio.Common.Instrumentation;
using RalviRio.Common.Interfaces;
using RalviRio.Common.IO;
using RalviRio.Common.Policy;
using RalviRio.Common.Search;
using RalviRio.Common.Search.Matches;
using RalviRio.Common.Security.Asn1;
using RalviRio.Common.Security.Signing;
using RalviRio.Common.Transport;
using RalviRio.Common.Types;
using RalviRio.Common.Utility;
using RalviRio.ElasticSearch;
using RalviRio.ServiceFoundation.ArchiveSearchWorker;
using RalviRio.ServiceFoundation.GoogleDriveMonitor;
using RalviRio.ServiceFoundation.ImportData;
using RalviRio.ServiceFoundation.JobScheduler;
using RalviRio.ServiceFoundation.OSSearch;
using RalviRio.ServiceFoundation.SearchWorker;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;
using RalviRio.Common.ConnectorBuilder;
using RalviRio.Common.Google;
using RalviRio.ServiceFoundation.ActivityLogWatcher;

namespace RalviRio.ServiceFoundation{
	public sealed partial class RalviRioServiceFoundation:IDisposable,bu.aku<fz.bjs>,bu.akq{
		
		/// <summary>
		/// Runs one console command and streams its progress to the terminal given by terminalId.
		/// It returns the command's result as indented JSON, or null when the worker left no
		/// result. The command itself runs on a pool thread through state.vku while this thread
		/// polls state.vks. The finally block calls Terminal.lxe(true) on every path through the
		/// try, including exceptions.
		/// </summary>
		string bu.aku<fz.bjs>.__nd03c261c782f98c95f5d206e(fz.bjs context,System.Guid terminalId,string commandName,RalviRio.Common.Types.PropertySet arguments){
			hf.rb.hnn(commandName,az.ctz.Get(10045));
			if(arguments == null){
				throw new System.ArgumentNullException(az.ctz.Get(9732));
			}
			// The predicate delegate is built on first use and kept in a static field, so later
			// calls reuse it. Every privilege check below follows the same pattern.
			context.ugy(RalviRioServiceFoundation.bki.utz ?? (RalviRioServiceFoundation.bki.utz = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vda)));
			// This call sits before the try, so Terminal.lxe(true) in the finally runs only after
			// it has succeeded.
			RalviRio.Common.IO.Terminal.lww(terminalId);
			try{
				// state is the object shared with the worker delegate. vkt holds this service, vkr
				// the command found by name, vks the progress object, and vko and vkp the caller's
				// remote info and session ID. vkq starts as null and is read as the result once
				// the worker has ended.
				RalviRioServiceFoundation.bmp state = new RalviRioServiceFoundation.bmp();
				state.vkt = this;
				state.vkr = ujl.fxb(commandName);
				// On ServiceProviderEdition a command may run only if its Tags contain the string
				// from az.ctz.Get(147557). The listing method applies the same test, so it lists
				// only commands that can actually run here.
				if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition && System.Array.IndexOf<string>(state.vkr.Tags,az.ctz.Get(147557)) == -1){
					throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
				}
				System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection();
				// Each argument is converted to a string before it is added. Keys whose converted
				// value is null are skipped, so the collection has no entry for them at all.
				foreach(string key in arguments.Keys){
					string value = eq.xb.iyl(arguments[key]);
					if(value != null){
						parameters.Add(key,value);
					}
				}
				state.vks = new dr.jx(context.RemoteInfo,null,null,commandName,parameters);
				state.vkq = null;
				state.vko = context.RemoteInfo;
				state.vkp = context.Session.SessionID;
				System.Action run = new System.Action(state.vku);
				// BeginInvoke runs vku on a thread-pool thread. EndInvoke below waits for it and
				// rethrows any exception the worker raised, but only after the polling loop has
				// ended.
				System.IAsyncResult asyncResult = run.BeginInvoke(null,null);
				// Starts at -1 and is then replaced by each returned StatusVersion, which is
				// passed to the next fvm call.
				int statusVersion = -1;
				bool running = true;
				while(running){
					// running is sampled before each poll. While the worker is busy, fvm may wait
					// up to 500 ms; once the worker is done, the wait is 0. The iteration that
					// first sees completion still polls once more, so status and log text produced
					// at the end are shown. The loop then exits, either through finished or
					// because running is now false.
					running = (asyncResult.IsCompleted == false);
					bool finished;
					dm.anh status = state.vks.fvm(statusVersion,running ? 500 : 0,out finished);
					RalviRio.Common.IO.Terminal.lwy(status.PercentProgress);
					RalviRio.Common.IO.Terminal.lwz(status.StatusText);
					// LogOutput may hold several lines, and each one is written to the terminal
					// separately.
					if(status.LogOutput != null){
						System.IO.StringReader reader = new System.IO.StringReader(status.LogOutput);
						string line;
						while((line = reader.ReadLine()) != null){
							RalviRio.Common.IO.Terminal.lwx(line);
						}
					}
					// A cancel request is forwarded through fuy. The loop keeps polling, so the
					// worker's final status is still displayed.
					if(RalviRio.Common.IO.Terminal.IsCancellationRequested){
						state.vks.fuy();
					}
					// StatusVersion is nullable, and .Value throws if a status arrives without a
					// version.
					statusVersion = status.StatusVersion.Value;
					if(finished){
						break;
					}
				}
				run.EndInvoke(asyncResult);
				if(state.vkq == null){
					return null;
				}
				Newtonsoft.Json.Linq.JToken token;
				// A result that is already a JToken is used as it is. Any other object is
				// serialized into a token with a default JsonSerializer, so both paths produce the
				// same indented text.
				if(state.vkq is Newtonsoft.Json.Linq.JToken){
					token = (Newtonsoft.Json.Linq.JToken)state.vkq;
				}
				else{
					Newtonsoft.Json.Linq.JTokenWriter writer = new Newtonsoft.Json.Linq.JTokenWriter();
					new Newtonsoft.Json.JsonSerializer().Serialize(writer,state.vkq);
					token = writer.Token;
				}
				return token.ToString(Newtonsoft.Json.Formatting.Indented);
			}
			finally{
				RalviRio.Common.IO.Terminal.lxe(true);
			}
		}
		
		/// <summary>
		/// Lists the commands the caller may run, one per line: the name, then each argument name
		/// after a space, with nullable arguments in square brackets. For example, command "export"
		/// with a required "path" and a nullable "limit" gives "export path [limit]". The same
		/// ServiceProviderEdition tag filter as in the run method is applied.
		/// </summary>
		string bu.aku<fz.bjs>.__nc98001bb6c0623b7edf41e2e(fz.bjs context){
			context.ugy(RalviRioServiceFoundation.bki.uua ?? (RalviRioServiceFoundation.bki.uua = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdb)));
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			foreach(string commandName in ujl.fxa()){
				dr.kb command = ujl.fxb(commandName);
				if(ujd.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition || System.Array.IndexOf<string>(command.Tags,az.ctz.Get(147557)) != -1){
					builder.Append(command.Name);
					foreach(dr.ju argument in command.Arguments){
						builder.Append(' ');
						if(argument.Nullable){
							builder.Append('[');
						}
						builder.Append(argument.Name);
						if(argument.Nullable){
							builder.Append(']');
						}
					}
					builder.AppendLine();
				}
			}
			return builder.ToString();
		}
		
		/// <summary>
		/// Creates or removes the built-in archive administrator account so that its presence
		/// matches enabled. If it already matches, the database is left alone, but ulb is still
		/// called and the audit event is still considered.
		/// </summary>
		void bu.aku<fz.bjs>.__n2d4dd6f491675eae17deb80c(fz.bjs context,bool enabled){
			context.ugy(RalviRioServiceFoundation.bki.uub ?? (RalviRioServiceFoundation.bki.uub = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdc)));
			using(fz.bkc database = ukk(az.ctz.Get(70077))){
				// Presence is decided by searching the user list from xpy(false,false) with the
				// cached predicate uuc.
				bool adminExists = (database.Instance.xpy(false,false).FindIndex(RalviRioServiceFoundation.bki.uuc ?? (RalviRioServiceFoundation.bki.uuc = new System.Predicate<RalviRio.Common.Types.UserInfo>(RalviRioServiceFoundation.bki.uni.vdd))) != -1);
				if(enabled != adminExists){
					if(enabled){
						// The account is created under the name from az.ctz.Get(81080), with the
						// password string returned by hu.aeb.kpu, UserRights.All and
						// UserAuth.Integrated.
						string password = hu.aeb.kpu(az.ctz.Get(81080));
						database.Instance.xqc(az.ctz.Get(81080),password,null,null,true,RalviRio.Common.Types.UserRights.All,RalviRio.Common.Types.UserAuth.Integrated,LicenseInfo);
					}
					else{
						// Removal is refused with an exception while xre still returns any entries
						// for this account, or while any stored job matches the cached predicate
						// uud. Only when both checks pass is the account deleted through xqg.
						if(database.Instance.xre(default(long?),az.ctz.Get(81080),default(char?)).Count > 0){
							throw new System.Exception(az.ctz.Get(147598));
						}
						if(System.Linq.Enumerable.Any<RalviRio.Common.Types.Job>(database.Instance.xta(default(long?)),RalviRioServiceFoundation.bki.uud ?? (RalviRioServiceFoundation.bki.uud = new System.Func<RalviRio.Common.Types.Job,bool>(RalviRioServiceFoundation.bki.uni.vde)))){
							throw new System.Exception(az.ctz.Get(147808));
						}
						database.Instance.xqg(az.ctz.Get(81080));
					}
				}
			}
			// Runs after the database handle has been disposed, whether or not anything changed.
			ulb();
			// The audit entry is written only when ulj reports that this event type is audited. It
			// records the enabled value that was requested.
			if(ulj(context,RalviRio.Common.Types.AuditEventType.UserSetArchiveAdminSetEnabled)){
				ulk(context,RalviRio.Common.Types.AuditEventType.UserSetArchiveAdminSetEnabled,new System.Object[]{az.ctz.Get(37365),enabled});
			}
		}
		
		/// <summary>
		/// Reports whether the archive administrator account exists, using the same kind of search
		/// over xpy(false,false) as the enable method.
		/// </summary>
		bool bu.aku<fz.bjs>.__n3c07d60cbc3dcb584a70810b(fz.bjs context){
			context.ugy(RalviRioServiceFoundation.bki.uue ?? (RalviRioServiceFoundation.bki.uue = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdf)));
			using(fz.bkc database = ukk(az.ctz.Get(70114))){
				return (database.Instance.xpy(false,false).FindIndex(RalviRioServiceFoundation.bki.uuf ?? (RalviRioServiceFoundation.bki.uuf = new System.Predicate<RalviRio.Common.Types.UserInfo>(RalviRioServiceFoundation.bki.uni.vdg))) != -1);
			}
		}
		
		/// <summary>
		/// Counts users and archives. userCount is the number of distinct user names that do not
		/// start with the prefix from az.ctz.Get(105830). archiveCount is the size of the union of
		/// those names with the names of the root folder's direct children. For example, users A, B
		/// and one prefixed name, with folders B and C, give userCount 2 and archiveCount 3.
		/// </summary>
		void bu.aku<fz.bjs>.__n474813a57d2fb3fb20e59d99(fz.bjs context,out int archiveCount,out int userCount){
			context.ugy(RalviRioServiceFoundation.bki.uug ?? (RalviRioServiceFoundation.bki.uug = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdh)));
			dm.asb users;
			RalviRio.Common.Types.FolderTreeNode rootFolder;
			using(fz.bkc database = ukk(az.ctz.Get(70192))){
				users = database.Instance.xpy(false,false);
				// Both reads happen inside one database handle; all counting is done after the
				// handle is disposed.
				rootFolder = database.Instance.__nf71f78df531de1792b77365f(null,null,1,false);
			}
			{
				System.Collections.Generic.HashSet<string> userNames = new System.Collections.Generic.HashSet<string>();
				foreach(RalviRio.Common.Types.UserInfo user in users){
					if(user.UserName.StartsWith(az.ctz.Get(105830),System.StringComparison.Ordinal) == false){
						userNames.Add(user.UserName);
					}
				}
				{
					System.Collections.Generic.HashSet<string> folderNames = new System.Collections.Generic.HashSet<string>();
					// HasChildFolders guards the loop, so a root folder without children adds
					// nothing to the set.
					if(rootFolder.HasChildFolders){
						foreach(RalviRio.Common.Types.FolderTreeNode folder in rootFolder.ChildFolders){
							folderNames.Add(folder.Name);
						}
					}
					// userCount must be taken before the union, because UnionWith changes
					// userNames in place.
					userCount = userNames.Count;
					userNames.UnionWith(folderNames);
					archiveCount = userNames.Count;
				}
			}
		}
		
		/// <summary>
		/// Returns every time zone the operating system reports, each wrapped in MSTimeZoneInfo. It
		/// makes no privilege check and does not use context.
		/// </summary>
		RalviRio.Common.Types.MSTimeZoneInfoList bu.aku<fz.bjs>.__n64ed765fb0b00411c7b62342(fz.bjs context){
			RalviRio.Common.Types.MSTimeZoneInfoList timeZones = new RalviRio.Common.Types.MSTimeZoneInfoList();
			foreach(System.TimeZoneInfo timeZone in System.TimeZoneInfo.GetSystemTimeZones()){
				timeZones.Add(new RalviRio.Common.Types.MSTimeZoneInfo(timeZone));
			}
			return timeZones;
		}
		
		/// <summary>
		/// Returns the first job that xta yields for jobId. If there is none, it throws a
		/// ServerException with ResourceNotFound.
		/// </summary>
		RalviRio.Common.Types.Job bu.aku<fz.bjs>.__nb54e8e1a5764f76ba49871d1(fz.bjs context,long jobId){
			context.ugy(RalviRioServiceFoundation.bki.uuh ?? (RalviRioServiceFoundation.bki.uuh = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdi)));
			using(fz.bkc database = ukk(az.ctz.Get(70242))){
				RalviRio.Common.Types.Job job = System.Linq.Enumerable.FirstOrDefault<RalviRio.Common.Types.Job>(database.Instance.xta(new long?(jobId)));
				if(job == null){
					throw new RalviRio.Common.Interfaces.ServerException(string.Format(az.ctz.Get(147986),jobId),RalviRio.Common.Interfaces.ApiErrorCode.ResourceNotFound);
				}
				return job;
			}
		}
		
		/// <summary>
		/// Deletes a job. A job that ujn.wfk reports is refused for every caller, before any
		/// ownership check is made. For a cloud archive admin, a missing job returns silently and a
		/// job owned by anyone else is refused. After xtb, ujn.wff is called while the handle is
		/// still open.
		/// </summary>
		void bu.aku<fz.bjs>.__na1ddd2c4557236264c94eb9a(fz.bjs context,long jobId){
			context.ugy(RalviRioServiceFoundation.bki.uui ?? (RalviRioServiceFoundation.bki.uui = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdj)));
			if(ujn.wfk(jobId)){
				throw new RalviRio.Common.Interfaces.ServerException(fz.bni.JobSchedulerRunningJobCantBeDeleted);
			}
			using(fz.bkc database = ukk(az.ctz.Get(70259))){
				if(((IUserPrivileges)context).IsCloudArchiveAdmin){
					RalviRio.Common.Types.Job job = System.Linq.Enumerable.FirstOrDefault<RalviRio.Common.Types.Job>(database.Instance.xta(new long?(jobId)));
					if(job == null){
						return;
					}
					if(job.Owner != az.ctz.Get(81080)){
						throw new RalviRio.Common.Interfaces.ServerAccessDeniedException(az.ctz.Get(148019));
					}
				}
				database.Instance.xtb(jobId);
				ujn.wff();
			}
		}
		
		/// <summary>
		/// Passes jobId to ujn.wfi. Only a cloud archive admin triggers the database lookup: for
		/// them a missing job gives ResourceNotFound, unlike the delete method, and another owner's
		/// job is refused. All other callers reach wfi without any lookup.
		/// </summary>
		void bu.aku<fz.bjs>.__n2fc4bfcf8e8deff57d20fc2a(fz.bjs context,long jobId){
			context.ugy(RalviRioServiceFoundation.bki.uuj ?? (RalviRioServiceFoundation.bki.uuj = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdk)));
			if(((IUserPrivileges)context).IsCloudArchiveAdmin){
				using(fz.bkc database = ukk(az.ctz.Get(70272))){
					RalviRio.Common.Types.Job job = System.Linq.Enumerable.FirstOrDefault<RalviRio.Common.Types.Job>(database.Instance.xta(new long?(jobId)));
					if(job == null){
						throw new RalviRio.Common.Interfaces.ServerException(string.Format(az.ctz.Get(147986),jobId),RalviRio.Common.Interfaces.ApiErrorCode.ResourceNotFound);
					}
					if(job.Owner != az.ctz.Get(81080)){
						throw new RalviRio.Common.Interfaces.ServerAccessDeniedException(az.ctz.Get(148104));
					}
				}
			}
			ujn.wfi(jobId);
		}
		
		/// <summary>
		/// Returns the job results from xtf for criteria and the optional jobId. For each status
		/// from ujn.wfh that passes the cached filter uul, the first result that bmq.vkx matches to
		/// it has IsRunning set. Results with no matching status keep whatever xtf gave them.
		/// </summary>
		dm.ars bu.aku<fz.bjs>.__n77657dcd58ad05104923fe64(fz.bjs context,dm.aou criteria,long? jobId){
			context.ugy(RalviRioServiceFoundation.bki.uuk ?? (RalviRioServiceFoundation.bki.uuk = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdl)));
			using(fz.bkc database = ukk(az.ctz.Get(70323))){
				dm.ars results = database.Instance.xtf(criteria,jobId);
				dm.anv statuses = ujn.wfh();
				// A null or empty status list leaves the results untouched.
				if(statuses != null && System.Linq.Enumerable.Count<RalviRio.Common.Types.JobStatus>(statuses) > 0){
					using(System.Collections.Generic.IEnumerator<RalviRio.Common.Types.JobStatus> enumerator = System.Linq.Enumerable.Where<RalviRio.Common.Types.JobStatus>(statuses,RalviRioServiceFoundation.bki.uul ?? (RalviRioServiceFoundation.bki.uul = new System.Func<RalviRio.Common.Types.JobStatus,bool>(RalviRioServiceFoundation.bki.uni.vdm))).GetEnumerator()){
						while(enumerator.MoveNext()){
							RalviRioServiceFoundation.bmq match = new RalviRioServiceFoundation.bmq();
							match.vkw = enumerator.Current;
							dm.arn result = System.Linq.Enumerable.FirstOrDefault<dm.arn>(results,new System.Func<dm.arn,bool>(match.vkx));
							if(result != null){
								result.IsRunning = true;
							}
						}
					}
				}
				return results;
			}
		}
		
		/// <summary>
		/// Builds one JobStatus per stored job. A job with a matching live status from ujn.wfh uses
		/// that status. Otherwise an idle status is built with 0 progress and the job's last start
		/// and completion times.
		/// </summary>
		dm.anv bu.aku<fz.bjs>.__n461470dd5cb91eb1c3cefa97(fz.bjs context){
			context.ugy(RalviRioServiceFoundation.bki.uum ?? (RalviRioServiceFoundation.bki.uum = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdn)));
			// now is read once, so every job's next start time is computed from the same instant.
			System.DateTime now = System.DateTime.UtcNow;
			dm.anv statuses = new dm.anv();
			dm.anv runningStatuses = ujn.wfh();
			using(fz.bkc database = ukk(az.ctz.Get(70344))){
				using(System.Collections.Generic.IEnumerator<RalviRio.Common.Types.Job> enumerator = database.Instance.xta(default(long?)).GetEnumerator()){
					while(enumerator.MoveNext()){
						RalviRioServiceFoundation.bmr match = new RalviRioServiceFoundation.bmr();
						match.vky = enumerator.Current;
						RalviRio.Common.Types.JobStatus runningStatus = System.Linq.Enumerable.FirstOrDefault<RalviRio.Common.Types.JobStatus>(runningStatuses,new System.Func<RalviRio.Common.Types.JobStatus,bool>(match.vkz));
						if(runningStatus != null){
							statuses.Add(runningStatus);
						}
						else{
							RalviRio.Common.Types.JobStatus idleStatus = new RalviRio.Common.Types.JobStatus();
							idleStatus.Job = match.vky;
							idleStatus.ProgressPercentage = 0;
							idleStatus.StartDateTimeUtc = match.vky.LastStartDateTimeUtc;
							idleStatus.CompletedDateTimeUtc = match.vky.LastCompleteDateTimeUtc;
							idleStatus.IsRunning = false;
							statuses.Add(idleStatus);
						}
					}
				}
			}
			// This loop sets NextStartDateTimeUtc from each job's schedule. It also changes the
			// Job objects held inside the live statuses returned by ujn.
			foreach(RalviRio.Common.Types.JobStatus status in statuses){
				status.Job.NextStartDateTimeUtc = gn.bnx.wef(status.Job.JobSchedule,now);
			}
			return statuses;
		}
		
		/// <summary>
		/// Saves a job through xtc and returns the saved job. For a cloud archive admin, the
		/// incoming job must be owned by the name from az.ctz.Get(81080). When ID &gt; 0, the
		/// stored job with that ID must be too. An ID of 0 or less, or a stored job that no longer
		/// exists, skips that second check.
		/// </summary>
		RalviRio.Common.Types.Job bu.aku<fz.bjs>.__n653c742f756c23d2122ea1d4(fz.bjs context,RalviRio.Common.Types.Job job){
			context.ugy(RalviRioServiceFoundation.bki.uun ?? (RalviRioServiceFoundation.bki.uun = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdo)));
			using(fz.bkc database = ukk(az.ctz.Get(70281))){
				if(((IUserPrivileges)context).IsCloudArchiveAdmin){
					if(job.Owner != az.ctz.Get(81080)){
						throw new RalviRio.Common.Interfaces.ServerAccessDeniedException(az.ctz.Get(148185));
					}
					if(job.ID > 0){
						RalviRio.Common.Types.Job existingJob = System.Linq.Enumerable.FirstOrDefault<RalviRio.Common.Types.Job>(database.Instance.xta(new long?(job.ID)));
						if(existingJob != null && existingJob.Owner != az.ctz.Get(81080)){
							throw new RalviRio.Common.Interfaces.ServerAccessDeniedException(az.ctz.Get(148246));
						}
					}
				}
				RalviRio.Common.Types.Job savedJob = database.Instance.xtc(job);
				// ujn.wff is called after every save, while the handle is still open, as it is
				// after a delete.
				ujn.wff();
				return savedJob;
			}
		}
		
		/// <summary>
		/// Passes jobId to ujn.wfj after the same cloud archive admin ownership check as delete. A
		/// missing job makes a cloud admin's call return without reaching wfj.
		/// </summary>
		void bu.aku<fz.bjs>.__ne304212d1c140be6a0358b49(fz.bjs context,long jobId){
			context.ugy(RalviRioServiceFoundation.bki.uuo ?? (RalviRioServiceFoundation.bki.uuo = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdp)));
			using(fz.bkc database = ukk(az.ctz.Get(70302))){
				if(((IUserPrivileges)context).IsCloudArchiveAdmin){
					RalviRio.Common.Types.Job job = System.Linq.Enumerable.FirstOrDefault<RalviRio.Common.Types.Job>(database.Instance.xta(new long?(jobId)));
					if(job == null){
						return;
					}
					if(job.Owner != az.ctz.Get(81080)){
						throw new RalviRio.Common.Interfaces.ServerAccessDeniedException(az.ctz.Get(148331));
					}
				}
			}
			// Called after the database handle has been disposed.
			ujn.wfj(jobId);
		}
		
		/// <summary>
		/// Returns all stored jobs from xta on the bu.akq side. These methods take no context and
		/// make no privilege check.
		/// </summary>
		System.Collections.Generic.IEnumerable<RalviRio.Common.Types.Job> bu.akq.__n731965f841afd82d9465c804(){
			using(fz.bkc database = ukk(az.ctz.Get(148416))){
				return database.Instance.xta(default(long?));
			}
		}
		
		/// <summary>
		/// Records the start of a job run by passing the job and startTime to xtd.
		/// </summary>
		void bu.akq.__n736023fd19aa3b020d5cfea5(RalviRio.Common.Types.Job job,System.DateTime startTime){
			using(fz.bkc database = ukk(az.ctz.Get(148429))){
				database.Instance.xtd(job,startTime);
			}
		}
		
		/// <summary>
		/// Records a finished job run. When output and errorOutput are both null, empty or
		/// whitespace, output is replaced with the APINoOutputMsg text, so the stored output is not
		/// blank in that case.
		/// </summary>
		void bu.akq.__n4bf86be21dec2a763f3d9dd5(RalviRio.Common.Types.Job job,System.DateTime startTime,System.DateTime endTime,string output,string errorOutput,int resultCode){
			if(string.IsNullOrWhiteSpace(output) && string.IsNullOrWhiteSpace(errorOutput)){
				output = fz.bni.APINoOutputMsg;
			}
			using(fz.bkc database = ukk(az.ctz.Get(148450))){
				database.Instance.xte(job,startTime,endTime,output,errorOutput,resultCode);
			}
		}
		
		/// <summary>
		/// Returns the text that xtg yields for one job result ID.
		/// </summary>
		string bu.aku<fz.bjs>.__ne131878d093f7218bf8cbcff(fz.bjs context,long resultId){
			context.ugy(RalviRioServiceFoundation.bki.uup ?? (RalviRioServiceFoundation.bki.uup = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdq)));
			using(fz.bkc database = ukk(az.ctz.Get(70365))){
				return database.Instance.xtg(resultId);
			}
		}
		
		/// <summary>
		/// Starts a message search for the session user in the current thread's UI culture and
		/// returns its AsyncSearchStatus. resultFormat is validated before the privilege check:
		/// null gives ArgumentNullException, and a format that dm.anz.njz rejects gives
		/// ArgumentOutOfRangeException.
		/// </summary>
		RalviRio.Common.Search.AsyncSearchStatus bu.aku<fz.bjs>.__n7acdc3c790a21cff0ab2f5c9(fz.bjs context,RalviRio.Common.Types.MessageSearchCriteria criteria,string resultFormat,int? limit){
			if(resultFormat == null){
				throw new System.ArgumentNullException(az.ctz.Get(148471));
			}
			if(dm.anz.njz(resultFormat) == false){
				throw new System.ArgumentOutOfRangeException(az.ctz.Get(148471));
			}
			context.ugy(RalviRioServiceFoundation.bki.uuq ?? (RalviRioServiceFoundation.bki.uuq = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdr)));
			return ujt.wdl(context.Session.UserName,System.Threading.Thread.CurrentThread.CurrentUICulture.Name,criteria,resultFormat,limit);
		}
		
		/// <summary>
		/// Returns the status of a search, passing waitTime through unchanged. Every search method
		/// passes the session user name to ujt along with searchId.
		/// </summary>
		RalviRio.Common.Search.AsyncSearchStatus bu.aku<fz.bjs>.__na691a8255b3f74e62e24259d(fz.bjs context,string searchId,int? waitTime){
			hf.rb.hor(searchId,az.ctz.Get(148488));
			context.ugy(RalviRioServiceFoundation.bki.uur ?? (RalviRioServiceFoundation.bki.uur = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vds)));
			return ujt.wdm(context.Session.UserName,searchId,waitTime);
		}
		
		/// <summary>
		/// Cancels a search after checking searchId and privileges.
		/// </summary>
		void bu.aku<fz.bjs>.__n10cf17efdc798851c49fc986(fz.bjs context,string searchId){
			hf.rb.hor(searchId,az.ctz.Get(148488));
			context.ugy(RalviRioServiceFoundation.bki.uus ?? (RalviRioServiceFoundation.bki.uus = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdt)));
			ujt.CancelSearch(context.Session.UserName,searchId);
		}
		
		/// <summary>
		/// Returns a page of search results. startIndex and count are passed through as given, null
		/// included, and resultFormat is checked as at search start.
		/// </summary>
		dm.aqv bu.aku<fz.bjs>.__n829c3614fd8e5beab1221c51(fz.bjs context,string searchId,int? startIndex,int? count,string resultFormat){
			hf.rb.hor(searchId,az.ctz.Get(148501));
			if(resultFormat == null){
				throw new System.ArgumentNullException(az.ctz.Get(148471));
			}
			if(dm.anz.njz(resultFormat) == false){
				throw new System.ArgumentOutOfRangeException(az.ctz.Get(148471));
			}
			context.ugy(RalviRioServiceFoundation.bki.uut ?? (RalviRioServiceFoundation.bki.uut = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdu)));
			return ujt.wdn(context.Session.UserName,searchId,startIndex,count,resultFormat);
		}
		
		/// <summary>
		/// Returns one search result chosen by position and resultId, with the same resultFormat
		/// checks as at search start.
		/// </summary>
		dm.aqv bu.aku<fz.bjs>.__nb32d4141db477634a199ecb1(fz.bjs context,string searchId,int position,long resultId,string resultFormat){
			hf.rb.hor(searchId,az.ctz.Get(148501));
			if(resultFormat == null){
				throw new System.ArgumentNullException(az.ctz.Get(148471));
			}
			if(dm.anz.njz(resultFormat) == false){
				throw new System.ArgumentOutOfRangeException(az.ctz.Get(148471));
			}
			context.ugy(RalviRioServiceFoundation.bki.uuu ?? (RalviRioServiceFoundation.bki.uuu = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdv)));
			return ujt.wdo(context.Session.UserName,searchId,position,resultId,resultFormat);
		}
		
		/// <summary>
		/// Here the privilege check runs before searchId is validated, the reverse of the order in
		/// the methods above.
		/// </summary>
		bool bu.aku<fz.bjs>.__n38ecc52c7cb5c9b91215906e(fz.bjs context,string searchId){
			context.ugy(RalviRioServiceFoundation.bki.uuv ?? (RalviRioServiceFoundation.bki.uuv = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdw)));
			hf.rb.hor(searchId,az.ctz.Get(148501));
			return ujt.wdq(context.Session.UserName,searchId);
		}
		
		bool bu.aku<fz.bjs>.__n4f42f43d9f0f7a3d2aa76e24(fz.bjs context,string searchId){
			context.ugy(RalviRioServiceFoundation.bki.uuw ?? (RalviRioServiceFoundation.bki.uuw = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdx)));
			hf.rb.hor(searchId,az.ctz.Get(148501));
			return ujt.wdp(context.Session.UserName,searchId);
		}
		
		/// <summary>
		/// messages must be non-null and non-empty: null gives ArgumentNullException, and an empty
		/// array gives ArgumentOutOfRangeException.
		/// </summary>
		bool bu.aku<fz.bjs>.__n3c6b4a26d4308159a655e65b(fz.bjs context,string searchId,RalviRio.Common.Types.MessageIdentifier[] messages){
			context.ugy(RalviRioServiceFoundation.bki.uux ?? (RalviRioServiceFoundation.bki.uux = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdy)));
			hf.rb.hor(searchId,az.ctz.Get(148501));
			if(messages == null){
				throw new System.ArgumentNullException(az.ctz.Get(137366));
			}
			if(messages.Length == 0){
				throw new System.ArgumentOutOfRangeException(az.ctz.Get(137366));
			}
			return ujt.wdr(context.Session.UserName,searchId,messages);
		}
		
		/// <summary>
		/// Returns the value from xsi. Like every settings method below, it refuses
		/// ServiceProviderEdition before the privilege check.
		/// </summary>
		string bu.aku<fz.bjs>.__n37a0bc68d5bf8d8401c4a0d7(fz.bjs context){
			if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uuy ?? (RalviRioServiceFoundation.bki.uuy = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vdz)));
			using(fz.bkc database = ukk(az.ctz.Get(70722))){
				return database.Instance.xsi();
			}
		}
		
		/// <summary>
		/// Returns the flag from xsj.
		/// </summary>
		bool bu.aku<fz.bjs>.__n31cd2482fa22b2ae92b9c88d(fz.bjs context){
			if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uuz ?? (RalviRioServiceFoundation.bki.uuz = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vea)));
			using(fz.bkc database = ukk(az.ctz.Get(70763))){
				return database.Instance.xsj();
			}
		}
		
		/// <summary>
		/// Passes enabled to xsk.
		/// </summary>
		void bu.aku<fz.bjs>.__n16b8967692c95be191644a43(fz.bjs context,bool enabled){
			if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uva ?? (RalviRioServiceFoundation.bki.uva = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.veb)));
			using(fz.bkc database = ukk(az.ctz.Get(70792))){
				database.Instance.xsk(enabled);
			}
		}
		
		/// <summary>
		/// Returns whether the license update check is enabled.
		/// </summary>
		bool bu.aku<fz.bjs>.__n596a15b17ea95f592ea9e95d(fz.bjs context){
			if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uvb ?? (RalviRioServiceFoundation.bki.uvb = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.ved)));
			using(fz.bkc database = ukk(az.ctz.Get(70879))){
				return database.Instance.LicenseUpdateCheckSettings.Enabled;
			}
		}
		
		/// <summary>
		/// Sets the license update check flag on the database instance while the handle is open.
		/// </summary>
		void bu.aku<fz.bjs>.__na95cc9b6ef3169ebd0283b76(fz.bjs context,bool enabled){
			if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uvc ?? (RalviRioServiceFoundation.bki.uvc = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vee)));
			using(fz.bkc database = ukk(az.ctz.Get(70920))){
				database.Instance.LicenseUpdateCheckSettings.Enabled = enabled;
			}
		}
		
		/// <summary>
		/// Returns the nullable update-check flag.
		/// </summary>
		bool? bu.aku<fz.bjs>.__nd5ab8b4096618c892bb47abd(fz.bjs context){
			if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uvd ?? (RalviRioServiceFoundation.bki.uvd = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vef)));
			using(fz.bkc database = ukk(az.ctz.Get(70821))){
				return database.Instance.UpdateCheckSettings.Enabled;
			}
		}
		
		/// <summary>
		/// Sets the update-check flag, always to a non-null value.
		/// </summary>
		void bu.aku<fz.bjs>.__n7a06c3de5c2cfcf1039fe6af(fz.bjs context,bool enabled){
			if(ujd.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uve ?? (RalviRioServiceFoundation.bki.uve = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.veg)));
			using(fz.bkc database = ukk(az.ctz.Get(70850))){
				database.Instance.UpdateCheckSettings.Enabled = new bool?(enabled);
			}
		}
		
		/// <summary>
		/// The web-client settings allow only the product type equal to the enum's default value,
		/// which is stricter than the ServiceProviderEdition check used above.
		/// </summary>
		bool? bu.aku<fz.bjs>.__n79d3e8b753a3324b31efb4c6(fz.bjs context){
			if(ujd.ProductType != default(RalviRio.Common.Types.ProductType)){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uvf ?? (RalviRioServiceFoundation.bki.uvf = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.veh)));
			using(fz.bkc database = ukk(az.ctz.Get(70961))){
				return database.Instance.UpdateCheckSettings.EnabledWebClient;
			}
		}
		
		/// <summary>
		/// Sets the web-client update-check flag to a non-null value.
		/// </summary>
		void bu.aku<fz.bjs>.__n5748465d70f88883d899c799(fz.bjs context,bool enabled){
			if(ujd.ProductType != default(RalviRio.Common.Types.ProductType)){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uvg ?? (RalviRioServiceFoundation.bki.uvg = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vei)));
			using(fz.bkc database = ukk(az.ctz.Get(71002))){
				database.Instance.UpdateCheckSettings.EnabledWebClient = new bool?(enabled);
			}
		}
		
		/// <summary>
		/// Returns the nullable web-client auto-install flag, under the same product-type rule.
		/// </summary>
		bool? bu.aku<fz.bjs>.__n76b14e83a4918ecf8c7f7086(fz.bjs context){
			if(ujd.ProductType != default(RalviRio.Common.Types.ProductType)){
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}
			context.ugy(RalviRioServiceFoundation.bki.uvh ?? (RalviRioServiceFoundation.bki.uvh = new System.Predicate<IUserPrivileges>(RalviRioServiceFoundation.bki.uni.vej)));
			using(fz.bkc database = ukk(az.ctz.Get(71043))){
				return database.Instance.UpdateCheckSettings.AutoInstallWebClient;
			}
		}
	}
}
