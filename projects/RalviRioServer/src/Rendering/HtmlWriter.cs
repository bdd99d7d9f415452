using System;
using System.Globalization;
using System.IO;
using App.Http;
using PathUtils;

namespace Rendering
{
	/// <summary>
	/// Writes HTML output for a request.
	/// </summary>
	public class HtmlWriter
	{
		private RequestContext _OwnerContext;

		private TextWriter _Writer;

		public HtmlWriter(RequestContext context, TextWriter writer)
		{
			if(context == null)
			{
				throw new ArgumentNullException("context");
			}

			if(writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			_OwnerContext = context;
			_Writer = writer;
		}

		public TextWriter Writer
		{
			get
			{
				return _Writer;
			}
		}

        /// <summary>
        /// Performs All HTML-encodings.
        /// </summary>
		public static string Encode(string value)
		{
			if(String.IsNullOrEmpty(value))
			{
				return String.Empty;
			}
			return HtmlFormatter.EncodeText(value);
		}

        /// <summary>
        /// Performs All HTML-encodings.
        /// </summary>
		public static string Encode(object value)
		{
			if(value == null)
			{
				return String.Empty;
			}

			HtmlString htmlString = value as HtmlString;

			if(htmlString != null)
			{
				return htmlString.ToHtml();
			}

			return HtmlFormatter.EncodeText(Convert.ToString(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Returns a wrapper for <paramref name="value"/> that is
		/// written out without any HTML-encoding.
		/// </summary>
		/// <param name="value">The HTML to write out unchanged.</param>
		/// <returns>The wrapped HTML.</returns>
		public HtmlString Raw(string value)
		{
			return new RawHtmlString(value);
		}
	}
}
