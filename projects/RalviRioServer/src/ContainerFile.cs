using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// A file that holds named streams (a search index's files, the IMAP UID maps, the web resources).
/// <para>
/// The file starts with a header; each stream follows as one record: name length, UTF-8 name, data length,
/// a live flag and the data. Replacing or destroying a stream clears the flag of its record and leaves the
/// space unused until <see cref="Compact"/> rewrites the file with the live records only.
/// </para>
/// </summary>
internal sealed class ContainerFile : IDisposable
{
	static readonly byte[] Magic = Encoding.ASCII.GetBytes("RRCF");
	const int Version = 1;
	const int HeaderLength = 8;

	sealed class Record
	{
		public long FlagPosition;
		public long DataPosition;
		public long Length;
	}

	readonly object sync = new object();
	readonly Dictionary<string, Record> records = new Dictionary<string, Record>(StringComparer.Ordinal);
	readonly string path;
	FileStream file;

	public static void Create(string path)
	{
		using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
		{
			var writer = new BinaryWriter(fs);
			writer.Write(Magic);
			writer.Write(Version);
			writer.Flush();
		}
	}

	public ContainerFile(string path)
	{
		this.path = path;
		this.file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
		try
		{
			var reader = new BinaryReader(file, Encoding.UTF8);
			byte[] magic = reader.ReadBytes(Magic.Length);
			if (magic.Length != Magic.Length || Encoding.ASCII.GetString(magic) != "RRCF" || reader.ReadInt32() != Version)
			{
				throw new IOException("The file '" + path + "' is not a container file.");
			}
			while (file.Position < file.Length)
			{
				string name = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
				long length = reader.ReadInt64();
				var record = new Record { FlagPosition = file.Position };
				bool live = reader.ReadByte() == 1;
				record.DataPosition = file.Position;
				record.Length = length;
				if (record.DataPosition + length > file.Length)
				{
					throw new IOException("The container file '" + path + "' is truncated.");
				}
				if (live)
				{
					records[name] = record;
				}
				file.Seek(length, SeekOrigin.Current);
			}
		}
		catch
		{
			file.Dispose();
			throw;
		}
	}

	public string[] EnumStreams()
	{
		lock (sync)
		{
			var names = new string[records.Count];
			records.Keys.CopyTo(names, 0);
			return names;
		}
	}

	public ContainerStream OpenStreamReadOnly(string name)
	{
		lock (sync)
		{
			return new ContainerStream(this, FindRecord(name).DataPosition, FindRecord(name).Length);
		}
	}

	public void CreateStream(string name, Stream source, long length)
	{
		lock (sync)
		{
			Record old;
			records.TryGetValue(name, out old);

			byte[] nameBytes = Encoding.UTF8.GetBytes(name);
			file.Seek(0, SeekOrigin.End);
			var writer = new BinaryWriter(file, Encoding.UTF8);
			writer.Write(nameBytes.Length);
			writer.Write(nameBytes);
			writer.Write(length);
			var record = new Record { FlagPosition = file.Position, DataPosition = file.Position + 1, Length = length };
			writer.Write((byte)0);
			writer.Flush();

			// the source may be a stream of this file, whose reads move the file's position
			byte[] buffer = new byte[81920];
			long writePosition = record.DataPosition;
			long remaining = length;
			while (remaining > 0)
			{
				int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
				if (read == 0)
				{
					throw new EndOfStreamException();
				}
				file.Seek(writePosition, SeekOrigin.Begin);
				file.Write(buffer, 0, read);
				writePosition += read;
				remaining -= read;
			}
			file.Flush();

			// the new record becomes live before the old one is cleared: a crash in between keeps one of both
			SetFlag(record, 1);
			if (old != null)
			{
				SetFlag(old, 0);
			}
			records[name] = record;
		}
	}

	public void DestroyStream(string name)
	{
		lock (sync)
		{
			SetFlag(FindRecord(name), 0);
			records.Remove(name);
		}
	}

	public void RenameStream(string from, string to)
	{
		lock (sync)
		{
			using (var stream = OpenStreamReadOnly(from))
			{
				CreateStream(to, stream, stream.Length);
			}
			DestroyStream(from);
		}
	}

	/// <summary>
	/// The share of the file that live streams take, in percent.
	/// </summary>
	public int GetPercentUsed()
	{
		lock (sync)
		{
			long used = HeaderLength;
			foreach (var pair in records)
			{
				used += 4 + Encoding.UTF8.GetByteCount(pair.Key) + 8 + 1 + pair.Value.Length;
			}
			return file.Length == 0 ? 100 : (int)(used * 100 / file.Length);
		}
	}

	/// <summary>
	/// Rewrites the (closed) container file with its live streams only.
	/// </summary>
	public static void Compact(string path)
	{
		string temp = path + ".compact";
		Create(temp);
		using (var source = new ContainerFile(path))
		using (var target = new ContainerFile(temp))
		{
			foreach (string name in source.EnumStreams())
			{
				using (var stream = source.OpenStreamReadOnly(name))
				{
					target.CreateStream(name, stream, stream.Length);
				}
			}
		}
		File.Delete(path);
		File.Move(temp, path);
	}

	internal int ReadAt(long position, byte[] buffer, int offset, int count)
	{
		lock (sync)
		{
			if (file == null)
			{
				throw new ObjectDisposedException(path);
			}
			file.Seek(position, SeekOrigin.Begin);
			return file.Read(buffer, offset, count);
		}
	}

	Record FindRecord(string name)
	{
		Record record;
		if (!records.TryGetValue(name, out record))
		{
			throw new FileNotFoundException("The stream '" + name + "' does not exist in '" + path + "'.", name);
		}
		return record;
	}

	void SetFlag(Record record, byte flag)
	{
		file.Seek(record.FlagPosition, SeekOrigin.Begin);
		file.WriteByte(flag);
		file.Flush();
	}

	public void Dispose()
	{
		lock (sync)
		{
			if (file != null)
			{
				file.Dispose();
				file = null;
			}
		}
	}
}
