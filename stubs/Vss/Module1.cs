// Stand-in for the native helper functions of the VSS writer's mixed-mode module (Module1): they create the native writer
// object, initialize and subscribe it, free it, and pass a writer failure on to CVssWriter::SetWriterFailure.
using System;
using System.Runtime.InteropServices;

internal static unsafe class Module1
{
	public static _GUID* ToVSS_ID(Guid id)
	{
		_GUID* guid = (_GUID*)Marshal.AllocHGlobal(sizeof(_GUID));
		*(Guid*)guid = id;
		return guid;
	}

	public static MSVssWriterImpl* InitializeVssWriter()
	{
		MSVssWriterImpl* writer = (MSVssWriterImpl*)Marshal.AllocHGlobal(sizeof(MSVssWriterImpl));
		*writer = default(MSVssWriterImpl);
		writer->writer = GCHandle.ToIntPtr(GCHandle.Alloc(new MSVssWriterImpl.Writer(writer)));
		return writer;
	}

	public static int InitVssWriter(MSVssWriterImpl* writer, _GUID writerId, ushort* writerName, uint timeout)
	{
		int hr = writer->Target.Initialize(writerId, new string((char*)writerName), timeout);
		if (hr < 0)
			return hr;
		return writer->Target.Subscribe();
	}

	public static int FreeVssWriter(MSVssWriterImpl* writer)
	{
		int hr = writer->Target.Unsubscribe();
		GCHandle.FromIntPtr(writer->writer).Free();
		Marshal.FreeHGlobal((IntPtr)writer);
		return hr;
	}

	public static void ImpVssWriterFailure(MSVssWriterImpl* writer, int hr)
	{
		writer->Target.SetWriterFailure(hr);
	}
}
