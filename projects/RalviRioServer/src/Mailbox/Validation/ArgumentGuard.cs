/*
 * Guard methods that throw the same ArgumentException when a value fails a check; each IfPresent
 * variant skips null and otherwise applies its strict counterpart.
 */
using System;

namespace Mailbox.Validation
{
	internal static class ArgumentGuard
	{
		private static readonly char[] WhiteSpaceChars = new char[] {
			'\u0009', '\u000A', '\u000B', '\u000C', '\u000D', '\u0020', '\u0085', '\u00A0',
			'\u1680', '\u2000', '\u2001', '\u2002', '\u2003', '\u2004', '\u2005',
			'\u2006', '\u2007', '\u2008', '\u2009', '\u200A', '\u200B', '\u2028', '\u2029', '\u3000', '\uFEFF'
		};

		private static Exception CreateException()
		{
			return new ArgumentException("Argument cannot be null, empty, or longer than 255 chars.");
		}

		public static void Require(bool condition)
		{
			if (!condition) { throw CreateException(); }
		}
		
		public static void RequireNotNull(object value)
		{
			if (value == null) { throw CreateException(); }
		}

		public static void RequireNotEmpty(Array array)
		{
			if (array == null || array.Length == 0) { throw CreateException(); }
		}
		
		public static void RequireNotEmptyIfPresent(Array array)
		{
			if (array == null) { return; }
			RequireNotEmpty(array);
		}

		/// <summary>
		/// Rejects null, empty, leading or trailing whitespace, and any control character anywhere,
		/// so a tab or newline inside the text also fails.
		/// </summary>
		public static void RequireSafeText(string text)
		{
			if (text == null || text.Length == 0) { throw CreateException(); }
			if (Char.IsWhiteSpace(text[0]) || Char.IsWhiteSpace(text[text.Length - 1])) { throw CreateException(); }
			foreach (char ch in text)
			{
				if (Char.IsControl(ch)) { throw CreateException(); }
			}
		}

		/// <summary>
		/// Unlike RequireSafeText, control characters that count as whitespace, such as tab and
		/// newline, pass; other control characters still throw.
		/// </summary>
		public static void RequireNoControlChars(string text)
		{
			if (text == null || text.Length == 0) { throw CreateException(); }
			foreach (char ch in text)
			{
				if (Char.IsControl(ch) && !Char.IsWhiteSpace(ch)) { throw CreateException(); }
			}
		}
		
		public static void RequireSafeTextIfPresent(string text)
		{
			if (text == null) { return; }
			RequireSafeText(text);
		}

		/// <summary>
		/// The list must parse to at least one item and format back to exactly the same string, so
		/// only the canonical spelling is accepted; each item must then pass RequireSafeText.
		/// </summary>
		public static void RequireRoundTripList(string list)
		{
			if (list == null) { throw CreateException(); }
			string[] items = RalviRio.EscapedList.Parse(list);
			if (items == null || items.Length == 0) { throw CreateException(); }
			if (RalviRio.EscapedList.Format(items) != list) { throw CreateException(); }
			foreach (string item in items)
			{
				RequireSafeText(item);
			}
		}

		public static void RequireRoundTripListIfPresent(string list)
		{
			if (list == null) { return; }
			RequireRoundTripList(list);
		}
		
		/// <summary>
		/// A segment must be safe text containing neither kind of slash and already lowercase in
		/// the invariant culture, so "Inbox" or "a/b" throws.
		/// </summary>
		public static void RequireLowerCaseSegment(string segment)
		{
			RequireSafeText(segment);
			if (segment.IndexOfAny(new char[] { '\\', '/' }) != -1) { throw CreateException(); }
			if (segment != segment.ToLowerInvariant()) { throw CreateException(); }
		}

		public static void RequireLowerCaseSegmentIfPresent(string segment)
		{
			if (segment == null) { return; }
			RequireLowerCaseSegment(segment);
		}

		/// <summary>
		/// The basic text check runs before the folder-name check, so null or empty input throws
		/// this guard's exception first.
		/// </summary>
		public static void RequireValidFolderName(string folderName)
		{
			RequireSafeText(folderName);
			PathUtils.Validator.ValidateFolderName(folderName);
		}
		
		public static void RequireValidFolderNameIfPresent(string folderName)
		{
			if (folderName == null) { return; }
			RequireValidFolderName(folderName);
		}

		public static void RequireValidMailboxName(string mailboxName)
		{
			RequireSafeText(mailboxName);
			PathUtils.Validator.ValidateMailboxName(mailboxName);
		}

		public static void RequireValidMailboxNameIfPresent(string mailboxName)
		{
			if (mailboxName == null) { return; }
			RequireValidMailboxName(mailboxName);
		}

		/// <summary>
		/// Throws when T is not an enum or when the value equals none of its declared members, such
		/// as an integer cast to the enum with no named member.
		/// </summary>
		public static void RequireDefinedEnumValue<T> (T value) where T : struct
		{
			if (!typeof(T).IsEnum)       { throw CreateException(); }
        	foreach (T definedValue in Enum.GetValues(typeof(T))) {
				if (value.Equals(definedValue)) { return; }
			}
			throw CreateException();
		}

		/// <summary>
		/// Trim removes surrounding whitespace, so a string made only of spaces counts as blank and
		/// throws.
		/// </summary>
		public static void RequireNonBlank(string text)
		{
			if (text == null) { throw CreateException(); }
			if (text.Trim().Length == 0) { throw CreateException(); }
		}

		public static void RequireNonBlankIfPresent(string text)
		{
			if (text == null) { return; }
			RequireNonBlank(text);
		}

		/// <summary>
		/// Only the three listed characters pass; any other character throws.
		/// </summary>
		public static void RequireKnownCode(char code)
		{
			switch (code)
			{
				case 'B':
				case 'E':
				case 'I':
					break;
				default:
        			throw CreateException();
			}
		}
	}
}
