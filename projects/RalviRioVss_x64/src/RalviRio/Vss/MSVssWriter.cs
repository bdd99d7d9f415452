/*
 * Connects the managed callbacks to the native writer and copies component and file-group metadata
 * into the native metadata object. InitializeCallbacks needs a writer that is already initialized,
 * and each delegate stays reachable through its handle until FreeCallbacks runs.
 */
using System;
using System.Runtime.InteropServices;

namespace RalviRio.Vss
{
	public unsafe partial class MSVssWriter
	{
		private void InitializeCallbacks()
		{
			// Each line stores a function pointer in a field of the native writer and keeps its
			// delegate in the matching handle field.
			writer->OnIdentify = Pin(new CreateWriterMetadataDelegate(OnIdentify), ref onIdentifyHandle);
			writer->OnPrepareBackup = Pin(new WriterComponentsDelegate(OnPrepareBackup), ref onPrepareBackupHandle);
			writer->OnPrepareSnapshot = Pin(new NoParamsDelegate(OnPrepareSnapshot), ref onPrepareSnapshotHandle);
			writer->OnFreeze = Pin(new NoParamsDelegate(OnFreeze), ref onFreezeHandle);
			writer->OnThaw = Pin(new NoParamsDelegate(OnThaw), ref onThawHandle);
			writer->OnPostSnapshot = Pin(new WriterComponentsDelegate(OnPostSnapshot), ref onPostSnapshotHandle);
			writer->OnAbort = Pin(new NoParamsDelegate(OnAbort), ref onAbortHandle);
			writer->OnBackupComplete = Pin(new WriterComponentsDelegate(OnBackupComplete), ref onBackupCompleteHandle);
			writer->OnBackupShutdown = Pin(new GuidDelegate(OnBackupShutdown), ref onBackupShutdownHandle);
			writer->OnPreRestore = Pin(new WriterComponentsDelegate(OnPreRestore), ref onPreRestoreHandle);
			writer->OnPostRestore = Pin(new WriterComponentsDelegate(OnPostRestore), ref onPostRestoreHandle);
		}

		/// <summary>
		/// GCHandle.Alloc with the default type keeps the delegate from being collected; the
		/// function pointer stays callable only as long as the delegate lives.
		/// </summary>
		private static IntPtr Pin(Delegate callback, ref GCHandle handle)
		{
			handle = GCHandle.Alloc(callback);
			return Marshal.GetFunctionPointerForDelegate(callback);
		}

		private static int AddComponent(global::IVssCreateWriterMetadata* pMetadata, VssComponent component)
		{
			// The strings are fixed for the duration of the call; a null string gives a null
			// pointer. The arguments between caption and the selectable flags are always null, 0,
			// false and false.
			fixed (char* logicalPath = component.LogicalPath, name = component.Name, caption = component.Caption)
			{
				return pMetadata->AddComponent(component.ComponentType, (ushort*)logicalPath, (ushort*)name, (ushort*)caption, null, 0,
					false, false, component.Selectable, component.SelectableForRestore);
			}
		}

		private static int AddFilesToFileGroup(global::IVssCreateWriterMetadata* pMetadata, VssComponent component, VssFileGroupFiles fileGroupFiles)
		{
			// The component's logical path and name identify which component the file group is
			// added to.
			fixed (char* logicalPath = component.LogicalPath, name = component.Name, path = fileGroupFiles.Path,
				fileSpec = fileGroupFiles.FileSpec, alternatePath = fileGroupFiles.AlternatePath)
			{
				return pMetadata->AddFilesToFileGroup((ushort*)logicalPath, (ushort*)name, (ushort*)path, (ushort*)fileSpec,
					fileGroupFiles.Recursive, (ushort*)alternatePath, fileGroupFiles.BackupType);
			}
		}

		public virtual bool OnBackupShutdown(global::_GUID snapshotSetId)
		{
			Console.WriteLine("MSVssWriter::OnBackupShutdown");

			VssWriterEventArgs<Guid> args;
			try
			{
				// Reinterprets the native 16-byte GUID as a System.Guid without conversion.
				args = new VssWriterEventArgs<Guid>(*(Guid*)&snapshotSetId);
				raise_BackupShutdown(this, args);

				if (args.Failure != VssWriterFailure.Success)
				{
					SetWriterFailure(args.Failure);
					return !args.Fatal;
				}
			}
			catch (Exception exception)
			{
				OnExceptionOccurred("OnBackupShutdown", exception);
				SetWriterFailure(VssWriterFailure.Retryable);
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}
	}
}
