using System;
using System.Drawing;
using System.IO;
using System.Net;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// What product is running and under which names: edition, service names, branding, licence and instance IDs.
/// </summary>
internal static class ProductInfo
{
	private const string ProductName = "RalviRio";

	public static ProductType ProductType { get; set; } = ProductType.Server;

	public static MSEnv.Environment_ Environment { get; set; } = MSEnv.Environment_.Production;

	/// <summary>
	/// The loaded client branding; an empty one (all values null) where none was loaded.
	/// </summary>
	public static ClientBranding ClientBranding { get; private set; } = new ClientBranding();

	/// <summary>
	/// True where a client branding was loaded.
	/// </summary>
	public static bool IsWhitelabel { get; private set; }

	public static string LicenseID { get; set; }

	public static string VendorId { get; set; }

	public static string SPEInstanceID { get; set; }

	public static string SPEInstanceURLAlias { get; set; }

	public static bool SPEInstanceDebugLogEnabled { get; set; }

	/// <summary>
	/// Gives the unique ID of this installation (set by whoever knows it: the server's master database, the client's server connection).
	/// </summary>
	public static Func<string> UniqueID { get; set; }

	/// <summary>
	/// Path of the server configuration program where it is installed beside the client, else null.
	/// </summary>
	public static string ServerConfigExecutablePath { get; set; }

	/// <summary>
	/// Version of the web client's page layout (changes with each release, so browsers reload cached files).
	/// </summary>
	public static string LayoutVersion
	{
		get { return MSEnv.AppVersion; }
	}

	public static Color DefaultHighlightColor
	{
		get { return ClientBranding?.HighlightColor ?? Color.FromArgb(0, 120, 215); }
	}

	public static Color VeryLightGrey
	{
		get { return Color.FromArgb(240, 240, 240); }
	}

	public static string GetFullAppName(bool useBranding)
	{
		return GetFullAppName(ProductType, useBranding);
	}

	/// <summary>
	/// The product's full name for the edition; useBranding takes the client branding's name where there is one.
	/// </summary>
	public static string GetFullAppName(ProductType productType, bool useBranding)
	{
		if (useBranding && ClientBranding.ClientName != null)
			return ClientBranding.ClientName;
		switch (productType)
		{
			case ProductType.Server:
				return ProductName + " Server";
			case ProductType.ServiceProviderEdition:
				return ProductName + " Service Provider Edition";
			case ProductType.Home:
				return ProductName + " Home";
			case ProductType.WebClient:
				return ProductName + " Web Client";
			default:
				return ProductName;
		}
	}

	public static string GetFullClientName()
	{
		return ClientBranding?.ClientName ?? ProductName + " Client";
	}

	public static string GetGatewayName()
	{
		return ClientBranding?.GatewayName ?? ProductName + " Gateway";
	}

	public static string GetServerServiceName()
	{
		return ProductName + "Server";
	}

	public static string GetServerServiceDisplayName()
	{
		return ProductName + " Server";
	}

	/// <summary>
	/// The About page: the branding's page where there is one, else name, version and copyright of the product.
	/// </summary>
	public static string GetProductAboutHtml()
	{
		if (ClientBranding?.AboutHtml != null)
			return ClientBranding.AboutHtml;
		return "<html><body><h1>" + WebUtility.HtmlEncode(GetFullAppName(false)) + "</h1><p>"
			+ WebUtility.HtmlEncode(MSEnv.AppVersion) + "</p><p>" + WebUtility.HtmlEncode(MSEnv.AppCopyright) + "</p></body></html>";
	}

	/// <summary>
	/// Loads the client branding from the folder Branding beside the program, where there is one.
	/// </summary>
	public static void MaybeLoadClientBranding()
	{
		string path = Path.Combine(MSEnv.AppDir, "Branding");
		if (!File.Exists(Path.Combine(path, "ClientBranding.json")))
			return;
		string[] fileNames;
		ClientBranding = ClientBranding.Load(path, out fileNames);
		IsWhitelabel = true;
	}
}
