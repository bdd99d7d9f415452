using System;
using System.Collections.Generic;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// Web access's "derefer" redirect follows only the links the server handed out, each with its token: no open redirector.
	/// </summary>
	public class UrlProtectionTests
	{
		[Fact]
		public void OnlyRegisteredLinksWithTheirTokenAreFollowed()
		{
			var protection = new UrlProtection();
			string url = "https://example.org/page?a=1&b=2";

			var query = new Dictionary<string, string>();
			foreach (string pair in protection.ProtectAndRegisterUrl(url).TrimStart('?').Split('&'))
			{
				string[] parts = pair.Split('=');
				query[parts[0]] = Uri.UnescapeDataString(parts[1]);
			}

			Assert.Equal(url, query["url"]);
			Assert.True(protection.IsUrlValid(query["token"], url));
			Assert.False(protection.IsUrlValid(query["token"], "https://evil.example/"));
			Assert.False(protection.IsUrlValid(query["token"].Substring(1) + "0", url));
			Assert.False(protection.IsUrlValid(null, url));
		}
	}
}
