/*
 * Parses an HTML string and rebuilds it as a new document with a fixed doctype and head, writing
 * only the elements and attributes that TagPolicy accepts and re-encoding all text. Convert
 * gathers every style element into one head style block, then walks the body (or the whole
 * document) through the recursive Write. Write hands each allowed attribute to a rewrite chosen by
 * its TextRunKind: ConvertImageUrl for images, WriteCssStyle for inline CSS, or the hyperlink
 * scheme checks. The delegates, head HTML and body hooks are read during Convert, so set them
 * before calling it. CssErrorsEncountered is set by both CSS writers and never cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AngleSharp.Css;
using AngleSharp.DOM.Css;
using RalviRio.Common.Interfaces;

internal sealed class HtmlSanitizer
{
	#region Constructors

	public HtmlSanitizer()
	{
	}

	#endregion

	#region Fields

	/// <summary>
	/// Together with UrlUnreservedChars this defines every character IsEncodedUrl accepts outside a
	/// percent escape.
	/// </summary>
	private static readonly char[] UrlReservedCharacters = "!*'();:@&=+$,/?#[]".ToCharArray();

	private static readonly char[] UrlUnreservedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~".ToCharArray();

	/// <summary>
	/// Hex digits that IsEncodedUrl requires after each '%'.
	/// </summary>
	private static readonly char[] HexChars = "0123456789ABCDEFabcdef".ToCharArray();

	/// <summary>
	/// The unreserved URL set plus '@' and '+'; any other character in a mailto address makes the
	/// link fall back to "#".
	/// </summary>
	private static readonly char[] EmailSafeCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~@+".ToCharArray();

	/// <summary>
	/// Write throws once the depth counter reaches this value; the document node is depth 0 and
	/// each child level adds one.
	/// </summary>
	private const int MaxLevels = 512;

	/// <summary>Gets or sets whether any errors occurred parsing a CSS &lt;style&gt; tag.</summary>
	/// <remarks>
	/// This flag is not automatically reset if further use of an instance of this type is used for sanitizing operations.
	/// </remarks>
	public bool CssErrorsEncountered;

	#endregion

	#region ConvertKnownEmbeddedImageSrc

	/// <summary>
	/// Called by ConvertImageUrl for "cid:" URLs; when unset those URLs become null and are written
	/// as an empty value.
	/// </summary>
	private Func<string, string> convertKnownEmbeddedImageSrc;

	/// <summary>Gets or sets the delegate used for converting "src" references to embedded objects within the message.</summary>
	public Func<string, string> ConvertKnownEmbeddedImageSrc
	{
		get => this.convertKnownEmbeddedImageSrc;
		set => this.convertKnownEmbeddedImageSrc = value;
	}

	#endregion

	#region ConvertExternalImageSrc

	/// <summary>
	/// Called by ConvertImageUrl for http/https image URLs in attributes and CSS url() values; when
	/// unset they are written empty.
	/// </summary>
	private Func<string, string> convertExternalImageSrc;

	/// <summary>Gets or sets the delegate used for converting "src" references to external images.</summary>
	public Func<string, string> ConvertExternalImageSrc
	{
		get => this.convertExternalImageSrc;
		set => this.convertExternalImageSrc = value;
	}

	#endregion

	#region ConvertHyperlinkHref

	/// <summary>
	/// Applied only to http/https hyperlinks that pass IsEncodedUrl; a null or empty result becomes
	/// "#".
	/// </summary>
	private Func<string, string> convertHyperlinkHref;

	/// <summary>Gets or sets the delegate used for converting hyperlink &lt;href&gt; attributes.</summary>
	public Func<string, string> ConvertHyperlinkHref
	{
		get => this.convertHyperlinkHref;
		set => this.convertHyperlinkHref = value;
	}

	#endregion

	#region HyperlinkHttpHttpsTarget

	/// <summary>
	/// When non-null, each external hyperlink that survives conversion gets a target attribute
	/// holding this value.
	/// </summary>
	private string hyperlinkHttpHttpsTarget;

	/// <summary>Gets or sets whether non-mail-related hyperlinks should specify a separate hyperlink target, and if so, which one.</summary>
	public string HyperlinkHttpHttpsTarget
	{
		get => this.hyperlinkHttpHttpsTarget;
		set => this.hyperlinkHttpHttpsTarget = value;
	}

	#endregion

	#region HeadHtml

	/// <summary>
	/// Written as-is, without escaping, just before the closing head tag.
	/// </summary>
	private string headHtml;

	/// <summary>Gets or sets an additional HTML to append to head.</summary>
	public string HeadHtml
	{
		get => this.headHtml;
		set => this.headHtml = value;
	}

	#endregion

	#region AfterOpenBodyTag

	/// <summary>
	/// Invoked right after the body opening tag, whether that tag came from the source or was
	/// supplied by Convert.
	/// </summary>
	private Action<TextWriter> afterOpenBodyTag;

	/// <summary>Gets or sets an action which will be invoked to append data into the beggining of body.</summary>
	public Action<TextWriter> AfterOpenBodyTag
	{
		get => this.afterOpenBodyTag;
		set => this.afterOpenBodyTag = value;
	}

	#endregion

	#region BeforeCloseBodyTag

	/// <summary>
	/// Invoked just before the body closing tag, under the same two cases as AfterOpenBodyTag.
	/// </summary>
	private Action<TextWriter> beforeCloseBodyTag;

	/// <summary>Gets or sets an action which will be invoked to append data into the end of body.</summary>
	public Action<TextWriter> BeforeCloseBodyTag
	{
		get => this.beforeCloseBodyTag;
		set => this.beforeCloseBodyTag = value;
	}

	#endregion

	#region Methods (main, private)

	/// <summary>
	/// Builds the output in one StringWriter: fixed head, merged styles, HeadHtml, then the
	/// sanitized body.
	/// </summary>
	public string Convert(string html)
	{
		//Load HTML document
		var document = new ParsedHtmlDocument();
		// Asks the parser to repair badly nested tags before the tree is walked.
		document.OptionFixNestedTags = true;
		document.LoadHtml(html);

		//Write HTML document
		StringWriter writer = new StringWriter();
		writer.WriteLine("<!DOCTYPE html>");
		writer.WriteLine("<html>");
		writer.WriteLine("<head>");
		writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");

		//Add style tags to the head
		DomNodeList styleNodes = document.DocumentNode.SelectNodes("//style");
		if (styleNodes != null && styleNodes.Count > 0)
		{
			writer.WriteLine("<style type=\"text/css\">");
			foreach (DomNode node in styleNodes)
			{
				// Only a style element whose sole child is a text node is copied; an empty one or
				// one with mixed children is skipped.
				if (node.ChildNodes.Count == 1 && node.ChildNodes[0].NodeType == HtmlAgilityPack.HtmlNodeType.Text)
				{
					string text = node.ChildNodes[0].OuterHtml;
					text = StripCommentFromStyleTagContent(text);
					this.WriteCssDeclaration(writer, text);
				}
			}
			writer.WriteLine("</style>");
		}

		//Add additional header html
		if (this.headHtml != null)
		{
			writer.Write(this.headHtml);
		}
		writer.WriteLine("</head>");

		//Add body tag
		DomNode bodyNode = document.DocumentNode.SelectSingleNode("//body");
		if (bodyNode != null)
		{
			this.Write(writer, bodyNode, 0);
		}
		else
		{
			// With no body element, the whole document is written inside a body tag supplied here,
			// so head content such as a title passes through Write too.
			writer.WriteLine("<body>");
			if (this.afterOpenBodyTag != null)
			{
				this.afterOpenBodyTag(writer);
			}

			this.Write(writer, document.DocumentNode, 0);

			if (this.beforeCloseBodyTag != null)
			{
				this.beforeCloseBodyTag(writer);
			}
			writer.WriteLine("</body>");
		}

		writer.Write("</html>");
		return writer.ToString();
	}

	/// <summary>
	/// Recursive writer; level counts depth so that very deep nesting throws HtmlSanitizerException
	/// rather than exhausting the stack.
	/// </summary>
	private void Write(TextWriter writer, DomNode node, int level)
	{
		if (level == MaxLevels)
		{
			throw new HtmlSanitizerException($"HTML too complex. Recursion limit of {MaxLevels} reached.");
		}

		HtmlAgilityPack.HtmlNodeType nodeType = node.NodeType;

		switch (nodeType)
		{
			case HtmlAgilityPack.HtmlNodeType.Document:
				if (node.HasChildNodes)
				{
					foreach (DomNode childNode in node.ChildNodes)
					{
						this.Write(writer, childNode, level + 1);
					}
				}
				break;
			case HtmlAgilityPack.HtmlNodeType.Element:
				// Lowercased so policy lookups and the closing tag use the same spelling.
				string tagName = node.Name.ToLowerInvariant();
				if (TagPolicy.LookupTag(tagName))
				{
					writer.Write('<');
					writer.Write(tagName);

					if (node.HasAttributes)
					{
						foreach (NodeAttribute attribute in node.Attributes)
						{
							string attributeName = attribute.Name.ToLowerInvariant();
							// A null result drops the attribute. Kinds not handled in the switch
							// below keep their decoded value unchanged.
							TextRunKind? attributeValue = TagPolicy.LookupAttribute(tagName, attributeName);
							if (attributeValue != null)
							{
								// Entities are decoded first so the checks see real characters,
								// e.g. "&#106;avascript:x" becomes "javascript:x" and ends as "#";
								// WriteAttributeValue re-encodes the result.
								string value = System.Web.HttpUtility.HtmlDecode(attribute.Value ?? string.Empty);
								switch (attributeValue.Value)
								{
									case TextRunKind.Image:
										// A null result from ConvertImageUrl is written as an
										// empty quoted value.
										value = this.ConvertImageUrl(value);
										break;
									case TextRunKind.Style:
										{
											// The inline style is re-serialized from its parsed
											// form; on a parse error, whatever was written before
											// the failure is kept and CssErrorsEncountered is set.
											StringWriter writer1 = new StringWriter();
											this.WriteCssStyle(writer1, value);
											value = writer1.ToString();
											break;
										}
									case TextRunKind.Hyperlink:
										if (IsExternalUrl(value) && IsEncodedUrl(value))
										{
											//External URL
											if (this.convertHyperlinkHref != null)
											{
												value = this.convertHyperlinkHref(value);
											}

											//Make external URLs open a separate window (if requested)
											if (value != null && this.hyperlinkHttpHttpsTarget != null)
											{
												// The target is written to the shared writer, so it
												// appears before the attribute being converted.
												writer.Write(" target=\"");
												this.WriteAttributeValue(writer, this.hyperlinkHttpHttpsTarget);
												writer.Write("\"");
											}
										}
										else if (value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
										{
											//Potential email address
											string emailAddress = value.Substring("mailto:".Length);
											if (IsPotentiallySafeEmailAddress(emailAddress))
											{
												value = "mailto:" + emailAddress;
											}
											else
											{
												value = null;
											}
										}
										else
										{
											//Unknown or potentially dangerous URL type
											value = null;
										}
										// Every rejected hyperlink becomes "#", so the attribute
										// is still emitted.
										if (string.IsNullOrEmpty(value))
										{
											value = "#";
										}
										break;
								}

								writer.Write(' ');
								writer.Write(attributeName);
								writer.Write('=');
								writer.Write('\"');
								if (value != null)
								{
									this.WriteAttributeValue(writer, value);
								}
								writer.Write('\"');
							}
						}
					}

					// Elements with no children that DomNode.IsEmptyElement reports are
					// self-closed.
					if (!node.HasChildNodes && DomNode.IsEmptyElement(tagName))
					{
						writer.Write("/>");
						return;
					}
					else
					{
						writer.Write('>');
						// Hooks fire here only for a body element taken from the source.
						if (tagName == "body" && this.afterOpenBodyTag != null)
						{
							this.afterOpenBodyTag(writer);
						}

						if (node.HasChildNodes)
						{
							foreach (DomNode childNode in node.ChildNodes)
							{
								this.Write(writer, childNode, level + 1);
							}
						}

						if (tagName == "body" && this.beforeCloseBodyTag != null)
						{
							this.beforeCloseBodyTag(writer);
						}

						writer.Write("</"+tagName+">");
						return;
					}
				}
				else
				{
					// Rejected tags are unwrapped, so their children are still written, except
					// style and script, whose content is discarded.
					if (tagName != "style" && tagName != "script")
					{
						//Unknown tag, convert inner HTML
						if (node.HasChildNodes)
						{
							foreach (DomNode childNode in node.ChildNodes)
							{
								this.Write(writer, childNode, level + 1);
							}
						}
					}
				}
				break;
			case HtmlAgilityPack.HtmlNodeType.Text:
				// Decoding before encoding keeps existing entities from being double-encoded, e.g.
				// "a &amp; b" → "a & b" → "a &amp; b". Other node types, such as comments, match
				// no case and write nothing.
				string text = ((TextContentNode) node).Text;
				text = System.Web.HttpUtility.HtmlDecode(text);
				writer.Write(System.Web.HttpUtility.HtmlEncode(text));
				break;
		}
	}

	/// <summary>
	/// Escapes the four characters that matter inside a double-quoted value and turns every
	/// whitespace or control character, e.g. a newline or tab, into a space.
	/// </summary>
	private void WriteAttributeValue(TextWriter writer, string value)
	{
		foreach (char c in value)
		{
			switch (c)
			{
				case '&':
					writer.Write("&amp;");
					break;
				case '<':
					writer.Write("&lt;");
					break;
				case '>':
					writer.Write("&gt;");
					break;
				case '\"':
					writer.Write("&quot;");
					break;
				default:
					if (char.IsWhiteSpace(c) || char.IsControl(c))
					{
						writer.Write(' ');
					}
					else
					{
						writer.Write(c);
					}
					break;
			}
		}
	}

	private void WriteCssDeclaration(TextWriter writer, string text)
	{
		try
		{
			foreach (CSSRule rule in CssParser.ParseStyleSheet(text, true).CssRules)
			{
				CSSStyleRule styleRule = rule as CSSStyleRule;
				if (styleRule != null)
				{
					// EscapeStyleBlockText keeps selectors, names and values from closing the
					// style element.
					writer.WriteLine(EscapeStyleBlockText(styleRule.SelectorText) + " {");
					foreach (CSSProperty property in styleRule.Style)
					{
						writer.Write("    " + EscapeStyleBlockText(property.Name.ToLowerInvariant()) + ": ");
						StringWriter valueWriter = new StringWriter();
						this.WriteCssValue(valueWriter, property.Value);
						writer.Write(EscapeStyleBlockText(valueWriter.ToString()));
						writer.WriteLine(";");
					}
					writer.WriteLine("}");
				}
			}
		}
		catch (Exception exception)
		{
			this.CssErrorsEncountered = true;
			Logger.Exception($"HtmlSanitizer.WriteCssDeclaration(writer, \"{text}\")", exception);
		}
	}

	private static string EscapeStyleBlockText(string text)
	{
		// E.g. "</style>" becomes "<\/style>"; null stays null.
		return text?.Replace("</", "<\\/");
	}

	/// <summary>
	/// Escapes text for the single-quoted url('') that WriteCssValue writes: backslash and quotes
	/// get a backslash, and '&lt;', '&gt;' and control characters become hex escapes ended by a
	/// space, e.g. '&lt;' → "\3C ". Null gives an empty string.
	/// </summary>
	private static string EscapeCssString(string value)
	{
		if (value == null)
		{
			return string.Empty;
		}

		StringBuilder builder = new StringBuilder(value.Length);
		foreach (char c in value)
		{
			if (c == '\\' || c == '\'' || c == '\"')
			{
				builder.Append('\\').Append(c);
			}
			else if (c == '<' || c == '>' || char.IsControl(c))
			{
				builder.Append('\\').Append(((int)c).ToString("X")).Append(' ');
			}
			else
			{
				builder.Append(c);
			}
		}
		return builder.ToString();
	}

	public static string StripCommentFromStyleTagContent(string text)
	{
		// Removes a wrapping comment marker, opened by "<!--" or "<--" since '!' is optional. The
		// greedy group with Singleline keeps everything between the opener and the last "-->";
		// input that doesn't match is returned unchanged.
		Regex regex = new Regex("^[\\s\\n]*<\\!?--(.*)-->[\\s\\n]*$", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		Match match = regex.Match(text);
		if (match.Success)
		{
			text = match.Groups[1].Value;
		}

		return text;
	}

	private void WriteCssStyle(TextWriter writer, string text)
	{
		try
		{
			// Writes "name: value;" pairs with no separator, with names lowercased.
			foreach (CSSProperty property in CssParser.ParseDeclarations(text, true).List)
			{
				writer.Write(property.Name.ToLowerInvariant() + ": ");
				this.WriteCssValue(writer, property.Value);
				writer.Write(";");
			}
		}
		catch (Exception exception)
		{
			this.CssErrorsEncountered = true;
			Logger.Exception($"HtmlSanitizer.WriteCssStyle(writer, \"{text}\")", exception);
		}
	}

	/// <summary>
	/// Lists recurse with space separators; URI primitives are converted and re-quoted; any other
	/// value uses its own ToCss output.
	/// </summary>
	private void WriteCssValue(TextWriter writer, CSSValue value)
	{
		//List
		CSSValueList list = value as CSSValueList;
		if (list != null)
		{
			for (int i = 0; i < list.Length; i++)
			{
				if (i != 0)
				{
					writer.Write(' ');
				}
				this.WriteCssValue(writer, list[i]);
			}
			return;
		}

		//Primitive image URL value
		CSSPrimitiveValue primitiveValue = value as CSSPrimitiveValue;
		if (primitiveValue != null)
		{
			if (primitiveValue.PrimitiveType == CssUnit.Uri)
			{
				string url = primitiveValue.GetStringValue();
				// A null converted URL is written as url('') through EscapeCssString.
				url = this.ConvertImageUrl(url);

				writer.Write("url('" + EscapeCssString(url) + "')");
				return;
			}
		}
		
		//Generic value
		writer.Write(value.ToCss());
	}

	#endregion

	#region Methods (URL-related, private)

	/// <summary>Check whether a URL is properly encoded per the Java "decode(..)" method.</summary>
	private static bool IsEncodedUrl(string url)
	{
		// Requires every '%' to start a two-digit hex escape and every other character to be in
		// the reserved or unreserved sets. A '%' in the last two positions fails the length test
		// and is then rejected by the set check, e.g. "a%4" returns false. Any non-ASCII character
		// also returns false.
		if (url == null)
		{
			throw new ArgumentNullException("url");
		}

		char[] chars = url.ToCharArray();
		for (int i = 0; i < chars.Length; i++)
		{
			char c = chars[i];
			if (c == '%' && i + 2 < chars.Length)
			{
				//Check for HEX format (%41 or such)
				if (Array.IndexOf(HexChars, chars[i + 1]) == -1
				|| Array.IndexOf(HexChars, chars[i + 2]) == -1)
				{
					return false;
				}
				i += 2;
			}
			else if (Array.IndexOf(UrlReservedCharacters, c) == -1
				&& Array.IndexOf(UrlUnreservedChars, c) == -1)
			{
				//None of the reserved chars or unreserved chars found
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Case-insensitive http/https prefix test used for both images and hyperlinks.
	/// </summary>
	private static bool IsExternalUrl(string url)
	{
		if (url == null)
		{
			throw new ArgumentNullException("url");
		}

		return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
			|| url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Case-insensitive "cid:" prefix test that routes a URL to ConvertKnownEmbeddedImageSrc.
	/// </summary>
	private static bool IsEmbeddedResourceUrl(string url)
	{
		if (url == null)
		{
			throw new ArgumentNullException("url");
		}

		return url.StartsWith("cid:", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Rejects any character outside EmailSafeCharacters, then passes the format check to
	/// EmailValidator.IsEmailAddress.
	/// </summary>
	private static bool IsPotentiallySafeEmailAddress(string emailAddress)
	{
		if (emailAddress == null)
		{
			throw new ArgumentNullException("emailAddress");
		}

		//Ensure that potentially skipped email character ranges are not included
		foreach (char c in emailAddress)
		{
			if (Array.IndexOf(EmailSafeCharacters, c) == -1)
			{
				return false;
			}
		}

		//Make sure this is a proper email address (e.g. disallowing invalid domain names or missing @)
		return EmailValidator.IsEmailAddress(emailAddress);
	}

	#endregion

	#region Methods (conversion, private)

	/// <summary>
	/// Returns null for null input, for any scheme other than http, https or cid (e.g. "data:"),
	/// and when the matching delegate is unset.
	/// </summary>
	private string ConvertImageUrl(string url)
	{
		if (url == null)
		{
			return null;
		}

		//Convert embedded image URLs (external)
		if (IsExternalUrl(url))
		{
			return this.convertExternalImageSrc?.Invoke(url);
		}

		//Convert embedded image URLs (internal)
		else if (IsEmbeddedResourceUrl(url))
		{
			return this.convertKnownEmbeddedImageSrc?.Invoke(url);
		}

		return null;
	}

	#endregion
}
