// Stand-in for the native side of the Windows VSS API (vss.h, vswriter.h) that MSVssWriter handles by pointer:
// the GUID struct, the writer object MSVssWriterImpl (a CVssWriter calling back into the managed writer through
// function pointers), and the metadata/components interfaces the VSS service hands to the writer's callbacks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RalviRio.Vss;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _GUID
{
	public uint Data1;
	public ushort Data2;
	public ushort Data3;
	public fixed byte Data4[8];
}

/// <summary>The native writer object: a CVssWriter whose callbacks go to the function pointers the managed writer sets.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct MSVssWriterImpl
{
	public IntPtr OnIdentify;
	public IntPtr OnPrepareBackup;
	public IntPtr OnPrepareSnapshot;
	public IntPtr OnFreeze;
	public IntPtr OnThaw;
	public IntPtr OnPostSnapshot;
	public IntPtr OnAbort;
	public IntPtr OnBackupComplete;
	public IntPtr OnBackupShutdown;
	public IntPtr OnPreRestore;
	public IntPtr OnPostRestore;

	internal IntPtr writer;

	internal sealed class Writer : CVssWriter
	{
		readonly MSVssWriterImpl* impl;

		public Writer(MSVssWriterImpl* impl)
		{
			this.impl = impl;
		}

		static bool Call<T>(IntPtr callback, Func<T, bool> invoke) where T : class
		{
			return callback == IntPtr.Zero || invoke(Marshal.GetDelegateForFunctionPointer(callback, typeof(T)) as T);
		}

		public override bool OnIdentify(IVssCreateWriterMetadata* pMetadata) => Call<CreateWriterMetadataDelegate>(impl->OnIdentify, d => d(pMetadata));
		public override bool OnPrepareBackup(IVssWriterComponents* pComponents) => Call<WriterComponentsDelegate>(impl->OnPrepareBackup, d => d(pComponents));
		public override bool OnPrepareSnapshot() => Call<NoParamsDelegate>(impl->OnPrepareSnapshot, d => d());
		public override bool OnFreeze() => Call<NoParamsDelegate>(impl->OnFreeze, d => d());
		public override bool OnThaw() => Call<NoParamsDelegate>(impl->OnThaw, d => d());
		public override bool OnPostSnapshot(IVssWriterComponents* pComponents) => Call<WriterComponentsDelegate>(impl->OnPostSnapshot, d => d(pComponents));
		public override bool OnAbort() => Call<NoParamsDelegate>(impl->OnAbort, d => d());
		public override bool OnBackupComplete(IVssWriterComponents* pComponents) => Call<WriterComponentsDelegate>(impl->OnBackupComplete, d => d(pComponents));
		public override bool OnBackupShutdown(_GUID snapshotSetId) => Call<GuidDelegate>(impl->OnBackupShutdown, d => d(snapshotSetId));
		public override bool OnPreRestore(IVssWriterComponents* pComponents) => Call<WriterComponentsDelegate>(impl->OnPreRestore, d => d(pComponents));
		public override bool OnPostRestore(IVssWriterComponents* pComponents) => Call<WriterComponentsDelegate>(impl->OnPostRestore, d => d(pComponents));
	}

	internal Writer Target => (Writer)GCHandle.FromIntPtr(writer).Target;
}

/// <summary>What a writer declares in OnIdentify; the VSS service keeps it as the writer's metadata.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct IVssCreateWriterMetadata
{
	internal IntPtr components;

	internal List<VssComponent> Components => (List<VssComponent>)GCHandle.FromIntPtr(components).Target;

	/// <summary>
	/// Keeps only type, logical path, name, caption and the two selectable flags; unlike the real
	/// IVssCreateWriterMetadata, this stub ignores the icon, bRestoreMetadata,
	/// bNotifyOnBackupComplete and dwComponentFlags.
	/// </summary>
	public int AddComponent(VssComponentType ct, ushort* wszLogicalPath, ushort* wszComponentName, ushort* wszCaption, byte* pbIcon, uint cbIcon,
		bool bRestoreMetadata, bool bNotifyOnBackupComplete, bool bSelectable, bool bSelectableForRestore = false, uint dwComponentFlags = 0)
	{
		// A duplicate component gives E_INVALIDARG here, where the real AddComponent reports
		// VSS_E_OBJECT_ALREADY_EXISTS.
		if (wszComponentName == null || Find(wszLogicalPath, wszComponentName) != null)
			return CVssWriter.E_INVALIDARG;
		Components.Add(new VssComponent
		{
			ComponentType = ct,
			LogicalPath = ToString(wszLogicalPath),
			Name = ToString(wszComponentName),
			Caption = ToString(wszCaption),
			Selectable = bSelectable,
			SelectableForRestore = bSelectableForRestore
		});
		return CVssWriter.S_OK;
	}

	public int AddFilesToFileGroup(ushort* wszLogicalPath, ushort* wszGroupName, ushort* wszPath, ushort* wszFilespec, bool bRecursive,
		ushort* wszAlternateLocation, VssFileSpecBackupType dwBackupTypeMask = VssFileSpecBackupType.VSS_FSBT_ALL_BACKUP_REQUIRED | VssFileSpecBackupType.VSS_FSBT_ALL_SNAPSHOT_REQUIRED)
	{
		VssComponent component = Find(wszLogicalPath, wszGroupName);
		if (component == null || component.ComponentType != VssComponentType.FileGroup || wszPath == null || wszFilespec == null)
			return CVssWriter.E_INVALIDARG;
		component.FileGroupFiles.Add(new VssFileGroupFiles
		{
			Path = ToString(wszPath),
			FileSpec = ToString(wszFilespec),
			Recursive = bRecursive,
			AlternatePath = ToString(wszAlternateLocation),
			BackupType = dwBackupTypeMask
		});
		return CVssWriter.S_OK;
	}

	VssComponent Find(ushort* wszLogicalPath, ushort* wszName)
	{
		string logicalPath = ToString(wszLogicalPath) ?? string.Empty, name = ToString(wszName);
		return Components.Find(c => (c.LogicalPath ?? string.Empty) == logicalPath && c.Name == name);
	}

	static string ToString(ushort* s) => s == null ? null : new string((char*)s);
}

/// <summary>The components the requester selected, handed to the backup and restore callbacks.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct IVssWriterComponents
{
	/// <summary>
	/// Carries only a count; the real IVssWriterComponents hands out the selected components
	/// themselves, which this stub cannot.
	/// </summary>
	public uint ComponentCount;
}
