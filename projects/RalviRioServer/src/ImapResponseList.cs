/*
 * Parses one IMAP list from a ResponseParser into a tree of nodes. Atoms and quoted strings become
 * strings, the atom NIL becomes null, literals become byte arrays taken from blobs, and sub-lists
 * become nested ImapResponseList objects. With group set, the parser must be on '(' and the
 * constructor returns after the matching ')'. Without it, parsing runs to the end of the input.
 * The accessors turn nodes into text using the encoding given at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

internal sealed class ImapResponseList
{
    /// <summary>
    /// Each element is a string, null, a byte[] or a nested ImapResponseList.
    /// </summary>
    private readonly ArrayList _nodes;

    private readonly Encoding _encoding;

    public int Count => _nodes.Count;

    public object GetNode(int n) => _nodes[n];

    /// <summary>
    /// Returns null for NIL nodes and for nested lists, because ToString recognises only strings
    /// and byte arrays.
    /// </summary>
    public string GetStringNode(int n) => ToString(_nodes[n], _encoding);

    public string GetStringNode(int n, bool decode)
    {
        string value = GetStringNode(n);

        if (decode && value != null)
        {
            // Decodes MIME encoded words in header text. Null values skip this step.
            value = Rebex.Mime.MimeHeader.DecodeMimeHeader(value);
        }

        return value;
    }

    public void RemoveRange(int index, int count)
    {
        _nodes.RemoveRange(index, count);
    }

    /// <summary>
    /// Returns -1 whenever the node is not a boxed int.
    /// </summary>
    public int GetLengthNode(int n)
    {
        if (_nodes[n] is int)
        {
            return (int)_nodes[n];
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Strings come back unchanged and byte arrays are decoded with the given encoding. Anything
    /// else gives null.
    /// </summary>
    public static string ToString(Object node, Encoding encoding)
    {
        string str = node as string;
        if (str != null)
        {
            return str;
        }

        byte[] data = node as byte[];
        if (data != null)
        {
            return encoding.GetString(data, 0, data.Length);
        }

        return null;
    }

    public ImapResponseList(ResponseParser parser, List<byte[]> blobs, bool group, System.Text.Encoding encoding)
    {
        if (group)
        {
            // A grouped list must start at '('. Otherwise the response is rejected as unparsable.
            if (parser.Current != '(')
            {
                throw new Rebex.Net.ImapException(ImapMessages.ResponseUnparsable, Rebex.Net.ImapExceptionStatus.ServerError);
            }
            parser.Next();
        }

        parser.SkipSpaces();
        _nodes = new ArrayList();
        _encoding = encoding;
        while (!parser.EOF)
        {
            string str;
            switch (parser.Current)
            {
                case ')':
                    // A ')' at the top level has no matching '(', so it is an error.
                    if (!group)
                    {
                        throw new Rebex.Net.ImapException(ImapMessages.ResponseUnparsable, Rebex.Net.ImapExceptionStatus.ServerError);
                    }
                    parser.Next();
                    return;
                case '(':
                    // The recursive call consumes everything up to and including its own ')', so
                    // this loop resumes after the sub-list.
                    ImapResponseList list = new ImapResponseList(parser, blobs, true, _encoding);
                    _nodes.Add(list);
                    break;
                case '{':
                    // The number inside the braces is used as an index into blobs, so "{2}" adds
                    // blobs[2].
                    int blobIndex = parser.ReadLiteral();
                    byte[] bytes = blobs[blobIndex];
                    _nodes.Add(bytes);
                    break;
                case '"':
                    str = parser.ReadQuotedString();
                    _nodes.Add(str);
                    break;
                default:
                    str = parser.ReadAtomString();
                    // The comparison is case-sensitive, so only the upper-case atom NIL becomes
                    // null and "nil" stays a string.
                    if (string.Compare(str, "NIL") == 0)
                    {
                        _nodes.Add(null);
                    }
                    else
                    {
                        _nodes.Add(str);
                    }
                    break;
            }
            parser.SkipSpaces();
        }

        // Running out of input inside a group means its ')' never came.
        if (group)
        {
            throw new Rebex.Net.ImapException(ImapMessages.ResponseUnparsable, Rebex.Net.ImapExceptionStatus.ServerError);
        }
    }

    /// <summary>
    /// Joins the nodes with single spaces and wraps sub-lists in parentheses. For example, nodes A
    /// and the list (B C) give "A (B C)". A null node adds no text, so [A, null] gives "A " with a
    /// trailing space.
    /// </summary>
    public override string ToString()
    {
        if (_nodes.Count == 0)
        {
            return "";
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < Count; i++)
        {
            object node = GetNode(i);
            ImapResponseList list = node as ImapResponseList;
            if (list != null)
            {
                sb.Append('(');
                sb.Append(list.ToString());
                sb.Append(')');
            }
            else
            {
                sb.Append(ToString(node, _encoding));
            }
            sb.Append(' ');
        }

        // Drops the separator left after the last node. Count is at least one here, so the builder
        // is never empty.
        sb.Remove(sb.Length - 1, 1);

        return sb.ToString();
    }
}
