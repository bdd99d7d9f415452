/*
 * Provides two fixed marker objects for the opening and closing parentheses; the private
 * constructor means no other instances exist, and ToString returns the bracket text.
 */
#region Using directives


#endregion

namespace Rebex.Net
{
	internal class ImapSpecialString
	{
		public static readonly ImapSpecialString LeftBracket = new ImapSpecialString("(");
		public static readonly ImapSpecialString RightBracket = new ImapSpecialString(")");

		private readonly string _value;

		private ImapSpecialString(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}
	}
}
