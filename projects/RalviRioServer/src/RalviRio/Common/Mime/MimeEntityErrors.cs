/*
 * Bit flags, so DataNotAvailable and HeaderNotAvailable can combine into 3.
 */
namespace RalviRio.Common.Mime
{
	using System;

	[Flags]
	internal enum MimeEntityErrors
	{
		None = 0,
		DataNotAvailable = 1,
		HeaderNotAvailable = 2,
	}
}
