/*
 * Runs the archive service core. The constructor wraps OpenStore in a store provider and builds
 * fixed sessions for the ServiceProviderEdition and Home product types. It then opens a cache
 * database, trying up to three times, and creates the worker, scheduler, search and authentication
 * managers. Most API methods call a.ugy first and then borrow the store through AcquireStore in a
 * using block, so each lease ends with the call. Freezing and thawing go through storeProvider.vps
 * and vpt. Long operations report progress through Terminal, starting with lww and closing with
 * lxe in a finally block.
 */
#pragma warning disable 1591

namespace RalviRio.ServiceFoundation
{
	using RalviRio.Core;
	using RalviRio.Common;
	using RalviRio.Api;
	using RalviRio.Storage;
	using RalviRio.Common.Types;
	using RalviRio.Common.Interfaces;
	using RalviRio.Common.Security;
	using System.IO;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using RalviRio.ServiceFoundation.Authentication;

	public sealed partial class RalviRioServiceFoundation : IDisposable, bu.aku<fz.bjs>, bu.akq
	{
		private fz.ih host;
		private string dataDirectory;
		private string installUser;
		private fz.bnf storeProvider;
		/// <summary>
		/// Volatile weak reference set on every successful open, so other threads can see the
		/// latest store without this field keeping it alive.
		/// </summary>
		private volatile WeakReference<RalviRio.Storage.RalviRio_> storeReference;
		private fl.boo auditLogConfiguration;
		private fz.bng serviceProviderSession;
		private fz.bng homeSession;
		private RalviRio.ServiceFoundation.ServerWorker.ServerWorkerManager serverWorkerManager;
		private RalviRio.ServiceFoundation.JobScheduler.JobSchedulerManager jobSchedulerManager;
		private ez.boi authenticationSessionManager;
		private readonly bool safeMode;
		private fl.bpm cacheDatabase;
		private RalviRio.ServiceFoundation.SearchWorker.AsyncSearchManager asyncSearchManager;
		/// <summary>
		/// Counts failed opens in a row; a successful open resets it to zero.
		/// </summary>
		private int storeOpenFailures;
		private hf.py storeCallback;
		private long counter;
		private volatile fz.bne state;
		private RalviRio.ApiCommon.ApiTypeInfo apiTypeInfo = new RalviRio.ApiCommon.ApiTypeInfo(typeof(RalviRio.Api.ApiMethods));
		private Dictionary<long, KeyValuePair<RalviRio.Core.MSBinaryString, DateTime>> pendingTokens = new Dictionary<long, KeyValuePair<RalviRio.Core.MSBinaryString, DateTime>>();
		/// <summary>
		/// Manual-reset event, so once SignalShutdown sets it, every later ThrowIfShuttingDown
		/// check fails.
		/// </summary>
		private System.Threading.ManualResetEvent shutdownEvent = new System.Threading.ManualResetEvent(false);
		/// <summary>
		/// Starts at construction time and is moved forward on each thaw.
		/// </summary>
		private DateTime lastThawTime = DateTime.UtcNow;
		private object syncRoot = new object();
		private object stateLock = new object();
		private readonly object sessionLock = new object();

		/// <summary>
		/// Only the cache database can make construction throw here, and only when a damaged cache
		/// file cannot be deleted.
		/// </summary>
		public RalviRioServiceFoundation(fz.ih host, string dataDirectory, string installUser, RalviRio.Storage.RalviRio_ optionalStoreInstance, fl.boo auditLogConfiguration, string cacheDirectory, bool safeMode)
		{
			this.host = host;
			this.dataDirectory = dataDirectory;
			this.installUser = installUser;
			this.auditLogConfiguration = auditLogConfiguration;
			this.safeMode = safeMode;

			// Safe mode is reported one way for Server and another way for ServiceProviderEdition;
			// other product types report nothing.
			if (safeMode)
			{
				switch (this.host.ProductType)
				{
					case RalviRio.Common.Types.ProductType.Server:
						hf.rf.hpi(az.ctz.Get(137708), new object[0]);
						break;
					case RalviRio.Common.Types.ProductType.ServiceProviderEdition:
						RalviRio.Common.DebugLog.hbk(az.ctz.Get(137765));
						break;
				}
			}

			// The provider gets OpenStore as its factory along with any store passed in, which may
			// be null.
			storeProvider = new fz.bnf(new Func<RalviRio.Storage.RalviRio_>(OpenStore), optionalStoreInstance);

			if (this.host.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
			{
				serviceProviderSession = new fz.bng();
				// A one-byte session ID keeps this built-in session distinct from the Home
				// session, whose ID is empty.
				serviceProviderSession.SessionID = new RalviRio.Core.MSBinaryString(new byte[1]);
				serviceProviderSession.AntiXsrfToken = null;
				serviceProviderSession.UserName = az.ctz.Get(81101);
				serviceProviderSession.UserFullName = az.ctz.Get(137814);
				serviceProviderSession.UserIsAdmin = true;
				serviceProviderSession.UserRights = RalviRio.Common.Types.UserRights.All;
			}

			if (this.host.ProductType == RalviRio.Common.Types.ProductType.Home)
			{
				homeSession = new fz.bng();
				homeSession.SessionID = new RalviRio.Core.MSBinaryString(new byte[0]);
				homeSession.AntiXsrfToken = null;
				homeSession.UserName = az.ctz.Get(71675);
				homeSession.UserFullName = az.ctz.Get(18606);
				homeSession.UserIsAdmin = true;
				homeSession.UserRights = RalviRio.Common.Types.UserRights.All;
				// Only the Home session records a UI culture, taken from the thread that builds
				// the service.
				homeSession.ClientUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
			}

			// CreateDirectory does nothing if the directory already exists, so the cache folder
			// can be reused.
			Directory.CreateDirectory(cacheDirectory);
			var cacheFilePath = Path.Combine(cacheDirectory, az.ctz.Get(137855));
			// Each attempt creates the cache file if it is missing and then opens it. If opening
			// throws, the file is deleted and the next attempt starts from a new file; a
			// successful open leaves the loop at once.
			for (var attempt = 1; attempt <= 3; attempt++)
			{
				if (!File.Exists(cacheFilePath))
				{
					fl.bpm.wqn(cacheFilePath);
				}

				try
				{
					cacheDatabase = new fl.bpm(this, cacheFilePath);
				}
				catch (Exception openException)
				{
					RalviRio.Common.DebugLog.hbm(az.ctz.Get(137880), openException);
					try
					{
						RalviRio.Common.DebugLog.hbj(az.ctz.Get(137997));
						File.Delete(cacheFilePath);
						continue;
					}
					catch (Exception deleteException)
					{
						// A cache file that cannot be opened and cannot be deleted stops
						// construction, wrapped in a ServerException.
						throw new RalviRio.Common.Interfaces.ServerException(az.ctz.Get(138070), deleteException);
					}
				}

				break;
			}

			// The worker manager takes the cache database, so the managers are built only after
			// the retry loop.
			serverWorkerManager = new RalviRio.ServiceFoundation.ServerWorker.ServerWorkerManager(this, cacheDatabase, this.safeMode);
			jobSchedulerManager = new RalviRio.ServiceFoundation.JobScheduler.JobSchedulerManager(this, this.safeMode);
			asyncSearchManager = new RalviRio.ServiceFoundation.SearchWorker.AsyncSearchManager(this, this.safeMode);
			authenticationSessionManager = new RalviRio.ServiceFoundation.Authentication.AuthenticationSessionManager();
		}

		public void SignalShutdown()
		{
			shutdownEvent.Set();
		}

		private void ThrowIfShuttingDown()
		{
			// WaitOne with a zero timeout only checks the event and never blocks.
			if (shutdownEvent.WaitOne(0))
			{
				throw new RalviRio.Common.Interfaces.ServerUnavailableException(az.ctz.Get(138191));
			}
		}

		/// <summary>
		/// Components that use the service are released first. The store provider goes last, after
		/// cr.vo.imx.
		/// </summary>
		void IDisposable.Dispose()
		{
			eq.ww.ivu(ref jobSchedulerManager);
			eq.ww.ivu(ref serverWorkerManager);
			eq.ww.ivu(ref cacheDatabase);
			eq.ww.ivu(ref asyncSearchManager);
			eq.ww.ivu(ref authenticationSessionManager);
			cr.vo.imx();
			eq.ww.ivu(ref storeProvider);
		}

		/// <summary>
		/// The compiler fills caller with the calling member's name when no label is given; every
		/// shown caller passes its own label.
		/// </summary>
		private fz.bkc AcquireStore([System.Runtime.CompilerServices.CallerMemberName] string caller = "")
		{
			return storeProvider.vpr(caller);
		}

		private void ForwardStoreData(byte[] data)
		{
			host.__n6947195c164e71073c639367(data);
		}

		private string QueryHostValue()
		{
			return host.__nfb38d1a4bb0bf8ed28ac9b84();
		}

		/// <summary>
		/// For product types other than ServiceProviderEdition, a missing marker file in the data
		/// directory makes xme create the store before it is opened. Every failure is rethrown. The
		/// first ten in a row are also shown through hf.rf.hpj, and the tenth message gets extra
		/// text about the failure count. From the eleventh on, failures go only to the debug log.
		/// </summary>
		private RalviRio.Storage.RalviRio_ OpenStore()
		{
			try
			{
				if (host.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition && !File.Exists(Path.Combine(dataDirectory, az.ctz.Get(2761))))
				{
					RalviRio.Common.DebugLog.hbj(az.ctz.Get(138232), new object[] { dataDirectory });
					RalviRio.Storage.RalviRio_.xme(dataDirectory, host.ProductType, installUser, LicenseInfo.ProductKey);
				}

				RalviRio.Common.DebugLog.hbj(az.ctz.Get(138293), new object[] { dataDirectory });
				var store = RalviRio.Storage.RalviRio_.xms(dataDirectory, host.ProductType, auditLogConfiguration, new Func<hf.py>(ukr), new Action(uks), new Action<byte[]>(ForwardStoreData), new Func<string>(QueryHostValue), null, LicenseInfo.ProductKey, false, safeMode);
				storeReference = new WeakReference<RalviRio.Storage.RalviRio_>(store);
				RalviRio.Common.DebugLog.hbj(az.ctz.Get(138346), new object[] { dataDirectory });
				storeOpenFailures = 0;
				return store;
			}
			catch (Exception exception)
			{
				RalviRio.Common.DebugLog.hbm(az.ctz.Get(138415), exception);
				storeOpenFailures++;
				if (storeOpenFailures <= 10)
				{
					var message = hf.qf.hfe(exception);
					if (storeOpenFailures == 10)
					{
						message = message + Environment.NewLine + Environment.NewLine + fz.bni.vxz(storeOpenFailures, dm.apd.nxv(host.ProductType, false));
					}
					hf.rf.hpj(message, new object[0]);
				}
				throw;
			}
		}

		/// <summary>
		/// Mode 0 sleeps without touching the store. Mode 1 sleeps while holding a store lease.
		/// Modes 2 to 4 pass seconds and mode to the store's xrt. Any other mode does nothing. For
		/// example, seconds 5 with mode 1 holds the lease for 5000 ms. The value is always returned
		/// unchanged.
		/// </summary>
		string bu.aku<fz.bjs>.__n1cecfa54975b883710e2bc53(fz.bjs a, string value, int seconds, int mode)
		{
			a.ugy(bki.uni.uwk);

			switch (mode)
			{
				case 0:
					{
						System.Threading.Thread.Sleep(seconds * 1000);
						break;
					}
				case 1:
					{
						using (AcquireStore(az.ctz.Get(69735)))
						{
							System.Threading.Thread.Sleep(seconds * 1000);
						}
						break;
					}
				case 2:
				case 3:
				case 4:
					{
						using (var lease = AcquireStore(az.ctz.Get(69735)))
						{
							lease.Instance.xrt(seconds, mode);
						}
						break;
					}
			}

			return value;
		}

		/// <summary>
		/// The incoming stream is hashed from its start and must match expectedHash before any
		/// output is built. The result is prefixLength bytes of 0x7b followed by randomLength
		/// random bytes, and resultHash is computed over the whole result.
		/// </summary>
		void bu.aku<fz.bjs>.__n4329f6eae9726eecb9463ca8(fz.bjs a, RalviRio.Core.MSMemoryStream data, string expectedHash, long prefixLength, long randomLength, out RalviRio.Core.MSMemoryStream result, out string resultHash)
		{
			a.ugy(bki.uni.uwl);

			data.Seek(0L, System.IO.SeekOrigin.Begin);
			if (eq.xa.ixu(data) != expectedHash)
			{
				throw new RalviRio.Common.Interfaces.ServerException(az.ctz.Get(138480));
			}

			// The capacity is the final length, so the stream does not have to grow during the
			// writes.
			result = new RalviRio.Core.MSMemoryStream(prefixLength + randomLength);
			try
			{
				var buffer = new byte[4096];

				// Write prefix data

				if (prefixLength != 0L)
				{
					for (var index = 0; index < buffer.Length; index++)
					{
						buffer[index] = 0x7b;
					}
					// The prefix is written in 4096-byte pieces. For prefixLength 5000, that is
					// one write of 4096 bytes and then one of 904.
					while (prefixLength > 0L)
					{
						var count = (int)System.Math.Min(prefixLength, buffer.Length);
						result.Write(buffer, 0, count);
						prefixLength -= count;
					}
				}

				if (randomLength != 0L)
				{
					var random = System.Security.Cryptography.RandomNumberGenerator.Create();
					while (randomLength > 0L)
					{
						// The whole buffer is refilled each round, but only count bytes are
						// written, so the last piece is cut to the bytes still needed.
						random.GetBytes(buffer);
						var count = (int)System.Math.Min(randomLength, buffer.Length);
						result.Write(buffer, 0, count);
						randomLength -= count;
					}
				}

				result.Seek(0L, System.IO.SeekOrigin.Begin);
				resultHash = eq.xa.ixu(result);
			}
			catch
			{
				// On any failure the partly built result is handed to eq.ww.ivu, and the exception
				// is passed on.
				eq.ww.ivu(ref result);
				throw;
			}
		}

		void bu.akq.__ndc2823f5d9ae988a3dd45e03()
		{
			// Takes a lease and releases it at once, so any failure to get the store reaches the
			// caller.
			AcquireStore(az.ctz.Get(138581)).Dispose();
		}

		dm.amq bu.aku<fz.bjs>.__n756fecb3af4a515b4ae0d544(fz.bjs a)
		{
			// Only the default (zero) product type is allowed here, and the check comes before
			// a.ugy.
			if (host.ProductType != default(RalviRio.Common.Types.ProductType))
			{
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}

			a.ugy(bki.uni.uwm);
			return dm.amq.Instance;
		}

		/// <summary>
		/// Unlike most methods here, this one does not call a.ugy. Without an audit log
		/// configuration, the audit log type is reported as None.
		/// </summary>
		dm.aqw bu.aku<fz.bjs>.__n76112d57f23a8609fc91ac35(fz.bjs a)
		{
			var info = new dm.aqw();
			info.ProductType = host.ProductType;
			if (auditLogConfiguration != null)
			{
				info.AuditLogType = auditLogConfiguration.Type;
			}
			else
			{
				info.AuditLogType = RalviRio.Common.Types.AuditLogType.None;
			}
			info.CloudInstanceID = host.CloudInstanceID;
			info.SoftwareProvidedBy = host.SoftwareProvidedBy;
			return info;
		}

		string[] bu.aku<fz.bjs>.__n9d98dbfd60b4bd70c097d8d4(fz.bjs a, string[] names)
		{
			a.ugy(bki.uni.uwn);

			if (names == null)
			{
				throw new ArgumentNullException(az.ctz.Get(138610));
			}
			if (names.Length == 0)
			{
				throw new ArgumentOutOfRangeException(az.ctz.Get(138610));
			}

			// Every name is checked before any lookup, so one bad name rejects the whole call. A
			// name must pass hf.rb.hnn, start with the fixed prefix (compared by ordinal) and
			// already be all lowercase.
			foreach (var name in names)
			{
				hf.rb.hnn(name, az.ctz.Get(138627));
				if (!name.StartsWith(az.ctz.Get(9607), StringComparison.Ordinal) || name.ToLowerInvariant() != name)
				{
					throw new ArgumentOutOfRangeException(az.ctz.Get(138627));
				}
			}

			// The result holds the names for which bq.buk.yip.yir returns null, in input order. A
			// missing name given twice appears twice.
			var missing = new List<string>();
			foreach (var name in names)
			{
				if (bq.buk.yip.yir(name) == null)
				{
					missing.Add(name);
				}
			}
			return missing.ToArray();
		}

		void bu.aku<fz.bjs>.__n82fa942e60c55ef44ee8b344(fz.bjs a, bool enabled)
		{
			a.ugy(bki.uni.uwo);
			RalviRio.Common.DebugLog.hbe(enabled);
		}

		bool bu.aku<fz.bjs>.__nde3a33212521cba7838cee1d(fz.bjs a)
		{
			// ServiceProviderEdition is rejected before a.ugy runs.
			if (host.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
			{
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}

			a.ugy(bki.uni.uwp);

			using (var lease = AcquireStore(az.ctz.Get(68593)))
			{
				return lease.Instance.xsb(true);
			}
		}

		RalviRio.Core.MSBinaryString bu.aku<fz.bjs>.__n534018b8db15344069c5ae89(fz.bjs a, long profileId, bool c, bool d)
		{
			var closure = new bkj();

			if (serverWorkerManager == null)
			{
				throw new Exception(az.ctz.Get(138644));
			}

			// Exactly one profile must match the ID; zero or several matches throw. The lease ends
			// before the worker manager is called.
			using (var lease = AcquireStore(az.ctz.Get(69375)))
			{
				dm.aqi profiles = lease.Instance.xre(profileId, null, default(char?));
				if (profiles.Count != 1)
				{
					throw new Exception(az.ctz.Get(138697));
				}
				closure.vfn = profiles[0];
			}

			a.ugy(closure.vfo);
			// Profile type 'E' picks one value for a.ugy and every other type picks another; the
			// next method does the same with its type argument.
			if (closure.vfn.Type == 'E')
			{
				a.ugy(bki.uni.uwq);
			}
			else
			{
				a.ugy(bki.uni.uwr);
			}

			// Version.Value throws if the profile has no version.
			return serverWorkerManager.wai(a.RemoteInfo, RalviRio.Core.MSEnv.AppVersion, a.Session.UserName, a.Session.UserAgent, a.Session.MachineName, profileId, closure.vfn.Version.Value, c, d);
		}

		/// <summary>
		/// Works like the profile-based overload, but the type and the other details come from the
		/// arguments, not from a stored profile.
		/// </summary>
		RalviRio.Core.MSBinaryString bu.aku<fz.bjs>.__n11ec2f2bec71e2d47ab61ffb(fz.bjs a, string b, string c, char type, RalviRio.Common.Types.PropertySet properties, bool f, bool g)
		{
			if (serverWorkerManager == null)
			{
				throw new Exception(az.ctz.Get(138644));
			}

			a.ugy(bki.uni.uws);
			if (type == 'E')
			{
				a.ugy(bki.uni.uwt);
			}
			else
			{
				a.ugy(bki.uni.uwu);
			}

			return serverWorkerManager.wai(a.RemoteInfo, RalviRio.Core.MSEnv.AppVersion, a.Session.UserName, a.Session.UserAgent, a.Session.MachineName, b, c, type, properties, f, g);
		}

		void bu.aku<fz.bjs>.__n906d6c70086e3fd46ba8a27d(fz.bjs a, RalviRio.Core.MSBinaryString token)
		{
			if (serverWorkerManager == null)
			{
				throw new Exception(az.ctz.Get(138644));
			}
			serverWorkerManager.waj(token);
		}

		dm.aqz bu.aku<fz.bjs>.__n0a9ddeb8885b0c8c13ad7aff(fz.bjs a, RalviRio.Core.MSBinaryString token, long c, int d)
		{
			if (serverWorkerManager == null)
			{
				throw new Exception(az.ctz.Get(138644));
			}
			return serverWorkerManager.wak(token, c, d);
		}

		RalviRio.Core.MSMemoryStream bu.aku<fz.bjs>.__n713dd8e3558c2af8e9369d2b(fz.bjs a, RalviRio.Core.MSBinaryString token)
		{
			if (serverWorkerManager == null)
			{
				throw new Exception(az.ctz.Get(138644));
			}
			return serverWorkerManager.wal(token);
		}

		void bu.aku<fz.bjs>.__n7036c7dbdacf114fc5218cff(fz.bjs a, RalviRio.Core.MSBinaryString token)
		{
			if (serverWorkerManager == null)
			{
				throw new Exception(az.ctz.Get(138644));
			}
			serverWorkerManager.wam(token);
		}

		dm.aqy[] bu.aku<fz.bjs>.__neb43a26773fa3d99d10ea57b(fz.bjs a)
		{
			a.ugy(bki.uni.uwv);
			return serverWorkerManager.wan();
		}

		void bu.aku<fz.bjs>.__n5463f53935e3e0b6091cffca(fz.bjs a, bool flag)
		{
			a.ugy(bki.uni.uww);

			// The session flag is set before the store is frozen; the thaw method below clears it
			// again.
			a.Session.vqi = true;
			((bu.akq)this).__nb68021a706c5ec48e187863f(flag);
		}

		void bu.akq.__nb68021a706c5ec48e187863f(bool flag)
		{
			storeProvider.vps(flag);
		}

		void bu.aku<fz.bjs>.__nf2a74c67411dcb664981561b(fz.bjs a)
		{
			a.ugy(bki.uni.uwx);

			a.Session.vqi = false;
			((bu.akq)this).__n542561e75182b5b044a70e6c();
		}

		/// <summary>
		/// After the thaw, a lease is taken and released at once. A failure there is only logged,
		/// so the thaw itself never fails for that reason.
		/// </summary>
		void bu.akq.__n542561e75182b5b044a70e6c()
		{
			storeProvider.vpt();
			lastThawTime = DateTime.UtcNow;

			try
			{
				AcquireStore(az.ctz.Get(138802)).Dispose();
			}
			catch (Exception exception)
			{
				RalviRio.Common.DebugLog.hbm(az.ctz.Get(138827), exception);
			}
		}

		/// <summary>
		/// The store's own entries come first. When the directory from ukw exists, one more
		/// non-recursive entry for it is added at the end.
		/// </summary>
		dm.arj[] bu.akq.__ncec40886c2c5870821adcbd8(bool flag)
		{
			var storeInfos = new List<dm.arj>();

			using (var lease = AcquireStore(az.ctz.Get(138888)))
			{
				storeInfos.AddRange(lease.Instance.xnf(flag));
			}

			var writerDirectory = ukw();
			if (Directory.Exists(writerDirectory))
			{
				var writerStore = new dm.arj();
				writerStore.LogicalPath = az.ctz.Get(138925);
				writerStore.PhysicalPath = writerDirectory;
				writerStore.PhysicalNamePattern = az.ctz.Get(138958);
				writerStore.Recursive = false;
				storeInfos.Add(writerStore);
			}

			return storeInfos.ToArray();
		}

		/// <summary>
		/// Progress starts at 0 and the store is frozen during the copy. The inner finally thaws
		/// the store and takes a test lease even when ukp throws, so the store is never left
		/// frozen. Copy errors that ukp reports through hasErrors are raised as an exception only
		/// after progress reaches 100.
		/// </summary>
		void bu.aku<fz.bjs>.__n91a12bec1156ecbbc4ff4332(fz.bjs a, Guid operationId, string source, string targetDirectory)
		{
			hf.rb.hon(targetDirectory, az.ctz.Get(99646));
			a.ugy(bki.uni.uwy);
			RalviRio.Common.IO.Terminal.lww(operationId);
			try
			{
				RalviRio.Common.IO.Terminal.lwy(0);
				RalviRio.Common.IO.Terminal.lwx(fz.bni.BackupFreezingArchive);

				storeProvider.vps(true);

				var hasErrors = false;

				try
				{
					var options = new dl.aaa();

					var baseDirectory = targetDirectory;
					// One subfolder is always added under the target; a second one is added only
					// when ap.akz.mcr is false. The original target is passed on as the base
					// directory.
					targetDirectory = Path.Combine(targetDirectory, az.ctz.Get(138967));
					if (!ap.akz.mcr)
					{
						targetDirectory = Path.Combine(targetDirectory, az.ctz.Get(138988));
					}

					ukp(source, targetDirectory, baseDirectory, true, ref hasErrors, az.ctz.Get(1771), options);
				}
				finally
				{
					RalviRio.Common.IO.Terminal.lwx(fz.bni.BackupThawingArchive);
					storeProvider.vpt();

					try
					{
						AcquireStore(az.ctz.Get(66105)).Dispose();
					}
					catch (Exception exception)
					{
						RalviRio.Common.DebugLog.hbm(az.ctz.Get(138997), exception);
					}
				}

				RalviRio.Common.IO.Terminal.lwy(100);

				if (hasErrors)
				{
					throw new Exception(fz.bni.BackupErrors);
				}

				RalviRio.Common.IO.Terminal.lwx(fz.bni.BackupNoErrors);
			}
			finally
			{
				RalviRio.Common.IO.Terminal.lxe(true);
			}
		}

		/// <summary>
		/// ujw is checked without the lock and then again inside lock ujx. A caller that finds it
		/// set is rejected with InvalidOperationException. A caller already waiting on the lock
		/// runs after the first one, because the finally clears ujw before the lock is released.
		/// </summary>
		void bu.aku<fz.bjs>.__n325c8f9da26aa06cba02a6e5(fz.bjs a, Guid operationId)
		{
			var acquired = true;
			if (ujw)
			{
				acquired = false;
			}
			else
			{
				lock (ujx)
				{
					if (ujw)
					{
						acquired = false;
					}
					else
					{
						ujw = true;

						try
						{
							a.ugy(bki.uni.uwz);

							RalviRio.Common.IO.Terminal.lww(operationId);
							RalviRio.Common.IO.Terminal.lwx(fz.bni.StoreRenewMasterKeyStart);

							using (var lease = AcquireStore(az.ctz.Get(66126)))
							{
								// The key is renewed by kev, then xok writes the output of kfg,
								// progress is reported, and xth runs last.
								var keyManagement = ((fl.bqd)lease.Instance).KeyManagement;
								keyManagement.kev();

								lease.Instance.xok(keyManagement.kfg());

								RalviRio.Common.IO.Terminal.lwx(fz.bni.StoreRenewMasterKeyMasterFileRenewed);

								lease.Instance.xth();
							}
						}
						finally
						{
							ujw = false;
						}
					}
				}
			}

			if (!acquired)
			{
				throw new System.InvalidOperationException(az.ctz.Get(139054));
			}
		}

		/// <summary>
		/// Only Home allows this, and both passphrases empty is rejected. An empty old passphrase
		/// with a new one calls kgq and requires an unprotected key. An old passphrase with an
		/// empty new one calls kft and requires a protected key. Both filled calls ChangePassword,
		/// with the new passphrase first.
		/// </summary>
		void bu.aku<fz.bjs>.__nb418d1904d0dd3e272ae9d53(fz.bjs a, string oldPassphrase, string newPassphrase)
		{
			if (host.ProductType != RalviRio.Common.Types.ProductType.Home)
			{
				throw new System.InvalidOperationException(az.ctz.Get(139151));
			}

			if ((string.IsNullOrEmpty(oldPassphrase)) && string.IsNullOrEmpty(newPassphrase))
			{
				throw new System.InvalidOperationException(az.ctz.Get(139252));
			}

			using (var lease = AcquireStore(az.ctz.Get(66155)))
			{
				var keyManagement = ((fl.bqd)lease.Instance).KeyManagement;

				if ((string.IsNullOrEmpty(oldPassphrase)) && (!string.IsNullOrEmpty(newPassphrase)))
				{
					// unprotected

					if (keyManagement.MasterKeyIsPasswordProtected)
					{
						throw new System.InvalidOperationException(az.ctz.Get(139325));
					}

					keyManagement.kgq(newPassphrase);
				}
				else if ((!string.IsNullOrEmpty(oldPassphrase)) && (string.IsNullOrEmpty(newPassphrase)))
				{
					// password-protected

					if (!keyManagement.MasterKeyIsPasswordProtected)
					{
						throw new System.InvalidOperationException(az.ctz.Get(139434));
					}

					keyManagement.kft(oldPassphrase);
				}
				else
				{
					// change password

					if (!keyManagement.MasterKeyIsPasswordProtected)
					{
						throw new System.InvalidOperationException(az.ctz.Get(139555));
					}

					keyManagement.ChangePassword(newPassphrase, oldPassphrase);
				}

				// Every branch ends by writing kfg's output through xok and then calling xth.
				lease.Instance.xok(keyManagement.kfg());
				lease.Instance.xth();
			}
		}

		/// <summary>
		/// Only Home allows this.
		/// </summary>
		bool bu.aku<fz.bjs>.__ncb8ced0a50aa06290577bf19(fz.bjs a)
		{
			if (host.ProductType != RalviRio.Common.Types.ProductType.Home)
			{
				throw new System.InvalidOperationException(az.ctz.Get(139620));
			}

			using (var lease = AcquireStore(az.ctz.Get(66196)))
			{
				return ((fl.bqd)lease.Instance).KeyManagement.MasterKeyIsPasswordProtected;
			}
		}

		/// <summary>
		/// Runs kgp and then writes the key the same way as the methods above, xok and then xth,
		/// before returning kgp's result.
		/// </summary>
		dm.anx bu.aku<fz.bjs>.__n2a8b7c349ebb52991a7ababf(fz.bjs a, bool skipPreScan)
		{
			using (var lease = AcquireStore(az.ctz.Get(66241)))
			{
				var keyManagement = ((fl.bqd)lease.Instance).KeyManagement;

				var modification = keyManagement.kgp(skipPreScan);

				lease.Instance.xok(keyManagement.kfg());
				lease.Instance.xth();

				return modification;
			}
		}

		bool bu.aku<fz.bjs>.__nf86d8d2169802059e8193037(fz.bjs a)
		{
			a.ugy(bki.uni.uxa);

			using (var lease = AcquireStore(az.ctz.Get(66274)))
			{
				return lease.Instance.xnr();
			}
		}

		void bu.aku<fz.bjs>.__nc0bdfdda282e8f7adcbfaffd(fz.bjs a, Guid operationId, int fileGroupId)
		{
			a.ugy(bki.uni.uxb);

			RalviRio.Common.IO.Terminal.lww(operationId);
			try
			{
				using (var lease = AcquireStore(az.ctz.Get(69139)))
				{
					// On success the store's xsv is followed by lxa; lxe runs in every case.
					lease.Instance.xsv(fileGroupId, dl.aaa.jol);

					RalviRio.Common.IO.Terminal.lxa();
					return;
				}
			}
			finally
			{
				RalviRio.Common.IO.Terminal.lxe(true);
			}
		}

		void bu.aku<fz.bjs>.__nf949c01e8ebc44d1e9152f39(fz.bjs a, Guid operationId, byte[] keyData)
		{
			// The culture change lasts on this thread after the call returns.
			System.Threading.Thread.CurrentThread.CurrentUICulture=new System.Globalization.CultureInfo(az.ctz.Get(10062));
			a.ugy(bki.uni.uxc);

			RalviRio.Common.IO.Terminal.lww(operationId);

			try
			{
				using (var lease = AcquireStore(az.ctz.Get(69193)))
				{
					// Only the first group from xnq(false) is used, and it must have the expected
					// properties type.
					var fileGroup = lease.Instance.xnq(false)[0];

					if (fileGroup.Properties.Type != az.ctz.Get(6682))
					{
						throw new System.InvalidOperationException(az.ctz.Get(139741));
					}

					var keyFilePath = RalviRio.Common.Security.KeyManagement.kgl(fileGroup.Properties.DatabaseFilePath);
					// A missing key file, a missing recovery header or a header with no checkpoint
					// entry ends the call normally after a message, with no exception.
					if (!File.Exists(keyFilePath))
					{
						RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(139834));
						return;
					}

					// xni(1, null, true) runs before the key file is loaded.
					lease.Instance.xni(1, null, true);

					var keyManagement = RalviRio.Common.Security.KeyManagement.kfa(keyFilePath);
					// keyData is optional; when given, kfr applies it before the database key is
					// derived.
					if (keyData != null)
					{
						keyManagement.kfr(keyData);
					}

					var databaseKey = keyManagement.kfv(fileGroup.Properties.DatabaseFilePath);

					var recoveryStore = new RalviRio.Storage.RecoveryRecordStore(fileGroup.Properties.ContentPath, databaseKey, true);

					var recoveryHeader = recoveryStore.wzx();
					if (recoveryHeader == null)
					{
						RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(139879));
						return;
					}

					var checkpoint = recoveryHeader[az.ctz.Get(139988)];
					if (checkpoint == null)
					{
						RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140013));
						return;
					}

					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140094));

					RalviRio.Common.IO.Terminal.lwx(string.Format(az.ctz.Get(140147), fileGroup.FileGroupID));
					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140164) + fileGroup.Name);
					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140177) + fileGroup.Properties.DatabaseFilePath);
					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140202) + checkpoint);
					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(2790));

					List<string> damagedFolders;
					List<long> damagedFiles;
					long checkedCount;
					List<string> damagedMetaDataFiles;

					// xsw fills in the damaged folders, damaged files, a checked count and the
					// damaged metadata files; it runs before xob.
					lease.Instance.xsw(fileGroup.FileGroupID, databaseKey, fileGroup.Properties, recoveryHeader, false, out damagedFolders, out damagedFiles, out checkedCount, out damagedMetaDataFiles);

					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(2790));
					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140239));

					RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(2790));

					lease.Instance.xob();

					// Repair runs only when no folders or files are damaged. Each damaged metadata
					// file gets its own xop call, and one failure does not stop the rest. Any
					// failure skips xnz and throws afterwards.
					if (damagedFolders.Count == 0 && damagedFiles.Count == 0)
					{
						var repairFailed = false;
						if (damagedMetaDataFiles.Count > 0)
						{
							foreach (var metaDataFilePath in damagedMetaDataFiles)
							{
								try
								{
									RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140292));
									using (RalviRio.Common.IO.Terminal.lxb())
									{
										lease.Instance.xop(operationId, metaDataFilePath, fileGroup.FileGroupID);
									}
									RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(2790));
								}
								catch
								{
									repairFailed = true;
								}
							}
						}
						if (!repairFailed) // attempt removal only if no error occurred above
						{
							RalviRio.Common.IO.Terminal.lwx(az.ctz.Get(140349));
							using (RalviRio.Common.IO.Terminal.lxb())
							{
								lease.Instance.xnz(fileGroup.FileGroupID, true);
							}
							RalviRio.Common.IO.Terminal.lxa();
						}
						else
						{
							throw new Exception(az.ctz.Get(140422) + Environment.NewLine + az.ctz.Get(140539));
						}
					}
					else
					{
						throw new Exception(az.ctz.Get(140664) + Environment.NewLine + az.ctz.Get(140539));
					}
				}
			}
			finally
			{
				RalviRio.Common.IO.Terminal.lxe(true);
			}
		}
	}
}
