namespace RalviRio.Storage
{
	/// <summary>
	/// Messages of the storage line named as RalviRio.Storage.SR (storage part; each text is its key made readable).
	/// </summary>
	internal static partial class SR
	{
		public static string RalviRio_AutoCreateFileGroupError(object error) => string.Format("Auto create file group error: {0}.", error);
		public static string DBStorageMailNotFound => global::SR.DBStorageMailNotFound;
		public static string RalviRio_FileGroupOpenErrorDbInUse(object name) => global::SR.RalviRio_FileGroupOpenErrorDbInUse(name);
	}
}
