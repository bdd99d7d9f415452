// Stands in for the streaming deflate of the Rebex mail library (Rebex.IO.Compression: DeflateCompressor,
// DeflateDecompressor, CompressorState, BlockFlag) that the in-tree IMAP client uses for COMPRESS=DEFLATE.
// The deflate work is handed to SharpZipLib's Deflater/Inflater (raw deflate, sync flush per block).
using System;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace Rebex.IO.Compression
{
	public enum CompressorState
	{
		NewInput = 0,
		MoreOutput = 1,
		Finished = 2,
	}

	public enum BlockFlag
	{
		None = 0,
		FlushBlock = 1,
		FinishStream = 2,
	}

	internal class DeflateCompressor
	{
		private readonly Deflater _deflater = new Deflater(Deflater.DEFAULT_COMPRESSION, true);

		public CompressorState State { get; private set; }

		public void SetInput(byte[] buffer, int offset, int count, BlockFlag flag)
		{
			_deflater.SetInput(buffer, offset, count);
			if (flag == BlockFlag.FlushBlock)
				_deflater.Flush();
			else if (flag == BlockFlag.FinishStream)
				_deflater.Finish();
			State = CompressorState.MoreOutput;
		}

		public int Process(byte[] buffer, int offset, int count)
		{
			int n = _deflater.Deflate(buffer, offset, count);
			if (n < count)
				State = _deflater.IsFinished ? CompressorState.Finished : CompressorState.NewInput;
			return n;
		}
	}

	internal class DeflateDecompressor
	{
		private readonly Inflater _inflater = new Inflater(true);
		private readonly byte[] _output = new byte[65536];
		private int _offset;
		private int _length;

		public CompressorState State { get; private set; }

		public void SetInput(byte[] buffer, int offset, int count, BlockFlag flag)
		{
			_inflater.SetInput(buffer, offset, count);
			Fill();
		}

		private void Fill()
		{
			if (_length == 0)
			{
				_offset = 0;
				_length = _inflater.Inflate(_output, 0, _output.Length);
			}
			if (_length > 0)
				State = CompressorState.MoreOutput;
			else if (_inflater.IsFinished)
				State = CompressorState.Finished;
			else
				State = CompressorState.NewInput;
		}

		public int Process(byte[] buffer, int offset, int count)
		{
			int n = Math.Min(count, _length);
			Array.Copy(_output, _offset, buffer, offset, n);
			_offset += n;
			_length -= n;
			Fill();
			return n;
		}

		public void Finish()
		{
			_inflater.Reset();
			_length = 0;
			State = CompressorState.NewInput;
		}
	}
}
