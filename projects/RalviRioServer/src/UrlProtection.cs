/// <summary>
/// Implements IUrlProtector by delegating both URL checking and URL protection and registration to
/// the shared UrlValidator.Instance.
/// </summary>
internal sealed class UrlProtection : IUrlProtector
{
	public bool IsUrlValid(string token, string url)
	{
		return UrlValidator.Instance.IsUrlValid(token, url);
	}

	public string ProtectAndRegisterUrl(string url)
	{
		return UrlValidator.Instance.ProtectAndRegisterUrl(url);
	}
}
