namespace RalviRio.Common.Security
{
	/// <summary>
	/// Messages of the key file classes (the resource class is not in the first commit; each text is its key made readable).
	/// </summary>
	internal static class Strings
	{
		internal static string IDS_ERR_KEY_INVALID
		{
			get { return "The key file is invalid."; }
		}

		internal static string IDS_ERR_KEY_DESERIALIZATION
		{
			get { return "The key file could not be read."; }
		}
	}
}
