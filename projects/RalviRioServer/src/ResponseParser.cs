/*
 * A cursor-based tokenizer over one response string, used by ImapResponseList. Current reads the
 * character at _pos with no bounds check, so callers test EOF first. Each Read method starts at
 * _pos and leaves _pos just past what it consumed. Malformed input throws ImapException with the
 * ServerError status.
 */
using System;
using System.Text;

internal sealed class ResponseParser
{
    private readonly string _source;
    private int _pos;

    public ResponseParser(string source)
    {
        _source = source;
    }

    public char Current => _source[_pos];


    public void Next()
    {
        if (EOF)
        {
            throw new Rebex.Net.ImapException("Unable to parse server response.", Rebex.Net.ImapExceptionStatus.ServerError);
        }
        _pos++;
    }

    /// <summary>
    /// Expects _pos on the opening quote. A backslash takes the next character literally, so "a\"b"
    /// yields a"b, and _pos ends after the closing quote.
    /// </summary>
    public string ReadQuotedString()
    {
        int i = _pos + 1;
        StringBuilder sb = new StringBuilder();

        for (; ; )
        {
            if (i >= _source.Length)
            {
                throw new Rebex.Net.ImapException("Unable to parse server response.", Rebex.Net.ImapExceptionStatus.ServerError);
            }

            char c = _source[i];
            switch (c)
            {
                case '"':
                    _pos = i + 1;
                    return sb.ToString();

                case '\\':
                    if (_source.Length <= i + 1)
                    {
                        throw new Rebex.Net.ImapException("Unable to parse server response.", Rebex.Net.ImapExceptionStatus.ServerError);
                    }
                    sb.Append(_source[i + 1]);
                    i++;
                    break;

                default:
                    sb.Append(_source[i]);
                    break;
            }

            i++;
        }
    }

    /// <summary>
    /// Returns -1 when no digits are present or the value does not fit, because ToInt32 is given -1
    /// as its default.
    /// </summary>
    private int ReadInt31()
    {
        int i = _pos;
        while ((i < _source.Length) && (Char.IsNumber(_source, i)))
        {
            i++;
        }
        int number = ImapUtility.ToInt32(_source.Substring(_pos, i - _pos), -1);
        _pos = i;
        return number;
    }

    public bool EOF => _pos >= _source.Length;

    public void SkipSpaces()
    {
        while (_pos < _source.Length && _source[_pos] == ' ')
        {
            _pos++;
        }
    }

    /// <summary>
    /// Expects _pos on '{'. For example, "{12}" returns 12 with _pos after '}', while "{}" and
    /// "{x}" throw.
    /// </summary>
    public int ReadLiteral()
    {
        _pos++;
        if (_pos >= _source.Length)
        {
            throw new Rebex.Net.ImapException("Unable to parse server response.", Rebex.Net.ImapExceptionStatus.ServerError);
        }

        int length = ReadInt31();

        if (_pos >= _source.Length)
        {
            throw new Rebex.Net.ImapException("Unable to parse server response.", Rebex.Net.ImapExceptionStatus.ServerError);
        }
        if (_source[_pos] != '}')
        {
            throw new Rebex.Net.ImapException("Unable to parse server response.", Rebex.Net.ImapExceptionStatus.ServerError);
        }
        _pos++;

        if (length < 0)
        {
            throw new Rebex.Net.ImapException("Unable to parse server response.", Rebex.Net.ImapExceptionStatus.ServerError);
        }
        return length;
    }

    /// <summary>
    /// An atom ends at a space, '(', ')' or '{'. After a "[HEADER.FIELDS" or "[HEADER.FIELDS.NOT"
    /// atom, the text through the next ']' is appended. So "BODY[HEADER.FIELDS (FROM TO)]" stays a
    /// single token instead of splitting at the space.
    /// </summary>
    public string ReadAtomString()
    {
        int end = _source.IndexOfAny(new char[] { ' ', ')', '{', '(' }, _pos);
        if (end < 0)
        {
            end = _source.Length;
        }
        string str = _source.Substring(_pos, end - _pos);
        _pos = end;

        if (str.EndsWith("[HEADER.FIELDS", StringComparison.InvariantCultureIgnoreCase) ||
            str.EndsWith("[HEADER.FIELDS.NOT", StringComparison.InvariantCultureIgnoreCase))
        {
            end = _source.IndexOf(']', _pos);
            // When no ']' follows, IndexOf returns -1 and the atom is kept as it was read.
            if (end > 0)
            {
                end++;
                string arg = _source.Substring(_pos, end - _pos);
                _pos = end;
                str += arg;
            }
        }
        return str;
    }
}
