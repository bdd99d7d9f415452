/*
 * Loads the web access's resources from the RalviRioWeb.dat container into an in-memory table
 * once, applying branding overrides as it goes. For each stream it keeps the plain entry and an
 * "outlook/" copy whose .html and .css text has pixel sizes rewritten as points. Static files also
 * get a variant under the same name plus "$gzip" when compression makes them smaller. Initialize
 * must run before Get or Exists, which only look names up in that table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

using RalviRio.Core;

internal static class WebResources
{
	public const string FaviconImage = "static/images/favicon.ico";
	/// <summary>
	/// Stays null until Initialize assigns the finished table in one step; Get and Exists throw
	/// NullReferenceException before that.
	/// </summary>
	private static Dictionary<string, byte[]> files = null;

	public static void Initialize(WebBranding2 webBranding)
	{
		string cfFile = Path.Combine(MSEnv.AppDir, "RalviRioWeb.dat");

		var fileDict = new Dictionary<string, byte[]>();
		using (var cf = new ContainerFile(cfFile))
		{
			foreach (string name in cf.EnumStreams())
			{
				byte[] branding = null;
				// The three images replace the container's file whenever their property is
				// non-null, even when it is empty; the root page and the favicon are replaced only
				// when they are non-empty.
				switch (name)
				{
					case "static/images/header-logo-small.png":
						branding = webBranding.WebHeaderBackgroundImage;
						break;
					case "static/images/login-header.png":
						branding = webBranding.WebLoginHeaderImage;
						break;
					case "static/images/logo.png":
						branding = webBranding.WatermarkImage;
						break;
					case "templates/CASRootPage.html":
						if (webBranding.WebRootHtml != null && webBranding.WebRootHtml.Length > 0)
						{
							branding = Encoding.UTF8.GetBytes(webBranding.WebRootHtml);
						}
						break;
					case WebResources.FaviconImage:
						if (webBranding.Favicon != null && webBranding.Favicon.Length > 0)
						{
							branding = webBranding.Favicon;
						}
						break;
				}

				// Without branding, the stream is read in full into an array sized from its
				// length, looping because one Read may return fewer bytes than asked.
				if (branding == null)
				{
					using (ContainerStream stream = cf.OpenStreamReadOnly(name))
					{
						branding = new byte[(int)stream.Length];
						int pos = 0;
						while (pos < stream.Length)
						{
							pos += stream.Read(branding, pos, (int)stream.Length - pos);
						}
					}
				}

				// the name without a special extension must always be present
				fileDict[name] = branding;

				if (name.StartsWith("static/", StringComparison.Ordinal))
				{
					// this file can be compressed
					byte[] compressed = GZip(branding);
					// The compressed copy is kept only when it is smaller, so a caller has to
					// check Exists for the "$gzip" name before serving it.
					if (compressed.Length < branding.Length)
					{
						fileDict[name + "$gzip"] = compressed;
					}
				}

				string outlookName = "outlook/" + name;
				// Every entry also gets an outlook/ copy built from the branded bytes, so the
				// branding carries over to the add-in's pages.
				byte[] outlookData = CreateOutlookSpecific(name, branding);
				fileDict[outlookName] = outlookData;
				if (outlookName.StartsWith("outlook/static/", StringComparison.Ordinal))
				{
					// this file can be compressed
					byte[] compressed = GZip(outlookData);
					if (compressed.Length < outlookData.Length)
					{
						fileDict[outlookName + "$gzip"] = compressed;
					}
				}
			}
		}

		files = fileDict;
	}

	private static byte[] GZip(byte[] input)
	{
		using (var inStream = new MemoryStream(input))
		using (var outStream = new MemoryStream())
		{
			// leaveOpen keeps outStream usable after the gzip stream is disposed, which writes the
			// compressed tail; ToArray then returns the complete output.
			using (var gzip = new GZipStream(outStream, CompressionMode.Compress, leaveOpen: true))
			{
				StreamHelper.CopyToEnd(inStream, gzip);
			}
			return outStream.ToArray();
		}
	}

	private static byte[] CreateOutlookSpecific(string name, byte[] data)
	{
		if (name.EndsWith(".html", StringComparison.Ordinal) ||
			name.EndsWith(".css", StringComparison.Ordinal))
		{
			string asString = Encodings.
				Encoding.
				GetString(data);

			// Only whole digits directly before "px" match. For example, 12px becomes 12 × 1 ×
			// 0.75 = 9.00pt and 13px becomes 9.75pt; the decimal result keeps the two places of
			// 0.75, hence 9.00.
			asString = Regex.Replace(
				asString,
				@"([0-9]+)px",
				match =>
				{
					decimal pixels = decimal.Parse(
						match.Groups[1].Value,
						CultureInfo.InvariantCulture);

					const decimal PX_TO_PT = 1m;

					const decimal PX_TO_PT_RATIO = 72m / 96;
					decimal actualMultiplier = PX_TO_PT * PX_TO_PT_RATIO;

					decimal actualPoints = pixels * actualMultiplier;
					decimal actualPointsRounded = Decimal.Round(
						actualPoints,
						4);

					return actualPointsRounded.ToString(
						CultureInfo.InvariantCulture) + "pt";
				});

			return Encodings.Encoding.GetBytes(asString);
		}

		// Files of other types are returned as the same array, unchanged.
		return data;
	}

	public static byte[] Get(string name)
	{
		// Throws KeyNotFoundException for a name that wasn't loaded, so Exists is the check for
		// optional names such as the "$gzip" variants.
		return files[name];
	}

	public static bool Exists(string name)
	{
		return files.ContainsKey(name);
	}
}
