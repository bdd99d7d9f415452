using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using RalviRio.Core;

/// <summary>
/// Links to the product's home page: the "go" redirector, which leads a target (help, update check, shop, …) with an
/// optional context and the details added (product, product key, OS bitness, language) to the right page, and the
/// customer area ("my"). The client calls it HomePageLinkBuilder, the server HelpUrlBuilder/UrlBuilder.
/// </summary>
public sealed class HomePageLinkBuilder
{
	private readonly string _path;
	private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();

	private HomePageLinkBuilder(string path)
	{
		_path = path;
	}

	/// <summary>
	/// The home page the links point at: the setting "HomePageUrl" in the program's configuration file, else this machine.
	/// </summary>
	public static string HomePageUrl { get; set; } = ConfigurationManager.AppSettings["HomePageUrl"] ?? "https://localhost/";

	public static HomePageLinkBuilder CreateHomePageGo(string target, string context)
	{
		return new HomePageLinkBuilder("go/").Add("target", target).Add("context", context);
	}

	/// <summary>
	/// A "go" link that carries the user interface language.
	/// </summary>
	public static HomePageLinkBuilder CreateHomePageGoWithLanguage(string target, string context)
	{
		return CreateHomePageGo(target, context).Language(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
	}

	public static HomePageLinkBuilder CreateHomePageMy(string path)
	{
		return new HomePageLinkBuilder("my/" + path);
	}

	public HomePageLinkBuilder Product(string product)
	{
		return Add("product", product);
	}

	public HomePageLinkBuilder ProductKey(string productKey)
	{
		return Add("productkey", productKey);
	}

	public HomePageLinkBuilder OSBitness()
	{
		return Add("os", MSEnv.Is64BitOperatingSystem ? "64" : "32");
	}

	public HomePageLinkBuilder Language(string language)
	{
		return Add("lang", language);
	}

	public string ToUrlString()
	{
		string url = HomePageUrl.TrimEnd('/') + "/" + _path;
		if (_parameters.Count == 0)
			return url;
		return url + "?" + string.Join("&", _parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
	}

	public override string ToString()
	{
		return ToUrlString();
	}

	private HomePageLinkBuilder Add(string name, string value)
	{
		if (value != null)
			_parameters.Add(new KeyValuePair<string, string>(name, value));
		return this;
	}
}
