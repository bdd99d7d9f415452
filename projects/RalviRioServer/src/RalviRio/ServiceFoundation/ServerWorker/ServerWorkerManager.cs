/*
 * Keeps the list of job controllers and decides when jobs start, stop and leave that list. Clients
 * start a job from a stored profile or from ad-hoc settings, then cancel it, poll it, fetch its
 * debug log or remove it by controller ID; each of these calls takes syncRoot and throws
 * ObjectDisposedException once disposingEvent is set. A background heartbeat wakes every 2.5
 * seconds or on TriggerHeartbeat. It refetches profiles when forced or when the cached list is
 * over 60 seconds old, drops completed automatic jobs, cancels jobs whose profiles fail the check
 * and starts automatic jobs that are due. Dispose stops the heartbeat, cancels running jobs and
 * waits for each one before disposing it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using RalviRio.Common.Types;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Common;

namespace RalviRio.ServiceFoundation.ServerWorker
{
	public sealed class ServerWorkerManager : IDisposable, IHost
	{
		#region Fields
		private readonly IServiceInProc serviceInProc = null;
		private readonly IMailboxCache mailboxCache = null;
		/// <summary>
		/// Manual-reset, so once Dispose sets it, every public call and the heartbeat see it from
		/// then on.
		/// </summary>
		private readonly ManualResetEvent disposingEvent;
		/// <summary>
		/// Created signalled, so the heartbeat's first wait returns index 1 at once and the first
		/// pass fetches profiles without delay.
		/// </summary>
		private readonly AutoResetEvent heartbeatEvent;
		private readonly Thread heartbeatThread;
		private readonly object syncRoot = new object();
		/// <summary>
		/// Guarded by syncRoot; entries leave it only through RemoveController.
		/// </summary>
		private readonly List<ServerWorkerController> controllers = null;
		#endregion Fields

		#region Lifecycle
		public ServerWorkerManager(IServiceInProc serviceInProc, IMailboxCache mailboxCache, bool disableHeartbeat)
		{
			if (serviceInProc == null)
			{
				throw new ArgumentNullException(Strings.Get(137687));
			}

			this.serviceInProc = serviceInProc;
			this.mailboxCache = mailboxCache;
			disposingEvent = new ManualResetEvent(false);
			heartbeatEvent = new AutoResetEvent(true);
			controllers = new List<ServerWorkerController>();

			// With the heartbeat disabled, no automatic job starts or is cancelled, finished jobs
			// leave only through RemoveServerWorker or Dispose, and heartbeatThread stays null.
			if (disableHeartbeat == false)
			{
				heartbeatThread = new Thread(HeartbeatThread);
				heartbeatThread.CurrentCulture = MSEnv.ProcessCulture;
				heartbeatThread.CurrentUICulture = AsyncLifetimeManagement.DefaultUICultureInfo;
				// A background thread does not keep the process alive if Dispose is never called.
				heartbeatThread.IsBackground = true;
				heartbeatThread.Start();
			}
		}
		#endregion Lifecycle

		#region IDisposable implementation
		public void Dispose()
		{
			lock (syncRoot)
			{
				// Set under the lock, so any public call that takes syncRoot after this point
				// throws ObjectDisposedException.
				disposingEvent.Set();

				// Controllers that are not processing are disposed and removed now; the rest are
				// cancelled below and awaited after the heartbeat stops.
				foreach (ServerWorkerController controller in controllers.FindAll(delegate (ServerWorkerController candidate)
				{
					return candidate.GetStatus().StatusType != ManagedWorkerStatusType.Processing;
				}).ToArray()) // ToArray() should avoid some issues caused by modification of list during iteration
				{
					RemoveController(controller);
				}

				foreach (ServerWorkerController controller in controllers)
				{
					controller.Cancel();
				}
			}

			// Joined after syncRoot is released; each heartbeat pass takes syncRoot, so joining
			// while holding it could deadlock.
			if (heartbeatThread != null)
			{
				heartbeatThread.Join();
			}

			lock (syncRoot)
			{
				foreach (ServerWorkerController controller in controllers.ToArray()) // ToArray() should avoid some issues caused by modification of list during iteration
				{
					// Waits without limit; Worker_Completed needs only the controller's own lock,
					// not this manager's.
					controller.WaitForCompletion(-1);

					RemoveController(controller);
				}
			}
		}
		#endregion IDisposable implementation

		#region Private methods
		/// <summary>
		/// Disposes the controller and takes it out of the list; callers hold syncRoot and loop
		/// over a copy when removing inside a loop.
		/// </summary>
		private void RemoveController(ServerWorkerController controller)
		{
			if (controller == null)
			{
				throw new ArgumentNullException(Strings.Get(174400));
			}

			controller.Dispose();

			controllers.Remove(controller);
		}

		private void HeartbeatThread()
		{
			try
			{
				ProfileInfoList profiles = null;

				DateTime lastRefresh = DateTime.MinValue;

				while (true)
				{
					// WaitAny returns the lowest signalled index, so shutdown (0) wins over a
					// forced refresh (1); after 2500 ms it returns WaitHandle.WaitTimeout and the
					// pass runs without forcing a refresh.
					int signaled = (WaitHandle.WaitAny(new WaitHandle[] { disposingEvent, heartbeatEvent }, 2500));

					bool refresh = false;


					// External Force requested
					if (signaled == 1)
					{
						refresh = true;
					}

					// Gracious shutdown requested
					if (signaled == 0)
					{
						return;
					}

					try
					{
						lock (syncRoot)
						{
							// Checked again under the lock, because Dispose may have set the event
							// while this thread waited for syncRoot.
							if (disposingEvent.WaitOne(0) == true)
							{
								return;
							}

							// Example: a pass 61 seconds after the last fetch refetches, and one
							// 59 seconds after it reuses the cached list; lastRefresh starts at
							// DateTime.MinValue.
							if (refresh == false
							&& lastRefresh < DateTime.UtcNow.AddSeconds(-60))
							{
								// Expire obsolete configuration so it will be retrieved anew
								refresh = true;
							}

							if (profiles == null || refresh == true)
							{
								// If this throws, the inner catch logs it and the rest of the pass
								// is skipped.
								profiles = serviceInProc.__n37a87b79821e65539515ecd6(null);

								lastRefresh = DateTime.UtcNow;
							}

							// Collect garbage: ServerWorkers whose profiles have been deleted/modified

							foreach (ServerWorkerController controller in controllers.ToArray()) // ToArray() should avoid some issues caused by modification of list during iteration
							{
								// Only completed automatic jobs whose ID and version fail
								// profiles.omr are removed; ad-hoc jobs have no ID and never match
								// here.
								if (controller.ProfileInfo.ProfileID.HasValue == true
								&& controller.ProfileInfo.Version.HasValue == true
								&& profiles.omr(controller.ProfileInfo.ProfileID.Value, controller.ProfileInfo.Version.Value) == false
								&& controller.ProfileInfo.ServerSideExecution != null
								&& ServerSideExecution.oud(controller.ProfileInfo.ServerSideExecution).Automatic == true
								&& controller.GetStatus().StatusType == ManagedWorkerStatusType.Completed)
								{
									RemoveController(controller);
								}
							}


							// Cancel ServerWorkers whose profiles have been deleted/modified

							foreach (ServerWorkerController controller in controllers)
							{
								// This loop does not change the list, so it walks the list
								// directly.
								bool cancel = false;

								// Deleted/Modified
								if (controller.ProfileInfo.ProfileID.HasValue == true
								&& controller.ProfileInfo.Version.HasValue == true
								&& profiles.omr(controller.ProfileInfo.ProfileID.Value, controller.ProfileInfo.Version.Value) == false)
								{
									// Any job with an ID and version that fail profiles.omr is
									// cancelled, whether it is manual or automatic and whether it
									// is running or not.
									cancel = true;
								}
								else if (controller.ProfileInfo.ServerSideExecution != null)
								{
									ServerSideExecution execution = ServerSideExecution.oud(controller.ProfileInfo.ServerSideExecution);
									// Otherwise a running automatic job is cancelled when
									// execution.oub() returns false.
									if (execution.Automatic == true
									&& execution.oub() == false
									&& controller.GetStatus().StatusType == ManagedWorkerStatusType.Processing)
									{
										cancel = true;
									}
								}

								if (cancel == true)
								{
									controller.Cancel();
								}
							}


							// Start ServerWorkers

							foreach (ProfileInfo profile in profiles)
							{
								if (profile.ServerSideExecution != null)
								{
									ServerSideExecution execution = ServerSideExecution.oud(profile.ServerSideExecution);
									// Only automatic profiles whose oub() returns true are
									// candidates to start.
									if (execution.Automatic == true
									&& execution.oub() == true)
									{
										// Do not spawn another controller while the current is running
										if (controllers.FindAll(delegate (ServerWorkerController candidate)
										{
											// ProfileID is compared as a nullable long, so a job
											// with a null ID never matches a listed profile that
											// has an ID.
											return candidate.ProfileInfo.ProfileID == profile.ProfileID
											&& candidate.GetStatus().StatusType == ManagedWorkerStatusType.Processing;
										}).Count == 0)
										{
											// Automatic pause
											int secondsSinceCompletion = int.MaxValue;

											// Only completed automatic jobs with the same ID and
											// version count toward the pause, and the most recent
											// one decides. Example: with a pause of 300 and the
											// last such job finished 120 seconds ago,
											// secondsSinceCompletion is 120 and nothing starts;
											// with no such job it stays int.MaxValue and a job
											// starts at once.
											foreach (ServerWorkerController previous in controllers.FindAll(delegate (ServerWorkerController candidate)
											{
												return candidate.ProfileInfo.ProfileID == profile.ProfileID
												&& candidate.ProfileInfo.Version == profile.Version;
											}))
											{
												if (previous.ProfileInfo.ServerSideExecution != null && ServerSideExecution.oud(previous.ProfileInfo.ServerSideExecution).Automatic == true)
												{
													ManagedWorkerStatus previousStatus = previous.GetStatus();
													if (previousStatus.StatusType == ManagedWorkerStatusType.Completed)
													{
														if (previousStatus.CompleteTime != null)
														{
															secondsSinceCompletion = Math.Min(secondsSinceCompletion, (int)(Math.Floor((DateTime.UtcNow - previousStatus.CompleteTime.Value).TotalSeconds)));
														}
													}
												}
											}

											// A missing pause counts as 0, so a new job may start
											// on the first pass after the last one completes.
											if (secondsSinceCompletion >= execution.AutomaticPauseBetweenExecutions.GetValueOrDefault(0))
											{
												// Automatic jobs run under the profile owner's name
												// from a loopback address, with both debug logs off.
												ServerWorkerController newController = new ServerWorkerController(this,
												serviceInProc,
												mailboxCache,
												new RemoteInfo(new IPEndPoint(IPAddress.Loopback, 0)),
												MSEnv.AppVersion,
												profile.Owner,
												Strings.Get(18434),
												System.Environment.MachineName,
												profile,
												false,
												false);

												// Started before it is added: if Start throws, the
												// inner catch logs it, the controller stays out of
												// the list and the remaining profiles wait for the
												// next pass.
												try
												{
													newController.Start();
												}
												catch
												{
													newController.Dispose();
													throw;
												}

												controllers.Add(newController);

												// expire old ServerWorkers with the same profile (don't kill them)
												foreach (ServerWorkerController oldController in controllers.FindAll(delegate (ServerWorkerController candidate)
												{
													// Matches by ID only, so completed automatic jobs
													// from older versions go too; the new controller is
													// skipped, so it is never removed here.
													return candidate != newController && candidate.ProfileInfo.ProfileID == profile.ProfileID;
												}).ToArray()) // ToArray() should avoid some issues caused by modification of list during iteration
												{
													if (oldController.ProfileInfo.ServerSideExecution != null && ServerSideExecution.oud(oldController.ProfileInfo.ServerSideExecution).Automatic == true
													&& oldController.GetStatus().StatusType == ManagedWorkerStatusType.Completed)
													{
														RemoveController(oldController);
													}
												}
											}
										}
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failure ends only this pass; the loop then waits for the next signal
						// or timeout.
						DebugLog.hbm(Strings.Get(174409), ex);
					}
				}
			}
			catch (Exception ex)
			{
				// Anything thrown outside the inner try ends the thread after logging, and no
				// further heartbeat pass runs.
				DebugLog.hbm(Strings.Get(174482), ex);
			}
		}
		#endregion Private methods

		#region IHost implementation
		public void TriggerHeartbeat()
		{
			// Auto-reset: several calls before the next wait produce a single forced pass.
			heartbeatEvent.Set();
		}

		public MSBinaryString StartServerWorker(RemoteInfo remoteInfo,
		string clientVersion,
		string userName,
		string userAgent,
		string machineName,
		long profileID,
		long profileVersion,
		bool debugLogEnabled,
		bool writeConnectionDebugLog)
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				// Any job for this profile that has not completed blocks starting another.
				if (controllers.FindIndex(delegate (ServerWorkerController candidate)
				{
					return candidate.ProfileInfo.ProfileID == profileID && candidate.GetStatus().StatusType != ManagedWorkerStatusType.Completed;
				}) != -1)
				{
					throw new Exception(Strings.Get(174568));
				}

				ProfileInfoList profileInfoList = serviceInProc.__n37a87b79821e65539515ecd6(profileID);

				// The fetch by ID must return exactly one profile.
				if (profileInfoList.Count != 1)
				{
					throw new Exception(Strings.Get(78285));
				}

				ProfileInfo profileInfo = profileInfoList[0];

				// The caller's version must match the stored one, so a caller holding outdated
				// profile settings is refused.
				if (profileVersion != profileInfo.Version)
				{
					throw new Exception(Strings.Get(174617));
				}

				// Automatic profiles are started only by the heartbeat.
				if (ServerSideExecution.oud(profileInfo.ServerSideExecution).Automatic == true)
				{
					throw new Exception(Strings.Get(174654));
				}

				ServerWorkerController controller = new ServerWorkerController(this,
				serviceInProc,
				mailboxCache,
				remoteInfo,
				clientVersion,
				userName,
				userAgent,
				machineName,
				profileInfo,
				debugLogEnabled,
				writeConnectionDebugLog);

				// Started before it is added, so a failed Start leaves nothing in the list; the
				// returned ID is the key that later calls look up.
				try
				{
					controller.Start();
				}
				catch
				{
					controller.Dispose();
					throw;
				}

				controllers.Add(controller);

				return controller.ID;
			}
		}

		public MSBinaryString StartServerWorker(RemoteInfo remoteInfo,
		string clientVersion,
		string userName,
		string userAgent,
		string machineName,
		string name,
		string connector,
		char type,
		PropertySet properties,
		bool debugLogEnabled,
		bool writeConnectionDebugLog)
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				// ProfileID and Version stay null, so the heartbeat's ID and version checks and
				// UpdateProfileStatus skip this job, and no running-job check applies here, so
				// several such jobs can run side by side.
				ProfileInfo profileInfo = new ProfileInfo();

				profileInfo.ProfileID = null;
				profileInfo.Version = null;
				profileInfo.Owner = userName;
				profileInfo.Connector = connector;
				profileInfo.Name = name;
				profileInfo.Type = type;
				profileInfo.Properties = properties.ona();
				profileInfo.ServerSideExecution = ServerSideExecution.otx().ouc();

				ServerWorkerController controller = new ServerWorkerController(this,
				serviceInProc,
				mailboxCache,
				remoteInfo,
				clientVersion,
				userName,
				userAgent,
				machineName,
				profileInfo,
				debugLogEnabled,
				writeConnectionDebugLog);

				controller.Start();

				controllers.Add(controller);

				return controller.ID;
			}
		}

		public void CancelServerWorker(MSBinaryString id)
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				// An unknown ID is ignored; a cancelled job stays in the list until it is removed.
				ServerWorkerController controller = controllers.Find(delegate (ServerWorkerController candidate)
				{
					return candidate.ID.Equals(id);
				});

				if (controller != null)
				{
					controller.Cancel();
				}
			}
		}

		public ManagedWorkerStatus GetServerWorkerStatus(MSBinaryString id, long sourceVersion, int timeout)
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				ServerWorkerController controller = controllers.Find(delegate (ServerWorkerController candidate)
				{
					return candidate.ID.Equals(id);
				});

				// Unlike cancel and remove, an unknown ID throws here.
				if (controller == null)
				{
					throw new Exception(Strings.Get(174715));
				}

				// syncRoot stays held for the whole call, including any time GetStatus spends in
				// statusSource.juf with the given timeout.
				return controller.GetStatus(sourceVersion, timeout);
			}
		}

		public MSMemoryStream GetServerWorkerDebugLog(MSBinaryString id)
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				ServerWorkerController controller = controllers.Find(delegate (ServerWorkerController candidate)
				{
					return candidate.ID.Equals(id);
				});

				if (controller == null)
				{
					throw new Exception(Strings.Get(174715));
				}

				// Only a completed job's debug log can be read; the controller throws as well if
				// debug logging was off.
				if (controller.GetStatus().StatusType != ManagedWorkerStatusType.Completed)
				{
					throw new Exception(Strings.Get(174740));
				}

				return controller.GetDebugLog();
			}
		}

		public void RemoveServerWorker(MSBinaryString id)
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				ServerWorkerController controller = controllers.Find(delegate (ServerWorkerController candidate)
				{
					return candidate.ID.Equals(id);
				});

				if (controller != null)
				{
					// An unknown ID is ignored, but a job that is still running must complete
					// before it can be removed.
					if (controller.GetStatus().StatusType != ManagedWorkerStatusType.Completed)
					{
						throw new Exception(Strings.Get(174817));
					}

					RemoveController(controller);
				}
			}
		}

		public ServerWorkerInfo[] GetServerWorkers()
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				// Entries follow the order of the controller list.
				ServerWorkerInfo[] infos = new ServerWorkerInfo[controllers.Count];

				for (int i = 0; i < controllers.Count; i++)
				{
					infos[i] = controllers[i].GetInfo();
				}

				return infos;
			}
		}

		public void UpdateProfileStatus(ProfileStatusInfo[] profileStatus)
		{
			lock (syncRoot)
			{
				if (disposingEvent.WaitOne(0) == true)
				{
					throw new ObjectDisposedException(Strings.Get(174539));
				}

				foreach (ServerWorkerController controller in controllers)
				{
					if (controller.ProfileInfo.ProfileID.HasValue == true)
					{
						long profileID = controller.ProfileInfo.ProfileID.Value;

						// Array.Find returns the first entry with this profile ID; a null
						// profileStatus array makes it throw ArgumentNullException.
						ProfileStatusInfo statusInfo = Array.Find(profileStatus, delegate (ProfileStatusInfo candidate)
						{
							return candidate.ProfileID == profileID;
						});

						if (statusInfo != null)
						{
							ManagedWorkerStatus status = controller.GetStatus();
							// Only running jobs write into the entry; entries for idle profiles
							// keep whatever values the caller set.
							if (status.StatusType == ManagedWorkerStatusType.Processing)
							{
								statusInfo.IsRunning = true;
								statusInfo.ProgressPercentage = status.ProgressPercentage;
							}
						}
					}
				}
			}
		}
		#endregion IHost implementation
	}
}
