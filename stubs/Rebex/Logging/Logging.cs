// Stands in for the logging of the Rebex mail library (Rebex.Logging: ILogWriter, LogLevel, LogWriterHolder and the
// session logger with its sensitive-data switch). Log lines go to the ILogWriter the user sets, if any.
using System;
using System.Text;

namespace Rebex
{
	public enum LogLevel
	{
		Verbose = 0,
		Debug = 1,
		Info = 2,
		Error = 3,
		Off = 4,
	}

	public interface ILogWriter
	{
		LogLevel Level { get; set; }
		void Write(LogLevel level, Type objectType, int objectId, string area, string message);
		void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length);
	}
}

namespace Rebex.Logging
{
	/// <summary>
	/// Holds the user's log writer for an object and forwards log lines to it.
	/// </summary>
	public class LogWriterHolder : ILogWriter
	{
		private readonly Type _objectType;
		private readonly int _objectId;
		private int _hidden;

		public LogWriterHolder(Type objectType, ILogWriter logWriter) : this(objectType, 0, logWriter)
		{
		}

		public LogWriterHolder(Type objectType, int objectId, ILogWriter logWriter)
		{
			_objectType = objectType;
			_objectId = objectId;
			UserLogWriter = logWriter;
		}

		public ILogWriter UserLogWriter { get; set; }

		public LogLevel Level
		{
			get { return UserLogWriter == null ? LogLevel.Off : UserLogWriter.Level; }
			set { if (UserLogWriter != null) UserLogWriter.Level = value; }
		}

		public bool IsEnabled(LogLevel level)
		{
			ILogWriter w = UserLogWriter;
			return w != null && level >= w.Level;
		}

		/// <summary>
		/// While the returned object is not disposed, data dumps are left out of the log.
		/// </summary>
		public IDisposable HideSensitiveData(bool hide)
		{
			return new Hider(this, hide);
		}

		public void Write(LogLevel level, Type objectType, int objectId, string area, string message)
		{
			ILogWriter w = UserLogWriter;
			if (w != null && level >= w.Level)
				w.Write(level, objectType ?? _objectType, objectId, area, message);
		}

		public void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
		{
			ILogWriter w = UserLogWriter;
			if (w == null || level < w.Level)
				return;
			if (_hidden > 0)
				w.Write(level, objectType ?? _objectType, objectId, area, message + "(hidden)");
			else
				w.Write(level, objectType ?? _objectType, objectId, area, message, buffer, offset, length);
		}

		public void Write(LogLevel level, string area, string message)
		{
			Write(level, _objectType, _objectId, area, message);
		}

		private sealed class Hider : IDisposable
		{
			private LogWriterHolder _holder;

			public Hider(LogWriterHolder holder, bool hide)
			{
				if (hide)
				{
					_holder = holder;
					holder._hidden++;
				}
			}

			public void Dispose()
			{
				if (_holder != null)
				{
					_holder._hidden--;
					_holder = null;
				}
			}
		}
	}
}
