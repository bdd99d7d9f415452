/// <summary>
///   Codes of the places that log an exception with Logger.ExceptionInContext (its line-number argument), so that a
///   log entry names the place even where no line numbers are shipped.
/// </summary>
internal static class GroupCode
{
	public const int SearchIndex_Directory_Maintenance = 1001;
}
