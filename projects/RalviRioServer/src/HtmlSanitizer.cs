/*
 * Rebuilds untrusted HTML into a new document that keeps only the elements and attributes admitted
 * by HtmlSchema, re-encodes all text and passes URLs through caller-supplied converters. Convert
 * parses with HtmlAgilityPack, merges every style element into one head style block, then walks
 * the body or the whole document recursively through Write. The schema chooses image, style or
 * hyperlink handling for each attribute value. CSS from style elements and style attributes is
 * reparsed by AngleSharp and written out again through WriteCssValue. The optional hooks insert
 * caller markup into the head and at the start and end of the body, and CSS parse failures are
 * logged and flagged instead of thrown.
 */
using AngleSharp.Css;
using AngleSharp.DOM.Css;
using HtmlAgilityPack;
using System;
using System.IO;
using RalviRio.Common.Interfaces;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections.Generic;

internal sealed class HtmlSanitizer
{

	/// <summary>
	/// These allow-lists drive IsEncodedUrl and IsPotentiallySafeEmailAddress; any character
	/// outside them fails the check.
	/// </summary>
	static readonly char[] UrlReservedCharacters = "!*'();:@&=+$,/?#[]".ToCharArray();
	static readonly char[] UrlUnreservedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~".ToCharArray();
	static readonly char[] HexChars = "0123456789ABCDEFabcdef".ToCharArray();
	static readonly char[] EmailSafeCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~@+".ToCharArray();

	/// <summary>
	/// Write throws HtmlSanitizerException at this depth, so deeply nested input fails cleanly
	/// instead of exhausting the stack.
	/// </summary>
	const int MaxLevels = 512;

	/// <summary>
	/// Each converter returns the URL to emit. A null result leaves an image attribute with an
	/// empty value and turns a link into "#".
	/// </summary>
	public Func<string, string> ConvertKnownEmbeddedImageSrc { get; set; }
	public Func<string, string> ConvertExternalImageSrc { get; set; }
	public Func<string, string> ConvertHyperlinkHref { get; set; }
	/// <summary>
	/// When set, this is written as a target attribute on links whose external http or https href
	/// is still non-null after conversion.
	/// </summary>
	public string HyperlinkHttpHttpsTarget { get; set; }
	public string HeadHtml { get; set; }
	public Action<TextWriter> AfterOpenBodyTag { get; set; }
	public Action<TextWriter> BeforeCloseBodyTag { get; set; }
	/// <summary>
	/// Set to true whenever a CSS parse throws; Convert does not clear it.
	/// </summary>
	public bool CssErrorsEncountered = false;

	public string Convert(string html)
	{
		var doc = new HtmlDocument();
		doc.OptionFixNestedTags = true;

		doc.LoadHtml(html);

		var writer = new StringWriter();
		writer.WriteLine("<!DOCTYPE html>");
		writer.WriteLine("<html>");
		writer.WriteLine("<head>");
		writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
		// Style elements are collected from anywhere in the document, including the body, and
		// moved to the head; Write drops them where they occur.
		var styles = doc.DocumentNode.SelectNodes("//style");
		if (styles != null && styles.Count > 0)
		{
			writer.WriteLine("<style type=\"text/css\">");
			foreach (var tt in styles)
			{
				// A style element counts only when its single child is text; any other style
				// element adds nothing.
				if (tt.ChildNodes.Count == 1 && tt.ChildNodes[0].NodeType == HtmlNodeType.Text)
				{
					var value = StripCommentFromStyleTagContent(tt.ChildNodes[0].OuterHtml);
					var cssWriter = new StringWriter();
					WriteCssDeclaration(cssWriter, value);
					// Whatever the CSS writer produced before a parse failure is still written.
					// Escaping '<' keeps the CSS from closing the style element early.
					writer.Write(EscapeStyleElementContent(cssWriter.ToString()));
				}
			}
			writer.WriteLine("</style>");
		}
		if (HeadHtml != null)
		{
			writer.Write(HeadHtml);
		}
		writer.WriteLine("</head>");
		// With a body element present, Write emits its tag and runs the hooks itself; without one,
		// the body wrapper and hooks are written here around the whole document.
		var body = doc.DocumentNode.SelectSingleNode("//body");
		if (body != null)
		{
			Write(writer, body, 0);
		}
		else
		{
			writer.WriteLine("<body>");

			if (AfterOpenBodyTag != null)
			{
				AfterOpenBodyTag(writer);
			}

			Write(writer, doc.DocumentNode, 0);

			if (BeforeCloseBodyTag != null)
			{
				BeforeCloseBodyTag(writer);
			}
			writer.WriteLine("</body>");
		}
		writer.Write("</html>");
		return writer.ToString();
	}

	private void Write(TextWriter writer, HtmlNode node, int level)
	{
		// The document node is level 0, so elements nested 512 levels deep raise the exception.
		if (level == MaxLevels)
		{
			throw new HtmlSanitizerException(string.Format("HTML too complex. Recursion limit of {0} reached.", MaxLevels));
		}

		switch (node.NodeType)
		{
			case HtmlNodeType.Document:
				if (node.HasChildNodes)
				{
					foreach (var child in node.ChildNodes)
					{
						Write(writer, child, level + 1);
					}
				}
				break;

			case HtmlNodeType.Element:
				string name = node.Name.ToLowerInvariant();
				// A tag not in the schema is dropped, but its children are still written (see the
				// branch below), unless it is style or script.
				if (HtmlSchema.LookupTag(name))
				{
					writer.Write('<');
					writer.Write(name);

					if (node.HasAttributes)
					{
						foreach (var attr in node.Attributes)
						{
							var attrName = attr.Name.ToLowerInvariant();
							var uiAttrInfo = HtmlSchema.LookupAttribute(name, attrName);
							if (uiAttrInfo != null)
							{
								// The value is decoded once so the checks see its real characters;
								// WriteAttributeValue encodes it again on output.
								string attrValue = HttpUtility.HtmlDecode(attr.Value ?? string.Empty);

								switch (uiAttrInfo.Value)
								{
									case StyleSourceKind.Image:
										attrValue = ConvertImageUrl(attrValue);
										break;

									case StyleSourceKind.Style:
										var styleWriter = new StringWriter();
										WriteCssStyle(styleWriter, attrValue);
										attrValue = styleWriter.ToString();
										break;

									case StyleSourceKind.Hyperlink:
										// An external link is kept only if every character is on
										// an allow-list or part of a %XX escape; conversion may
										// then rewrite it or null it.
										if (IsExternalUrl(attrValue) && IsEncodedUrl(attrValue))
										{
											if (ConvertHyperlinkHref != null)
											{
												attrValue = ConvertHyperlinkHref(attrValue);
											}

											// The target attribute is written ahead of the href
											// attribute, inside the same start tag.
											if (attrValue != null && HyperlinkHttpHttpsTarget != null)
											{
												writer.Write(" target=\"");
												WriteAttributeValue(writer, HyperlinkHttpHttpsTarget);
												writer.Write("\"");
											}
										}
										else if (attrValue.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
										{
											var mailAddress = attrValue.Substring("mailto:".Length);
											if (IsPotentiallySafeEmailAddress(mailAddress))
											{
												attrValue = "mailto:" + mailAddress;
											}
											else
											{
												attrValue = null;
											}
										}
										else
										{
											// Relative paths, fragments and any other scheme are
											// replaced.
											attrValue = null;
										}

										if (string.IsNullOrEmpty(attrValue))
										{
											attrValue = "#";
										}
										break;
								}

								writer.Write(' ');
								writer.Write(attrName);
								writer.Write('=');
								writer.Write('"');
								// Here attrValue is null only when image conversion rejected the
								// URL, which writes an empty value.
								if (attrValue != null)
								{
									WriteAttributeValue(writer, attrValue);
								}
								writer.Write('"');
							}
						}
					}

					// Void elements such as br self-close when they have no children; every other
					// element gets an explicit closing tag, even when it is empty.
					if (!node.HasChildNodes && HtmlNode.IsEmptyElement(name))
					{
						writer.Write("/>");
					}
					else
					{
						writer.Write('>');

						// The hooks run only for a body tag that the schema admits.
						if ((name == "body") && (AfterOpenBodyTag != null))
						{
							AfterOpenBodyTag(writer);
						}

						if (node.HasChildNodes)
						{
							foreach (var child in node.ChildNodes)
							{
								Write(writer, child, level + 1);
							}
						}

						if ((name == "body") && (BeforeCloseBodyTag != null))
						{
							BeforeCloseBodyTag(writer);
						}

						writer.Write("</" + name + ">");
					}
				}
				else if (name != "style" && name != "script" && node.HasChildNodes)
				{
					foreach (var child in node.ChildNodes)
					{
						Write(writer, child, level + 1);
					}
				}
				break;

			case HtmlNodeType.Text:
				string text = ((HtmlTextNode)node).Text;

				// Decoding and then encoding normalizes entities: "a &amp; b" becomes "a & b" and
				// is written as "a &amp; b", while a raw "<" is written as "&lt;".
				text = HttpUtility.HtmlDecode(text);
				writer.Write(HttpUtility.HtmlEncode(text));
				break;
		}
	}

	/// <summary>
	/// Escapes the four markup characters and writes each whitespace or control character as one
	/// space, so a tab or newline in a value becomes a space.
	/// </summary>
	void WriteAttributeValue(TextWriter writer, string value)
	{
		for (int i = 0; i < value.Length; i++)
		{
			char ch = value[i];
			switch (ch)
			{
				case '&':
					writer.Write("&amp;");
					continue;

				case '<':
					writer.Write("&lt;");
					continue;

				case '>':
					writer.Write("&gt;");
					continue;

				case '"':
					writer.Write("&quot;");
					continue;
			}

			if (char.IsWhiteSpace(ch) || char.IsControl(ch))
			{
				writer.Write(' ');
			}
			else
			{
				writer.Write(ch);
			}
		}
	}

	/// <summary>
	/// Only style rules are written out, with their selector text as parsed and their property
	/// names lowercased; other rule kinds are dropped.
	/// </summary>
	private void WriteCssDeclaration(TextWriter writer, string text)
	{
		try
		{
			foreach (var entry in CssParser.ParseStyleSheet(text, includeUnknownRules: true).CssRules)
			{
				var srule = entry as CSSStyleRule;
				if (srule != null)
				{
					writer.WriteLine(srule.SelectorText + " {");

					foreach (var declaration in srule.Style)
					{
						writer.Write("    " + declaration.Name.ToLowerInvariant() + ": ");
						WriteCssValue(writer, declaration.Value);
						writer.WriteLine(";");
					}
					writer.WriteLine("}");
				}
			}
		}
		catch (Exception ex)
		{
			CssErrorsEncountered = true;
			Logger.Exception(string.Format("HtmlSanitizer.WriteCssDeclaration(writer, \"{0}\")", text), ex);
		}
	}

	/// <summary>
	/// "\3c " is the CSS escape for '&lt;', and the trailing space ends the escape, so
	/// "&lt;/style&gt;" inside CSS text cannot close the element.
	/// </summary>
	private static string EscapeStyleElementContent(string css)
	{
		return css.Replace("<", "\\3c ");
	}

	public static string StripCommentFromStyleTagContent(string text)
	{
		// Removes one comment wrapper around the whole content. For example, "\n<!-- p { } -->\n"
		// yields " p { } ", and because '!' is optional, "<-- ... -->" also matches.
		var stripCommentPattern = new Regex(@"^[\s\n]*<\!?--(.*)-->[\s\n]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
		var match = stripCommentPattern.Match(text);
		if (match.Success)
		{
			text = match.Groups[1].Value;
		}

		return text;
	}

	/// <summary>
	/// Writes the declarations of an inline style attribute as "name: value;" pairs with no
	/// separator between them.
	/// </summary>
	private void WriteCssStyle(TextWriter writer, string text)
	{
		try
		{
			foreach (var declaration in CssParser.ParseDeclarations(text, includeUnknownDeclarations: true).List)
			{
				writer.Write(declaration.Name.ToLowerInvariant() + ": ");
				WriteCssValue(writer, declaration.Value);
				writer.Write(";");
			}
		}
		catch (Exception ex)
		{
			CssErrorsEncountered = true;
			Logger.Exception(string.Format("HtmlSanitizer.WriteCssStyle(writer, \"{0}\")", text), ex);
		}
	}

	/// <summary>
	/// Value lists are written recursively and joined with single spaces. URI values go through
	/// ConvertImageUrl and are quoted, so a rejected URL becomes "url('')".
	/// </summary>
	private void WriteCssValue(TextWriter writer, CSSValue value)
	{
		var list = value as CSSValueList;
		if (list != null)
		{
			for (int i = 0; i < list.Length; i++)
			{
				if (i != 0)
				{
					writer.Write(' ');
				}

				WriteCssValue(writer, list[i]);
			}
			return;
		}

		var primitive = value as CSSPrimitiveValue;
		if (primitive != null && primitive.PrimitiveType == CssUnit.Uri)
		{
			var uri = primitive.GetStringValue();
			uri = ConvertImageUrl(uri);

			writer.Write("url('" + uri + "')");
			return;
		}

		writer.Write(value.ToCss());
	}

	/// <summary>
	/// A URL passes only if it contains allow-listed characters or '%' plus two hex digits. "a%41b"
	/// passes by skipping the digits; "a%2" fails, because a '%' without two characters after it
	/// falls to the allow-list check, which excludes '%'.
	/// </summary>
	private static bool IsEncodedUrl(string url)
	{
		if (url == null)
		{
			throw new ArgumentNullException("url");
		}

		var chars = url.ToCharArray();
		for (int i = 0; i < chars.Length; i++)
		{
			var ch = chars[i];
			if (ch == '%' && i + 2 < chars.Length)
			{
				if (Array.IndexOf(HexChars, chars[i + 1]) == -1 ||
					 Array.IndexOf(HexChars, chars[i + 2]) == -1)
				{
					return false;
				}
				i += 2;
			}
			else
			{
				if (Array.IndexOf(UrlReservedCharacters, ch) == -1 &&
					 Array.IndexOf(UrlUnreservedChars, ch) == -1)
				{
					return false;
				}
			}
		}

		return true;
	}

	private static bool IsExternalUrl(string url)
	{
		if (url == null)
		{
			throw new ArgumentNullException("url");
		}

		return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
					url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
	}

	private static bool IsEmbeddedResourceUrl(string url)
	{
		if (url == null)
		{
			throw new ArgumentNullException("url");
		}

		return url.StartsWith("cid:", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The address must use only characters from the safe set and also pass EmailValidator.
	/// </summary>
	private static bool IsPotentiallySafeEmailAddress(string emailAddress)
	{
		if (emailAddress == null)
		{
			throw new ArgumentNullException("emailAddress");
		}

		foreach (var ch in emailAddress)
		{
			if (Array.IndexOf(EmailSafeCharacters, ch) == -1)
			{
				return false;
			}
		}

		return EmailValidator.IsEmailAddress(emailAddress);
	}

	/// <summary>
	/// Only http, https and cid: URLs can survive, and only when their converter is set. All other
	/// URLs, including relative and data: URLs, return null.
	/// </summary>
	private string ConvertImageUrl(string url)
	{
		if (url == null)
		{
			return null;
		}

		if (IsExternalUrl(url))
		{
			return ConvertExternalImageSrc != null ? ConvertExternalImageSrc(url) : null;
		}

		if (IsEmbeddedResourceUrl(url))
		{
			return ConvertKnownEmbeddedImageSrc != null ? ConvertKnownEmbeddedImageSrc(url) : null;
		}

		return null;
	}
}
