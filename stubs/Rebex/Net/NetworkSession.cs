// Stands in for the session base of the Rebex mail library (Rebex.Net.NetworkSession, NetworkSessionException and
// the attributes its clients carry), which the in-tree IMAP client derives from. Only the members the project uses.
using System;
using System.Runtime.Serialization;

namespace Rebex.IO
{
	// The in-tree IMAP client names this namespace; the batch-transfer types it holds in the library are not used.
}

namespace Rebex.Utils
{
	// The in-tree POP3 and IMAP collections name this namespace.
}

namespace Rebex.Net.ImapProtocol
{
	// The in-tree IMAP client names this namespace.
}

namespace Rebex.Net
{
	public enum NetworkSessionExceptionStatus
	{
		Success = 0,
		NameResolutionFailure = 1,
		ConnectFailure = 2,
		ReceiveFailure = 3,
		SendFailure = 4,
		ConnectionClosed = 5,
		ProtocolError = 6,
		Timeout = 7,
		OperationAborted = 8,
		UnclassifiableError = 9,
		ServerProtocolViolation = 10,
		SocketError = 11,
		AsyncError = 12,
		OperationFailure = 13,
	}

	[Serializable]
	public class NetworkSessionException : Exception
	{
		public NetworkSessionExceptionStatus Status { get; protected set; }

		public string ProtocolCode { get; protected set; }

		public string ProtocolMessage { get; protected set; }

		public NetworkSessionException() { }

		public NetworkSessionException(string message) : base(message) { }

		public NetworkSessionException(string message, Exception innerException) : base(message, innerException) { }

		protected NetworkSessionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	public abstract class NetworkSession : IDisposable
	{
		public abstract bool IsConnected { get; }

		public abstract bool IsAuthenticated { get; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class AsyncMethodAttribute : Attribute
	{
		/// <summary>Only the Begin/End pair is made for the method, no Task form.</summary>
		public bool OldStyleOnly { get; set; }

		/// <summary>The async form returns no value even if the method does.</summary>
		public bool IgnoreReturnType { get; set; }
	}

	[Flags]
	public enum ImapExtensions
	{
		None = 0,
		UniqueIdPlus = 1,
		UidPlus = UniqueIdPlus,
		Uid = UniqueIdPlus,
		Idle = 2,
		LiteralPlus = 4,
		XList = 8,
		Xlist = XList,
		ExplicitSecurity = 16,
		Compression = 32,
		Compress = Compression,
		SpecialUse = 64,
	}

	[AttributeUsage(AttributeTargets.All)]
	internal sealed class NoUwpAttribute : Attribute
	{
	}
}

namespace Rebex
{
	/// <summary>Platform facts the mail library asks about.</summary>
	internal static class Common
	{
		public static bool IsUnix
		{
			get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
		}

		/// <summary>GSSAPI and NTLM go through Windows SSPI, which only Windows has.</summary>
		public static bool IsGssApiSupported
		{
			get { return !IsUnix; }
		}

		public static bool IsUsernameSuitableForSspi(string userName)
		{
			return IsGssApiSupported && !string.IsNullOrEmpty(userName) && userName.IndexOf('@') < 0;
		}

		public static Version GetAssemblyVersion(Type type)
		{
			return type.Assembly.GetName().Version;
		}
	}

	internal static class Lib
	{
		public static string GetInfo()
		{
			return "RalviRio.Rebex " + typeof(Lib).Assembly.GetName().Version + " on " + Environment.OSVersion + ".";
		}
	}

	internal static class Messages
	{
		public static ArgumentOutOfRangeException CreateArgumentOutOfRangeException(string paramName, object actualValue, string message)
		{
			return new ArgumentOutOfRangeException(paramName, actualValue, message);
		}
	}

	internal static class FileUtil
	{
		/// <summary>Creates (or overwrites) a file; a denied access is reported through the caller's exception.</summary>
		public static System.IO.Stream CreateFile(string path, Func<string, Exception, Exception> accessDenied)
		{
			try
			{
				return System.IO.File.Create(path);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw accessDenied(ex.Message, ex);
			}
		}
	}

	internal static class LinqExtensions
	{
		public static System.Collections.Generic.IEnumerable<T> SafeCast<T>(this System.Collections.IEnumerable source)
		{
			foreach (object o in source)
				yield return (T)o;
		}
	}
}
