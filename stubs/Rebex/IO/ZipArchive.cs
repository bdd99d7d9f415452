// Stands in for the ZIP archive of the Rebex library (Rebex.IO.Compression: ZipArchive, ZipArchiveOpenOptions,
// ArchiveStreamCloseMode, Zip64Mode) that the client's ZIP export writes with. The ZIP work is handed to
// SharpZipLib's ZipOutputStream (AES-256 when a password is set).
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Rebex.IO.Compression
{
	public enum ArchiveStreamCloseMode
	{
		OnArchiveClose = 0,
		Never = 1,
	}

	public enum Zip64Mode
	{
		Auto = 0,
		ForceZip64 = 1,
		Disabled = 2,
	}

	public class ZipOptions
	{
		public Zip64Mode Zip64Mode { get; set; }
	}

	public class ZipArchiveOpenOptions
	{
		public ZipArchiveOpenOptions()
		{
			Options = new ZipOptions();
		}

		public ArchiveStreamCloseMode StreamCloseMode { get; set; }

		public ZipOptions Options { get; private set; }
	}

	/// <summary>A ZIP archive written to a stream, one file after another.</summary>
	public class ZipArchive : IDisposable
	{
		private readonly ZipOutputStream _zip;
		private readonly ZipArchiveOpenOptions _options;
		private bool _closed;

		public ZipArchive(Stream stream, ZipArchiveOpenOptions options)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			_options = options ?? new ZipArchiveOpenOptions();
			_zip = new ZipOutputStream(stream);
			_zip.IsStreamOwner = _options.StreamCloseMode == ArchiveStreamCloseMode.OnArchiveClose;
			switch (_options.Options.Zip64Mode)
			{
				case Zip64Mode.ForceZip64: _zip.UseZip64 = UseZip64.On; break;
				case Zip64Mode.Disabled: _zip.UseZip64 = UseZip64.Off; break;
				default: _zip.UseZip64 = UseZip64.Dynamic; break;
			}
			CompressionLevel = 6;
		}

		/// <summary>0 (store) to 9 (best).</summary>
		public int CompressionLevel { get; set; }

		/// <summary>When set, files added afterwards are encrypted (AES-256).</summary>
		public string Password { get; set; }

		/// <summary>Adds a file with the content of <paramref name="input"/> under <paramref name="fileName"/>.</summary>
		public void AddFile(Stream input, string fileName)
		{
			if (_closed)
				throw new ObjectDisposedException("ZipArchive");
			_zip.SetLevel(CompressionLevel);
			_zip.Password = string.IsNullOrEmpty(Password) ? null : Password;
			ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fileName));
			entry.DateTime = DateTime.Now;
			if (!string.IsNullOrEmpty(Password))
				entry.AESKeySize = 256;
			_zip.PutNextEntry(entry);
			input.CopyTo(_zip);
			_zip.CloseEntry();
			_zip.Flush();
		}

		public void Close()
		{
			if (_closed)
				return;
			_closed = true;
			_zip.Finish();
			_zip.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
