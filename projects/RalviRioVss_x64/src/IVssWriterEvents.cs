/*
 * Declares one event per writer phase. Each handler gets args whose Failure and Fatal properties
 * it can set. Most phases also carry a typed Value, such as metadata, a component list or a Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace RalviRio.Vss
{
	public interface IVssWriterEvents
	{
		event EventHandler<VssWriterEventArgs<VssWriterMetadata>> Identify;

		event EventHandler<VssWriterEventArgs<VssWriterComponents>> PrepareBackup;

		event EventHandler<VssWriterEventArgs> PrepareSnapshot;

		event EventHandler<VssWriterEventArgs> Freeze;

		event EventHandler<VssWriterEventArgs> Thaw;

		event EventHandler<VssWriterEventArgs<VssWriterComponents>> PostSnapshot;

		event EventHandler<VssWriterEventArgs> Abort;

		event EventHandler<VssWriterEventArgs<VssWriterComponents>> BackupComplete;

		/// <summary>
		/// BackupShutdown carries a Guid as its payload, not a component list.
		/// </summary>
		event EventHandler<VssWriterEventArgs<Guid>> BackupShutdown;

		event EventHandler<VssWriterEventArgs<VssWriterComponents>> PreRestore;

		event EventHandler<VssWriterEventArgs<VssWriterComponents>> PostRestore;
	}
}
