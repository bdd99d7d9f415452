using System;

namespace RalviRio.Common
{
	/// <summary>
	/// Features a licence grants beyond the edition's own (licence entry "FE"); none is named in the first commit.
	/// </summary>
	[Flags]
	public enum ProductFeatures
	{
		None = 0,
	}
}
