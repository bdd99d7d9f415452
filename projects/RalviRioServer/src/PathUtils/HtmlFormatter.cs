/*
 * Converts text into a bracketed marker form and into HTML entity form. Quote frames the text with
 * begin and end markers and hands the character work to the builder overload of Sanitize. It calls
 * that overload directly, or through the string overload, which adds two regex passes when
 * htmlEncoding is set. EncodeText and AppendEncodedChar share one entity mapping for the five
 * special characters and turn control characters into spaces. The class has no mutable state, and
 * its two regexes are static and compiled once.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace PathUtils
{
	/// <summary>
	/// Helpers for encoding text as HTML.
	/// </summary>
	public static class HtmlFormatter
	{
        /// <summary>
        /// Encodes the value and wraps it between a start and an end marker.
        /// </summary>
		public static string Quote(string value, bool htmlEncoding)
		{
			int capacity = (value != null) ? value.Length : 0;
			// Pre-sizes the builder a quarter above the input length because markers lengthen the
			// output; a 40-character value gets capacity 50, and null gets 0.
			StringBuilder writer = new StringBuilder((int)(capacity * 1.25));

			writer.Append("<BEGIN-DOCUMENT>");
			
			// With htmlEncoding set, the text goes through the string overload, which builds its
			// own copy and applies the regex passes; otherwise it is appended straight into this
			// builder.
			if(htmlEncoding)
			{
				writer.Append(Sanitize(value, htmlEncoding));
			}
			else
			{
				Sanitize(value, writer);
			}

			writer.Append("<END-DOCUMENT>");

            return writer.ToString();
		}

		/// <summary>
		/// Removes all HTML tags from a string.
		/// </summary>
		/// <param name="value">The source text.</param>
		/// <returns>The source text without any HTML tags.</returns>
		public static string Sanitize(string value, bool htmlEncoding)
		{
			int capacity = (value != null) ? value.Length : 0;
			StringBuilder writer = new StringBuilder((int)(capacity * 1.25));

			Sanitize(value, writer);
            
			// Without htmlEncoding the result is just the marker conversion from the builder
			// overload.
			if(htmlEncoding == false)
			{
				return writer.ToString();
			}
			
			string output = writer.ToString();
			writer = null; // <-- Ease memory pressures on large strings.

			// Replaces each "&lt;", any whitespace after it and the run of characters up to the
			// next '&' with a single '>'.
			output = _HtmlExpression.Replace(output, ">");
			// Any "&lt;" still left becomes a space; both alternatives of the pattern match the
			// same four characters.
			output = _TrimRecursiveHtml.Replace(output, " ");

			return output;
		}

		/// <summary>
		/// Encodes all HTML brackets of a string.
		/// </summary>
		/// <param name="value">Source text.</param>
		/// <param name="stringWriter">Target text.</param>
		public static void Sanitize(string value, StringBuilder stringWriter)
		{
			// A null value appends nothing, leaving the builder as the caller passed it.
			if(value == null)
			{
				return;
			}

			int len = value.Length;
			int i = 0;
			char prev = '\x0000';

			while(i < len)
			{
				char ch = value[i];

				switch(ch)
				{
					#region HTML Brackets

					// Each carriage return becomes one BR marker.
					case '\r':
					{
						stringWriter.Append("<BR>");
						break;
					}

					case '\n':
					{
						// A newline right after a carriage return is skipped, so "a\r\nb" yields a
						// single BR marker between a and b, while a lone newline still gives one.
						if(prev != '\r')
						{
							stringWriter.Append("<BR>");
						}
						break;
					}

					case '\t':
					{
						stringWriter.Append("<TAB>");
						break;
					}

					case ' ':
					{
						// Only a space that follows a space, tab, CR or LF becomes the SPACE
						// marker; the first space of a run stays literal, so "a  b" becomes "a", a
						// space, the marker, then "b".
						if(prev == ' ' || 
                           prev == '\t' || 
                           prev == '\r' || 
                           prev == '\n' )
						{
							stringWriter.Append("<SPACE>");
						}
						else
						{
							stringWriter.Append(ch);
						}
						break;
					}

					case '&':
					{
						stringWriter.Append("<AMP>");
						break;
					}

					case '>':
					{
						stringWriter.Append("<RG>");
						break;
					}

					case '<':
					{
						stringWriter.Append("<LS>");
						break;
					}

					case '\"':
					{
						stringWriter.Append("<QO>");
						break;
					}

					case '\'':
					{
						stringWriter.Append("<TH>");
						break;
					}

					#endregion

					default:
					{
						// Other characters at or below 0x20, such as NUL or form feed, are dropped
						// entirely.
						if(ch > 0x20)
						{
							stringWriter.Append(ch);
						}
						break;
					}
				}

				// prev holds the raw input character, not what was written, so the CRLF and
				// space-run checks look at the source text.
				prev = ch;
				++i;
			}
		}

        /// <summary>
        /// Encodes HTML-encoded values.
        /// </summary>
		public static string EncodeText(string value)
		{
			// Null and empty input both return the empty string.
			if(String.IsNullOrEmpty(value))
			{
				return String.Empty;
			}

            int len = value.Length;
            bool modified = false;

			// The first pass only detects whether any character needs encoding and stops at the
			// first one found.
			for(int i = 0; i < len; i++)
			{
				char ch = value[i];

				if(ch < 0x20)
				{
					modified = true;
				}
				else 
				{
					switch(ch)
					{
						case '&':
						case '<':
						case '>':
						case '\"':
						case '\'':
						{
							modified = true;
							break;
						}
					}
				}

				if(modified)
				{
					break;
				}
			}

			if(modified == false)
			{
                // When nothing needs encoding, the same string instance is returned without
                // allocating a builder.
                return value;
			}

			StringBuilder buffer = new StringBuilder();

			// The second pass rebuilds the whole string; for example "a<b" becomes "a&lt;b".
			for(int i = 0; i < len; i++)
			{
				char ch = value[i];

				switch(ch)
				{
					case '&':
					{
						buffer.Append("&amp;");
						break;
					}
					case '>':
					{
						buffer.Append("&gt;");
						break;
					}
					case '<':
					{
						buffer.Append("&lt;");
						break;
					}
					case '\"':
					{
						buffer.Append("&quot;");
						break;
					}
					case '\'':
					{
						buffer.Append("&apos;");
						break;
					}
					default:
					{
						// Control characters below 0x20 become a space, and the space itself also
						// lands here and stays a space, so "a\tb" becomes "a b".
						if(ch > 0x20)
						{
							buffer.Append(ch);
						}
						else
						{
							buffer.Append(' ');
						}
						break;
					}
				}
			}

			return buffer.ToString();
		}

		/// <summary>
		///     Appends XML encoded character-specific value into a StringBuilder.
		/// </summary>
		/// <param name="stringWriter">The target builder.</param>
		/// <param name="value"> The character to use for encoding via &amp; || &gt; || &quot; || &apos; || &lt;.</param>
		public static void AppendEncodedChar(StringBuilder stringWriter, char value)
		{
            // Applies the same mapping as EncodeText's second pass to a single character, for
            // callers that assemble their own output.
            switch(value)
			{
				case '&':
				{
					stringWriter.Append("&amp;"); 
					break;
				}
				case '>':
				{
					stringWriter.Append("&gt;"); 
					break;
				}
				case '<':
				{
					stringWriter.Append("&lt;"); 
					break;
				}
				case '\"':
				{
					stringWriter.Append("&quot;");
					break;
				}
				case '\'':
				{
					stringWriter.Append("&apos;");
					break;
				}
				default:
				{
					if(value > 0x20)
					{
						stringWriter.Append(value);
					}
					else
					{
						stringWriter.Append(' ');
					}
					break;
				}
			}
		}

		/// <summary>
		/// Used only by the string Sanitize overload when htmlEncoding is set.
		/// </summary>
		private static Regex _HtmlExpression = new Regex(@"&lt;\s*([^&]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Applied after the first expression, on whatever "&amp;lt;" sequences remain.
		/// </summary>
		private static Regex _TrimRecursiveHtml = new Regex(@"&lt;(?=&lt;)|&lt;", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	}
}
