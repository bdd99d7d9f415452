// Stand-in for the CSS object model of AngleSharp 0.x (namespace AngleSharp.DOM.Css, the static CssParser), which NuGet
// no longer serves: the names HtmlSanitizer calls, mapped onto the served AngleSharp.Css 0.16 (AngleSharp.Css.Parser.CssParser,
// ICssStyleSheet, ICssStyleDeclaration, ICssValue). Only the members called: parse a style sheet or a style attribute,
// walk style rules, properties and values (lists, url() values, anything else as its CSS text).
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ServedCssParser = global::AngleSharp.Css.Parser.CssParser;
using ServedCssParserOptions = global::AngleSharp.Css.Parser.CssParserOptions;
using ServedStyleRule = global::AngleSharp.Css.Dom.ICssStyleRule;
using ServedStyleDeclaration = global::AngleSharp.Css.Dom.ICssStyleDeclaration;
using ServedValue = global::AngleSharp.Css.Dom.ICssValue;
using ServedFunctionValue = global::AngleSharp.Css.Values.ICssFunctionValue;
using ServedMultipleValue = global::AngleSharp.Css.Values.ICssMultipleValue;

namespace AngleSharp.DOM.Css
{
	internal enum CssUnit
	{
		Unknown,
		Uri,
	}

	internal static class CssParser
	{
		// a context of its own, never AngleSharp's default configuration (Configuration.Default, which a selector parser made
		// without a context falls back to): that creates its EncodingMetaHandler, which registers the code-pages encoding
		// provider for the whole process; under Mono that provider's Encoding.GetEncoding(0) calls the Windows-only
		// GetCPInfoExW, so the HTTP listener's request parsing (HttpListenerRequestUriBuilder's type initializer) fails
		// for good and every HTTP request to the process stalls. CSS needs only the selector parser and its factories; the
		// selector parser is made on this context as AngleSharp's own configuration makes it (that constructor is internal).
		static global::AngleSharp.IBrowsingContext NewContext() => global::AngleSharp.BrowsingContext.New(global::AngleSharp.CssConfigurationExtensions.WithCss(new global::AngleSharp.Configuration(new object[]
		{
			new global::AngleSharp.Css.DefaultAttributeSelectorFactory(),
			new global::AngleSharp.Css.DefaultPseudoClassSelectorFactory(),
			new global::AngleSharp.Css.DefaultPseudoElementSelectorFactory(),
			new System.Func<global::AngleSharp.IBrowsingContext, global::AngleSharp.Css.Parser.ICssSelectorParser>(context => (global::AngleSharp.Css.Parser.ICssSelectorParser)System.Activator.CreateInstance(typeof(global::AngleSharp.Css.Parser.CssSelectorParser), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { context }, null)),
		})));

		public static CSSStyleSheet ParseStyleSheet(string text, bool includeUnknownRules)
		{
			var parser = new ServedCssParser(new ServedCssParserOptions { IsIncludingUnknownRules = includeUnknownRules, IsIncludingUnknownDeclarations = includeUnknownRules, IsToleratingInvalidSelectors = true }, NewContext());
			var sheet = new CSSStyleSheet();
			foreach (var rule in parser.ParseStyleSheet(text).Rules)
			{
				var styleRule = rule as ServedStyleRule;
				sheet.CssRules.Add(styleRule != null ? new CSSStyleRule(styleRule.SelectorText, new CSSStyleDeclaration(styleRule.Style)) : new CSSRule());
			}
			return sheet;
		}

		public static CSSStyleDeclaration ParseDeclarations(string text, bool includeUnknownDeclarations)
		{
			var parser = new ServedCssParser(new ServedCssParserOptions { IsIncludingUnknownDeclarations = includeUnknownDeclarations }, NewContext());
			return new CSSStyleDeclaration(parser.ParseDeclaration(text));
		}
	}

	internal sealed class CSSStyleSheet
	{
		public readonly List<CSSRule> CssRules = new List<CSSRule>();
	}

	internal class CSSRule
	{
	}

	internal sealed class CSSStyleRule : CSSRule
	{
		public CSSStyleRule(string selectorText, CSSStyleDeclaration style)
		{
			SelectorText = selectorText;
			Style = style;
		}

		public string SelectorText { get; }
		public CSSStyleDeclaration Style { get; }
	}

	internal sealed class CSSStyleDeclaration : IEnumerable<CSSProperty>
	{
		public readonly List<CSSProperty> List = new List<CSSProperty>();

		public CSSStyleDeclaration(ServedStyleDeclaration declaration)
		{
			foreach (var property in declaration)
			{
				List.Add(new CSSProperty(property.Name, property.RawValue != null ? CSSValue.Create(property.RawValue) : new CSSValue(property.Value)));
			}
		}

		public IEnumerator<CSSProperty> GetEnumerator() => List.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
	}

	internal sealed class CSSProperty
	{
		public CSSProperty(string name, CSSValue value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }
		public CSSValue Value { get; }
	}

	internal class CSSValue
	{
		readonly string css;

		public CSSValue(string css)
		{
			this.css = css;
		}

		public virtual string ToCss() => css;

		// a url(...) becomes a Uri primitive value, a list or tuple a value list (its separator, if not a space, as an item), anything else its CSS text
		internal static CSSValue Create(ServedValue value)
		{
			var function = value as ServedFunctionValue;
			if (function != null && function.Name == "url" && function.Arguments.Length == 1)
			{
				return new CSSPrimitiveValue(value.CssText, CssUnit.Uri, Unquote(function.Arguments[0].CssText));
			}
			var multiple = value as ServedMultipleValue;
			if (multiple != null)
			{
				var separator = value.GetType().GetProperty("Separator")?.GetValue(value) as string ?? ",";
				var items = new List<CSSValue>();
				foreach (var item in (IEnumerable<ServedValue>)multiple)
				{
					if (items.Count != 0 && separator.Trim().Length != 0)
					{
						items.Add(new CSSValue(separator.Trim()));
					}
					items.Add(Create(item));
				}
				return new CSSValueList(value.CssText, items);
			}
			return new CSSValue(value.CssText);
		}

		static string Unquote(string text)
		{
			if (text.Length < 2 || (text[0] != '"' && text[0] != '\'') || text[text.Length - 1] != text[0])
			{
				return text;
			}
			var builder = new StringBuilder(text.Length);
			for (int i = 1; i < text.Length - 1; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length - 1)
				{
					i++;
				}
				builder.Append(text[i]);
			}
			return builder.ToString();
		}
	}

	internal sealed class CSSValueList : CSSValue
	{
		readonly List<CSSValue> items;

		public CSSValueList(string css, List<CSSValue> items) : base(css)
		{
			this.items = items;
		}

		public int Length => items.Count;
		public CSSValue this[int index] => items[index];
	}

	internal sealed class CSSPrimitiveValue : CSSValue
	{
		readonly string stringValue;

		public CSSPrimitiveValue(string css, CssUnit primitiveType, string stringValue) : base(css)
		{
			PrimitiveType = primitiveType;
			this.stringValue = stringValue;
		}

		public CssUnit PrimitiveType { get; }
		public string GetStringValue() => stringValue;
	}
}
