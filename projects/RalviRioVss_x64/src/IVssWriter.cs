/*
 * Writer contract: start with an ID, name and timeout, stop, and report exceptions through an
 * event.
 */
using System;

namespace RalviRio.Vss
{
	public interface IVssWriter : IVssWriterEvents
	{
		void Initialize(Guid writerID, string writerName, uint timeout);

		void Uninitialize();

		event EventHandler<VssWriterExceptionEventArgs> ExceptionOccurred;
	}
}
