using System;

namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// A request came from a client program the server does not accept (X-RalviRio-User-Agent); web access answers 400.
	/// </summary>
	[Serializable]
	public class InvalidUserAgentException : Exception
	{
		public InvalidUserAgentException(string message)
			: base(message)
		{
		}
	}
}
