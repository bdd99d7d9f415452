/*
 * Wraps a native VSS writer so that managed code can answer Volume Shadow Copy callbacks through
 * .NET events. Initialize creates the native writer, registers it under an id, a name and a
 * timeout, and then installs managed callbacks into it. Uninitialize releases the name buffer, the
 * callback handles and the native writer. Each native callback raises the matching event
 * synchronously. The handler's Failure and Fatal settings on the event args decide which writer
 * error is reported back and whether the callback returns true. Exceptions are routed to
 * ExceptionOccurred and, except in OnIdentify, reported as a retryable writer error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RalviRio.Vss
{
	public unsafe partial class MSVssWriter : IVssWriter, IDisposable
	{
		/// <summary>
		/// HRESULTs that SetWriterFailure passes to the native writer, one for each
		/// VssWriterFailure value other than Success.
		/// </summary>
		private const int VSS_E_WRITERERROR_INCONSISTENTSNAPSHOT = unchecked((int)0x800423F0);
		private const int VSS_E_WRITERERROR_OUTOFRESOURCES = unchecked((int)0x800423F1);
		private const int VSS_E_WRITERERROR_TIMEOUT = unchecked((int)0x800423F2);
		private const int VSS_E_WRITERERROR_RETRYABLE = unchecked((int)0x800423F3);
		private const int VSS_E_WRITERERROR_NONRETRYABLE = unchecked((int)0x800423F4);

		/// <summary>
		/// Native writer created in Initialize and released in Uninitialize; it is null before
		/// Initialize, after a failed Initialize and after Uninitialize, and InitializeCallbacks
		/// writes the callback pointers into it.
		/// </summary>
		private global::MSVssWriterImpl* writer;

		/// <summary>
		/// One handle per native callback, each keeping its delegate reachable so the function
		/// pointer stored in the native writer stays valid; FreeCallbacks releases them all.
		/// </summary>
		private GCHandle onIdentifyHandle;
		private GCHandle onPrepareBackupHandle;
		private GCHandle onPrepareSnapshotHandle;
		private GCHandle onFreezeHandle;
		private GCHandle onThawHandle;
		private GCHandle onPostSnapshotHandle;
		private GCHandle onAbortHandle;
		private GCHandle onBackupCompleteHandle;
		private GCHandle onBackupShutdownHandle;
		private GCHandle onPreRestoreHandle;
		private GCHandle onPostRestoreHandle;

		private global::_GUID* vssWriterId;
		/// <summary>
		/// UTF-16 copy of the writer name from StringToHGlobalUni, owned by this object and
		/// released with FreeHGlobal on an Initialize failure or in Uninitialize.
		/// </summary>
		private ushort* vssWriterName;

		public MSVssWriter()
		{
		}

		/// <summary>
		/// The order matters: the id and name buffers must exist before InitVssWriter reads them,
		/// and callbacks can only be installed once the native writer exists and has initialized.
		/// </summary>
		public virtual void Initialize(Guid writerId, string writerName, uint timeout)
		{
			vssWriterId = Module1.ToVSS_ID(writerId);

			vssWriterName = (ushort*)Marshal.StringToHGlobalUni(writerName).ToPointer();

			writer = Module1.InitializeVssWriter();

			int hr = Module1.InitVssWriter(writer, *vssWriterId, vssWriterName, timeout);

			// A negative value is a failing HRESULT; the writer and name buffer are released and
			// nulled before throwing, so Uninitialize afterwards finds nothing to free there.
			if (hr < 0)
			{
				Marshal.FreeHGlobal(new IntPtr(vssWriterName));
				vssWriterName = null;
				Module1.FreeVssWriter(writer);
				writer = null;
				throw new Exception("Could not initialize VssWriter.", new Win32Exception(hr));
			}

			// Runs only after InitVssWriter succeeded, so a failed Initialize leaves no callback
			// handles allocated.
			InitializeCallbacks();
			// Keeps this object reachable until the native setup above has finished.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Each step checks for null or an allocated handle, so a second call, or a call after a
		/// failed Initialize, makes no native call.
		/// </summary>
		public virtual void Uninitialize()
		{
			vssWriterId = null;
			if (vssWriterName != null)
			{
				IntPtr ptr = new IntPtr(vssWriterName);
				Marshal.FreeHGlobal(ptr);
				vssWriterName = null;
			}

			// Callback handles are released before the native writer is freed.
			FreeCallbacks();

			int hr;
			if (writer != null)
			{
				hr = Module1.FreeVssWriter(writer);
				// The field is cleared before the result is checked, so a failing FreeVssWriter
				// still leaves the writer null and it is not freed twice.
				writer = null;

				if (hr < 0)
					throw new Exception("Could not uninitialize VssWriter.", new Win32Exception(hr));
			}

			GC.KeepAlive(this);
		}

		// Callbacks
		public virtual bool OnIdentify(global::IVssCreateWriterMetadata* pMetadata)
		{
			// Unlike the other callbacks, this one has no Failure check: only an exception makes
			// it return false, and no writer failure is reported.
			Console.WriteLine("MSVssWriter::OnIdentify");

			try
			{
				// Identify handlers fill this metadata; only after all of them return are its
				// components passed to the native metadata object.
				VssWriterMetadata metadata = new VssWriterMetadata();

				VssWriterEventArgs<VssWriterMetadata> args =
					new VssWriterEventArgs<VssWriterMetadata>(metadata);

				raise_Identify(this, args);

				// A component with two file groups gives one AddComponent call and then two
				// AddFilesToFileGroup calls; the first negative HRESULT throws and ends the whole
				// loop.
				foreach (VssComponent component in metadata.VssComponents)
				{
					int hr = AddComponent(pMetadata, component);
					if (hr < 0)
						throw new Win32Exception(hr);

					foreach (VssFileGroupFiles fileGroupFiles in component.FileGroupFiles)
					{
						hr = AddFilesToFileGroup(pMetadata, component, fileGroupFiles);

						if (hr < 0)
							throw new Win32Exception(hr);
					}
				}
			}
			catch (Exception exception)
			{
				// Any exception, including one from a native add, is reported under this
				// callback's name, and the callback returns false.
				OnExceptionOccurred("OnIdentify", exception);
				return false;
			}

			return true;
		}

		public virtual bool OnPrepareBackup(global::IVssWriterComponents* pComponents)
		{
			// The handlers receive a new, empty VssWriterComponents; pComponents is not passed to
			// them.
			Console.WriteLine("MSVssWriter::OnPrepareBackup");

			VssWriterEventArgs<VssWriterComponents> args;
			try
			{
				args = new VssWriterEventArgs<VssWriterComponents>(new VssWriterComponents());
				raise_PrepareBackup(this, args);

				// A handler reporting, for example, Failure = Timeout with Fatal = false sets the
				// timeout writer error and still returns true; with Fatal = true it returns false.
				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnPrepareBackup", exception);
				// An exception is always reported to the native writer as a retryable failure.
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			// Reached only on the success path; the failure returns leave earlier.
			GC.KeepAlive(this);
			return true;
		}

		public virtual bool OnPrepareSnapshot()
		{
			// Same pattern as OnPrepareBackup, but the event args carry no payload; handlers only
			// set Failure and Fatal.
			Console.WriteLine("MSVssWriter::OnPrepareSnapshot");

			VssWriterEventArgs args;
			try
			{
				args = new VssWriterEventArgs();
				raise_PrepareSnapshot(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnPrepareSnapshot", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		public virtual bool OnFreeze()
		{
			// Same handler-failure and exception handling as OnPrepareSnapshot.
			Console.WriteLine("MSVssWriter::OnFreeze");

			VssWriterEventArgs args;
			try
			{
				args = new VssWriterEventArgs();
				raise_Freeze(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnFreeze", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		public virtual bool OnThaw()
		{
			// Same handler-failure and exception handling as OnPrepareSnapshot.
			Console.WriteLine("MSVssWriter::OnThaw");

			VssWriterEventArgs args;
			try
			{
				args = new VssWriterEventArgs();
				raise_Thaw(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnThaw", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		public virtual bool OnPostSnapshot(global::IVssWriterComponents* pComponents)
		{
			// Same pattern as OnPrepareBackup: handlers get a new components object, and
			// pComponents is not used.
			Console.WriteLine("MSVssWriter::OnPostSnapshot");

			VssWriterEventArgs<VssWriterComponents> args;
			try
			{
				args = new VssWriterEventArgs<VssWriterComponents>(new VssWriterComponents());
				raise_PostSnapshot(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnPostSnapshot", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		public virtual bool OnAbort()
		{
			// Same pattern as OnPrepareSnapshot, raised through the Abort event.
			Console.WriteLine("MSVssWriter::OnAbort");

			VssWriterEventArgs args;
			try
			{
				args = new VssWriterEventArgs();
				raise_Abort(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnAbort", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		public virtual bool OnBackupComplete(global::IVssWriterComponents* pComponents)
		{
			// Same pattern as OnPrepareBackup, raised through the BackupComplete event.
			Console.WriteLine("MSVssWriter::OnBackupComplete");

			VssWriterEventArgs<VssWriterComponents> args;
			try
			{
				args = new VssWriterEventArgs<VssWriterComponents>(new VssWriterComponents());
				raise_BackupComplete(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnBackupComplete", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		// Restore callbacks
		public virtual bool OnPreRestore(global::IVssWriterComponents* pComponents)
		{
			// Same pattern as OnPrepareBackup; this and OnPostRestore serve the restore side.
			Console.WriteLine("MSVssWriter::OnPreRestore");

			VssWriterEventArgs<VssWriterComponents> args;
			try
			{
				args = new VssWriterEventArgs<VssWriterComponents>(new VssWriterComponents());
				raise_PreRestore(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnPreRestore", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		public virtual bool OnPostRestore(global::IVssWriterComponents* pComponents)
		{
			// Same pattern as OnPrepareBackup, raised through the PostRestore event.
			Console.WriteLine("MSVssWriter::OnPostRestore");

			VssWriterEventArgs<VssWriterComponents> args;
			try
			{
				args = new VssWriterEventArgs<VssWriterComponents>(new VssWriterComponents());
				raise_PostRestore(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnPostRestore", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		/// <summary>
		/// Handlers run inside the native callback, and their settings on the args decide what that
		/// callback returns.
		/// </summary>
		public virtual event EventHandler<VssWriterEventArgs<VssWriterMetadata>> Identify;
		public virtual event EventHandler<VssWriterEventArgs<VssWriterComponents>> PrepareBackup;
		public virtual event EventHandler<VssWriterEventArgs> PrepareSnapshot;
		public virtual event EventHandler<VssWriterEventArgs> Freeze;
		public virtual event EventHandler<VssWriterEventArgs> Thaw;
		public virtual event EventHandler<VssWriterEventArgs<VssWriterComponents>> PostSnapshot;
		public virtual event EventHandler<VssWriterEventArgs> Abort;
		public virtual event EventHandler<VssWriterEventArgs<VssWriterComponents>> BackupComplete;
		public virtual event EventHandler<VssWriterEventArgs<Guid>> BackupShutdown;

		public virtual event EventHandler<VssWriterEventArgs<VssWriterComponents>> PreRestore;
		public virtual event EventHandler<VssWriterEventArgs<VssWriterComponents>> PostRestore;

		/// <summary>
		/// Raised only through OnExceptionOccurred, with the name of the callback in which the
		/// exception was caught.
		/// </summary>
		public virtual event EventHandler<VssWriterExceptionEventArgs> ExceptionOccurred;

		/// <summary>
		/// The delegate is copied to a local first, so a handler removed between the null check and
		/// the call cannot cause a null invocation.
		/// </summary>
		protected virtual void raise_Identify(object sender, VssWriterEventArgs<VssWriterMetadata> e)
		{
			EventHandler<VssWriterEventArgs<VssWriterMetadata>> handler = Identify;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_PrepareBackup(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			EventHandler<VssWriterEventArgs<VssWriterComponents>> handler = PrepareBackup;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_PrepareSnapshot(object sender, VssWriterEventArgs e)
		{
			EventHandler<VssWriterEventArgs> handler = PrepareSnapshot;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_Freeze(object sender, VssWriterEventArgs e)
		{
			EventHandler<VssWriterEventArgs> handler = Freeze;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_Thaw(object sender, VssWriterEventArgs e)
		{
			EventHandler<VssWriterEventArgs> handler = Thaw;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_PostSnapshot(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			EventHandler<VssWriterEventArgs<VssWriterComponents>> handler = PostSnapshot;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_Abort(object sender, VssWriterEventArgs e)
		{
			EventHandler<VssWriterEventArgs> handler = Abort;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_BackupComplete(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			EventHandler<VssWriterEventArgs<VssWriterComponents>> handler = BackupComplete;
			if (handler != null)
				handler(sender, e);
		}

		/// <summary>
		/// The args carry the snapshot set id converted from the native GUID in OnBackupShutdown.
		/// </summary>
		protected virtual void raise_BackupShutdown(object sender, VssWriterEventArgs<Guid> e)
		{
			EventHandler<VssWriterEventArgs<Guid>> handler = BackupShutdown;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_PreRestore(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			EventHandler<VssWriterEventArgs<VssWriterComponents>> handler = PreRestore;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_PostRestore(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			EventHandler<VssWriterEventArgs<VssWriterComponents>> handler = PostRestore;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void raise_ExceptionOccurred(object sender, VssWriterExceptionEventArgs e)
		{
			EventHandler<VssWriterExceptionEventArgs> handler = ExceptionOccurred;
			if (handler != null)
				handler(sender, e);
		}

		/// <summary>
		/// IsAllocated skips handles that were never allocated or were already freed; Free resets
		/// the field, so repeated calls are harmless.
		/// </summary>
		private void FreeCallbacks()
		{
			if (onIdentifyHandle.IsAllocated)
				onIdentifyHandle.Free();
			if (onPrepareBackupHandle.IsAllocated)
				onPrepareBackupHandle.Free();
			if (onPrepareSnapshotHandle.IsAllocated)
				onPrepareSnapshotHandle.Free();
			if (onFreezeHandle.IsAllocated)
				onFreezeHandle.Free();
			if (onThawHandle.IsAllocated)
				onThawHandle.Free();
			if (onPostSnapshotHandle.IsAllocated)
				onPostSnapshotHandle.Free();
			if (onAbortHandle.IsAllocated)
				onAbortHandle.Free();
			if (onBackupCompleteHandle.IsAllocated)
				onBackupCompleteHandle.Free();
			if (onBackupShutdownHandle.IsAllocated)
				onBackupShutdownHandle.Free();
			if (onPreRestoreHandle.IsAllocated)
				onPreRestoreHandle.Free();
			if (onPostRestoreHandle.IsAllocated)
				onPostRestoreHandle.Free();
		}

		/// <summary>
		/// Success, and any value not listed here, makes no native call, so nothing is reported.
		/// </summary>
		private void SetWriterFailure(VssWriterFailure failure)
		{
			switch (failure)
			{
			case VssWriterFailure.InconsistentSnapshot:
				Module1.ImpVssWriterFailure(writer, VSS_E_WRITERERROR_INCONSISTENTSNAPSHOT);
				break;
			case VssWriterFailure.NonRetryable:
				Module1.ImpVssWriterFailure(writer, VSS_E_WRITERERROR_NONRETRYABLE);
				break;
			case VssWriterFailure.OutOfResources:
				Module1.ImpVssWriterFailure(writer, VSS_E_WRITERERROR_OUTOFRESOURCES);
				break;
			case VssWriterFailure.Retryable:
				Module1.ImpVssWriterFailure(writer, VSS_E_WRITERERROR_RETRYABLE);
				break;
			case VssWriterFailure.Timeout:
				Module1.ImpVssWriterFailure(writer, VSS_E_WRITERERROR_TIMEOUT);
				break;
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Exceptions thrown by ExceptionOccurred handlers are swallowed, so the calling catch
		/// block still goes on to set the writer failure and return false.
		/// </summary>
		private void OnExceptionOccurred(string eventName, Exception exception)
		{
			try
			{
				raise_ExceptionOccurred(this, new VssWriterExceptionEventArgs(eventName, exception));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Releases nothing itself; the native writer, the name buffer and the callback handles are
		/// released by Uninitialize.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
