/*
 * Stores content entries inside numbered container files on disk and reads them back. Each entry
 * carries its own header plus optional AES encryption and GZip compression. Writers fill the
 * active container until an entry would push it past 8 MiB or it reports full, then move to the
 * next number. Readers address an entry by container number and entry index. Open container files
 * live in a static pool shared by all instances: each access acquires a file, locks it, works on
 * it and releases it. A lock file in the root is taken in the constructor and released in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using RalviRio.Common.Types;
using RalviRio.Storage;

internal sealed class ContentFileSystem : IContainerStore, IDisposable
{
	private const int AimedContainerLengthMB = 8;

	private const string ContentFileSignature = "RalviRioData";

	/// <summary>
	/// Static, so open container files are shared across instances; each is tagged with its owning
	/// instance so Dispose removes only its own.
	/// </summary>
	private static ObjectPool<long, ContainerFileStream> ActiveContainerFiles = new ObjectPool<long, ContainerFileStream>(25);

	private LockFile _fslock;

	private const string _lockFileName = "RalviRioContent.lock";

	private string fullPath;

	private bool flatStorage;

	/// <summary>
	/// Number of the container that new entries try first. It starts at 1, is raised to the highest
	/// existing number in the constructor, and only grows in WriteEntry.
	/// </summary>
	private long activeContainer;

	private string _masterKeyLegacy;

	private byte[] _masterKey;

	/// <summary>
	/// Keeps the base64 string for entries in legacy formats and decodes it into a 32-byte raw key
	/// for version 4 entries. A non-null value also turns on encryption in WriteEntry. If decoding
	/// yields fewer than 32 bytes, BlockCopy throws; extra bytes are ignored. Null clears both
	/// keys.
	/// </summary>
	public string EncryptionKey
	{
		set
		{
			_masterKeyLegacy = value;
			if (value != null)
			{
				byte[] masterKey = new byte[32];
				Buffer.BlockCopy(Convert.FromBase64String(value), 0, masterKey, 0, 32);
				_masterKey = masterKey;
			}
			else
			{
				_masterKey = null;
			}
		}
	}

	[Obsolete("Only for erase log, compare version, reindex, transcode, verify, erase, content source, ...")]
	public ContentFileSystem(string fullPath, bool flat)
	{
		// Any exception during setup disposes the lock file before rethrowing, so a failed
		// constructor leaves no lock held.
		try
		{
			this.fullPath = fullPath;
			flatStorage = flat;
			Logger.Info("Acquiring exclusive access to the archive via '$'...", "RalviRioContent.lock");
			_fslock = new LockFile(System.IO.Path.Combine(fullPath, "RalviRioContent.lock"), string.Empty, $"RalviRio Process with PID {Process.GetCurrentProcess().Id} on {Environment.MachineName}");
			_fslock.Acquire();
			try
			{
				// Removes a leftover file from the root; a failure is only logged.
				File.Delete(System.IO.Path.Combine(this.fullPath, "$ralviriocontent"));
			}
			catch (Exception ex)
			{
				Logger.Exception("ContentFileSystem.ctor:DeleteOldRalviRioContent", ex);
			}
			activeContainer = 1L;
			try
			{
				// A failed scan is logged and leaves activeContainer at the highest number found
				// so far, which is at least 1.
				FindHighestContainerNumber(new DirectoryInfo(fullPath));
			}
			catch (Exception ex)
			{
				Logger.Exception("ContentFileSystem.ctor:FindHighestContainerNumber", ex);
			}
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref _fslock);
			throw;
		}
	}

	/// <summary>
	/// Walks the tree recursively and raises activeContainer to the largest number found in a .dat
	/// file name; names that don't parse as numbers are skipped. Example: files 3.dat and 12.dat
	/// yield 12.
	/// </summary>
	private void FindHighestContainerNumber(DirectoryInfo directoryInfo)
	{
		FileInfo[] files = directoryInfo.GetFiles();
		foreach (FileInfo fileInfo in files)
		{
			string fileName = fileInfo.Name;
			if (fileName.EndsWith(".dat", StringComparison.OrdinalIgnoreCase))
			{
				long? containerNumber = StringNormalizer.ToInt64(fileName.Substring(0, fileName.Length - 4));
				if (containerNumber.HasValue && containerNumber.Value > activeContainer)
				{
					activeContainer = containerNumber.Value;
				}
			}
		}
		DirectoryInfo[] directories = directoryInfo.GetDirectories();
		foreach (DirectoryInfo subdirectory in directories)
		{
			FindHighestContainerNumber(subdirectory);
		}
	}

	/// <summary>
	/// Prepares a new store. Flat storage refuses a directory that already holds files named with
	/// digits and .dat after a backslash. Tree storage requires a new or empty directory, then
	/// writes one empty, uncompressed entry so container 1 and its folders exist.
	/// </summary>
	public static void Create(string fullPath, bool flatStorage)
	{
		if (flatStorage)
		{
			Regex fileNameRegex = new Regex("^.*\\\\\\d+\\.dat$");
			if (Directory.GetFiles(fullPath).Any((string file) => fileNameRegex.Matches(file).Count > 0))
			{
				throw new Exception(SR.RalviRio_DirectoryAlreadyExists(fullPath));
			}
		}
		else if (!PathHelper.IsDirectoryNewOrEmpty(fullPath))
		{
			throw new Exception(SR.RalviRio_DirectoryAlreadyExists(fullPath));
		}
		Directory.CreateDirectory(fullPath);
		if (!flatStorage)
		{
			using ContentFileSystem contentFileSystem = new ContentFileSystem(fullPath, flatStorage);
			using MemoryStream toStream = new MemoryStream();
			contentFileSystem.WriteEntry(toStream, compress: false, out var _, out var _);
		}
	}

	public void Dispose()
	{
		ActiveContainerFiles.RemoveObjectsOfOwner(this);
		DisposeHelper.SafeDisposeAndNull(ref _fslock);
	}

	/// <summary>
	/// Returns the expected path of the container if the file exists; otherwise it throws or
	/// returns null, as the caller asked.
	/// </summary>
	private string FindFile(long id, bool throwOnMissing)
	{
		string path = GenerateAbsolutePath(id, includeFileName: true);
		if (File.Exists(path))
		{
			return path;
		}
		if (throwOnMissing)
		{
			throw new FileNotFoundException("Container file not found. Filename '" + path + "'", path);
		}
		return null;
	}

	/// <summary>
	/// In tree storage, the container's folder chain is created first so the returned path can be
	/// opened for writing.
	/// </summary>
	private string CreateFilePath(long id)
	{
		if (!flatStorage)
		{
			Directory.CreateDirectory(GenerateAbsolutePath(id, includeFileName: false));
		}
		return GenerateAbsolutePath(id, includeFileName: true);
	}

	private string GenerateAbsolutePath(long id, bool includeFileName)
	{
		string directory;
		if (flatStorage)
		{
			directory = fullPath;
		}
		else
		{
			directory = System.IO.Path.Combine(fullPath, GenerateRelativePath(id));
		}
		if (includeFileName)
		{
			return System.IO.Path.Combine(directory, id + ".dat");
		}
		return directory;
	}

	/// <summary>
	/// Builds a container's folder path by splitting the number divided by 1000 into three-digit
	/// groups from the right, one lettered folder per group, under a leading folder that names the
	/// deepest letter. Example: 1234567 gives 1234, then "A234", then "B001", then the prefix "B",
	/// so "B/B001/A234/". The number 5 gives "A/A000/". Negative numbers throw.
	/// </summary>
	public static string GenerateRelativePath(long id)
	{
		if (id < 0)
		{
			throw new ArgumentOutOfRangeException("id");
		}
		StringBuilder stringBuilder = new StringBuilder();
		long remaining = id / 1000;
		int level;
		// The level == 0 test makes the loop run once even when id is below 1000.
		for (level = 0; remaining > 0 || level == 0; remaining /= 1000, level++)
		{
			stringBuilder.Insert(0, "ABCDEF"[level] + (remaining % 1000).ToString().PadLeft(3, '0') + System.IO.Path.DirectorySeparatorChar);
		}
		stringBuilder.Insert(0, "ABCDEF"[level - 1]);
		stringBuilder.Insert(1, System.IO.Path.DirectorySeparatorChar);
		return stringBuilder.ToString();
	}

	private ContainerFileStream InternalCreateInstanceRead(long container)
	{
		string path = FindFile(container, throwOnMissing: true);
		return new ContainerFileStream(this, container, path, write: false);
	}

	private ContainerFileStream InternalCreateInstanceReadWrite(long container)
	{
		string path = FindFile(container, throwOnMissing: true);
		return new ContainerFileStream(this, container, path, write: true);
	}

	private ContainerFileStream InternalCreateInstanceCreateReadWrite(long container)
	{
		return new ContainerFileStream(this, container, CreateFilePath(container), write: true);
	}

	public void ReadEntry(long container, int entry, Stream toStream)
	{
		// Each access pairs Acquire with Release in finally and locks the pooled file, because
		// other threads share the same object.
		ContainerFileStream containerFile = ActiveContainerFiles.Acquire(this, container, InternalCreateInstanceRead);
		try
		{
			lock (containerFile)
			{
				// The callback receives the stored entry bytes. The header decides which
				// decryption and decompression layers are stacked before the content is copied to
				// toStream.
				containerFile.ReadEntry(entry, delegate(Stream fromStream)
				{
					StreamReadHeader(fromStream, out var encrypted, out var compressed, out var _, out var version);
					using Stream stream = InternalCreateEntryReadStream(fromStream, encrypted, compressed, version);
					StreamHelper.CopyToEnd(stream, toStream);
				});
			}
		}
		finally
		{
			ActiveContainerFiles.Release(containerFile);
		}
	}

	public long ReadEntryLength(long container, int entry)
	{
		ContainerFileStream containerFile = ActiveContainerFiles.Acquire(this, container, InternalCreateInstanceRead);
		try
		{
			lock (containerFile)
			{
				long result = 0L;
				// Versions 3 and 4 store the original length in the header. Older entries are
				// fully decrypted and decompressed into a counting stream to measure it.
				containerFile.ReadEntry(entry, delegate(Stream fromStream)
				{
					StreamReadHeader(fromStream, out var encrypted, out var compressed, out var originalLength, out var version);
					if (originalLength != -1)
					{
						result = originalLength;
					}
					else
					{
						using Stream stream = InternalCreateEntryReadStream(fromStream, encrypted, compressed, version);
						CountingStream counter = new CountingStream();
						StreamHelper.CopyToEnd(stream, counter);
						result = counter.Length;
					}
				});
				return result;
			}
		}
		finally
		{
			ActiveContainerFiles.Release(containerFile);
		}
	}

	public int GetContainerEntryCount(long container)
	{
		ContainerFileStream containerFile = ActiveContainerFiles.Acquire(this, container, InternalCreateInstanceRead);
		try
		{
			lock (containerFile)
			{
				return containerFile.EntryCount;
			}
		}
		finally
		{
			ActiveContainerFiles.Release(containerFile);
		}
	}

	public string ComputeEntryHash(long container, int entry)
	{
		ContainerFileStream containerFile = ActiveContainerFiles.Acquire(this, container, InternalCreateInstanceRead);
		try
		{
			lock (containerFile)
			{
				string hash = null;
				// The hash covers the decoded content, not the stored bytes.
				containerFile.ReadEntry(entry, delegate(Stream fromStream)
				{
					StreamReadHeader(fromStream, out var encrypted, out var compressed, out var _, out var version);
					using (Stream stream = InternalCreateEntryReadStream(fromStream, encrypted, compressed, version))
					{
						hash = StreamHelper.ComputeHashNoSeek(stream);
					}
				});
				return hash;
			}
		}
		finally
		{
			ActiveContainerFiles.Release(containerFile);
		}
	}

	/// <summary>
	/// Stacks decoding layers by header version. Version 4 and up use the raw key, then GZip.
	/// Versions 2 and 3 use the password-based legacy key, then GZip. Versions 0 and 1 were layered
	/// the other way round, so GZip comes first and decryption second. The GZip layers use
	/// leaveOpen false, so disposing them also disposes what they wrap.
	/// </summary>
	private Stream InternalCreateEntryReadStream(Stream fromStream, bool encrypted, bool compressed, int version)
	{
		Stream stream = fromStream;
		if (version >= 4)
		{
			if (encrypted)
			{
				stream = CryptoStreamFactory.CreateCryptoStreamRead(stream, _masterKey);
			}
			if (compressed)
			{
				stream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: false);
			}
		}
		else if (version >= 2)
		{
			if (encrypted)
			{
				stream = CryptoStreamFactory.CreateCryptoStreamReadLegacy(stream, _masterKeyLegacy);
			}
			if (compressed)
			{
				stream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: false);
			}
		}
		else
		{
			if (compressed)
			{
				stream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: false);
			}
			if (encrypted)
			{
				stream = CryptoStreamFactory.CreateCryptoStreamReadLegacy(stream, _masterKeyLegacy);
			}
		}
		return stream;
	}

	/// <summary>
	/// Header layout: 12 signature bytes; a version byte from 0 to 4; an encrypted flag byte for
	/// versions 1 to 4; a compressed flag byte; and, for versions 3 and 4, an 8-byte original
	/// length. Each flag must be 0 or 1, and any mismatch or short read throws. originalLength is
	/// -1 when the version doesn't store it.
	/// </summary>
	private static void StreamReadHeader(Stream stream, out bool encrypted, out bool compressed, out long originalLength, out int version)
	{
		byte[] bytes = Encoding.ASCII.GetBytes("RalviRioData");
		byte[] header = new byte[bytes.Length];
		if (stream.Read(header, 0, header.Length) != header.Length)
		{
			throw new ApplicationException(SR.ContentStorageFileUnreadable);
		}
		for (int i = 0; i < bytes.Length; i++)
		{
			if (header[i] != bytes[i])
			{
				throw new ApplicationException(SR.ContentStorageFileUnreadable);
			}
		}
		version = stream.ReadByte();
		if (version != 0 && version != 1 && version != 2 && version != 3 && version != 4)
		{
			throw new ApplicationException(SR.ContentStorageFileUnreadable);
		}
		if (version == 1 || version == 2 || version == 3 || version == 4)
		{
			int encryptedFlag = stream.ReadByte();
			if (encryptedFlag == -1 || encryptedFlag > 1)
			{
				throw new Exception(SR.ContentStorageFileUnreadable);
			}
			encrypted = encryptedFlag == 1;
		}
		else
		{
			encrypted = false;
		}
		int compressedFlag = stream.ReadByte();
		if (compressedFlag == -1 || compressedFlag > 1)
		{
			throw new Exception(SR.ContentStorageFileUnreadable);
		}
		compressed = compressedFlag == 1;
		if (version == 3 || version == 4)
		{
			// BinaryReader reads the Int64 little-endian, matching the BinaryWriter used in
			// StreamWriteHeader.
			originalLength = new BinaryReader(stream).ReadInt64();
		}
		else
		{
			originalLength = -1L;
		}
	}

	public void WriteEntry(Stream fromStream, bool compress, out long container, out int entry)
	{
		// The instance lock covers the whole write, so container selection and the update of
		// activeContainer stay consistent between concurrent writers.
		lock (this)
		{
			long length = fromStream.Length;
			container = activeContainer;
			// Takes the first container from activeContainer upward that doesn't exist yet or
			// still has room. Room means current size plus the entry's length is at most 8388608
			// bytes (8 MiB) and the file is not reported full. Example: 7.dat at 8,000,000 bytes
			// plus a 500,000-byte entry exceeds the limit, so 8 is tried next.
			while (true)
			{
				string path = GenerateAbsolutePath(container, includeFileName: true);
				if (!File.Exists(path) || (new FileInfo(path).Length + length <= 8388608L && IsContainerFileWritable(container)))
				{
					break;
				}
				container++;
			}
			activeContainer = container;
			Directory.CreateDirectory(GenerateAbsolutePath(container, includeFileName: false));
			// The create-capable factory is used because the chosen container may not exist yet.
			ContainerFileStream containerFile = ActiveContainerFiles.Acquire(this, container, InternalCreateInstanceCreateReadWrite);
			try
			{
				lock (containerFile)
				{
					_ = containerFile.Length;
					// Rewinds the source so copying starts at its first byte whatever its current
					// position.
					fromStream.Seek(0L, SeekOrigin.Begin);
					entry = containerFile.WriteEntry(delegate(Stream toStream)
					{
						// Encryption is on whenever a key was set. The header is written before
						// the crypto and GZip layers, so it stays plain bytes. Disposing the outer
						// stream makes GZip write its remaining output.
						bool encrypt = _masterKeyLegacy != null;
						StreamWriteHeader(toStream, encrypt, compress, length);
						Stream stream = toStream;
						if (encrypt)
						{
							stream = CryptoStreamFactory.CreateCryptoStreamWrite(stream, _masterKey);
						}
						if (compress)
						{
							stream = new GZipStream(stream, CompressionMode.Compress, leaveOpen: false);
						}
						StreamHelper.CopyToEnd(fromStream, stream);
						stream.Dispose();
					});
				}
			}
			finally
			{
				ActiveContainerFiles.Release(containerFile);
			}
		}
	}

	/// <summary>
	/// Always writes version 4, so new entries use the raw key and record their original length.
	/// </summary>
	private static void StreamWriteHeader(Stream stream, bool encrypted, bool compressed, long originalLength)
	{
		byte[] bytes = Encoding.ASCII.GetBytes("RalviRioData");
		stream.Write(bytes, 0, bytes.Length);
		stream.WriteByte(4);
		stream.WriteByte((byte)(encrypted ? 1 : 0));
		stream.WriteByte((byte)(compressed ? 1 : 0));
		new BinaryWriter(stream).Write(originalLength);
	}

	/// <summary>
	/// Any failure while opening or checking the container counts as not writable, so WriteEntry
	/// moves on to the next number instead of failing.
	/// </summary>
	private bool IsContainerFileWritable(long container)
	{
		try
		{
			ContainerFileStream containerFile = ActiveContainerFiles.Acquire(this, container, InternalCreateInstanceReadWrite);
			try
			{
				lock (containerFile)
				{
					return !containerFile.IsFull(2);
				}
			}
			finally
			{
				ActiveContainerFiles.Release(containerFile);
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("ContentFileSystem.IsContainerFileFullOrBroken", ex);
			return false;
		}
	}

	/// <summary>
	/// Maps container numbers to file paths by stripping ".dat" from each name and skipping names
	/// that aren't numbers. Flat storage searches only the root.
	/// </summary>
	public Dictionary<long, string> GetAllContainers()
	{
		Dictionary<long, string> containers = new Dictionary<long, string>();
		string[] files = Directory.GetFiles(fullPath, "*.dat", flatStorage ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
		foreach (string fileName in files)
		{
			string name = FileNameHelper.SafeGetFileName(fileName);
			long containerNumber;
			if (long.TryParse(name.Substring(0, name.Length - 4), out containerNumber))
			{
				containers.Add(containerNumber, fileName);
			}
		}
		return containers;
	}

	public void Compact(long container, BitArray entries)
	{
		lock (this)
		{
			ContainerFileStream containerFile = ActiveContainerFiles.Acquire(this, container, InternalCreateInstanceReadWrite);
			// A null bitmap closes and deletes the whole container file. Otherwise the bitmap goes
			// to the container's own Compact, whose result picks the message reported.
			if (entries == null)
			{
				string path = containerFile.Path;
				_ = containerFile.Length;
				containerFile.Dispose();
				ActiveContainerFiles.Release(containerFile);
				containerFile = null;
				FileOperations.DeleteFile(path);
				ProgressReporter.WriteLine("Container file deleted.");
			}
			else
			{
				try
				{
					if (containerFile.Compact(entries))
					{
						ProgressReporter.WriteLine("Container file compacted.");
					}
					else
					{
						ProgressReporter.WriteLine("Container file is already compacted.");
					}
				}
				finally
				{
					ActiveContainerFiles.Release(containerFile);
				}
			}
		}
	}

	/// <summary>
	/// Fills the array one byte at a time and throws IOException if the stream ends first.
	/// </summary>
	private static void StreamReadBytes(Stream stream, byte[] bytes)
	{
		for (int i = 0; i < bytes.Length; i++)
		{
			int value = stream.ReadByte();
			if (value == -1)
			{
				throw new IOException("Unexpected end of stream.");
			}
			bytes[i] = (byte)value;
		}
	}

	public long GetFileSize()
	{
		return FileSizeCalculator.GetDirectorySize(fullPath);
	}
}
