/*
 * Stores message headers as name-to-value pairs and converts them to and from a line-based text
 * form and a binary form. Values set through the indexer pass through DelimitedText.Normalize, and
 * a value that normalizes to null removes the header. The text parser joins indented continuation
 * lines to the header before them. The binary form writes a tag, a count and name/value pairs,
 * which Deserialize(BinaryReader) reads back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using App.Ranges;
using PathUtils;

namespace RalviRio
{
	public class HeaderCollection : HeaderCollectionBase
	{
		public HeaderCollection()
		{
		}

		public void ClearAll()
		{
			_headers.Clear();
		}

		public override string this[string name]
		{
			get
			{
				string value;
				_headers.TryGetValue(name, out value);
				return DelimitedText.Normalize(value);
			}
			set
			{
				// Names are matched with the dictionary's default case-sensitive comparer.
				value = DelimitedText.Normalize(value);
				if (value != null)
					_headers[name] = value;
				else
					_headers.Remove(name);
			}
		}

		public IEnumerable<string> Names
		{
			get
			{
				return _headers.Keys;
			}
		}

		public int Count
		{
			get
			{
				return _headers.Count;
			}
		}

		public override string ToString()
		{
			return Serialize();
		}

		/// <summary>
		/// Blank lines are skipped. A line not starting with a tab or space commits the pending
		/// header and starts a new one. An indented line is appended, minus its first character, to
		/// the pending value. Example: "Subject: Hi" gives name Subject and value Hi. A line
		/// without a colon leaves no pending name, so its continuation lines are dropped, and a
		/// repeated name keeps the last value.
		/// </summary>
		public static HeaderCollection Deserialize(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			HeaderCollection headers = new HeaderCollection();
			StringReader reader = new StringReader(text);
			string name = null;
			string value = null;
			string line;

			while ((line = reader.ReadLine()) != null)
			{
				if (line.Length == 0)
					continue;

				if (line[0] != '\t' && line[0] != ' ')
				{
					if (name != null)
						headers[name] = value;

					name = null;
					value = null;

					int pos = line.IndexOf(':');
					if (pos != -1)
					{
						name = line.Substring(0, pos).Trim();
						value = line.Substring(pos + 1);
						if (value.Length != 0 && value[0] == ' ')
							value = value.Substring(1);
					}
				}
				else if (name != null)
				{
					value = value + "" + line.Substring(1);
				}
			}

			if (name != null)
				headers[name] = value;

			return headers;
		}

		public string Serialize()
		{
			StringBuilder sb = new StringBuilder();
			List<string> names = new List<string>(_headers.Keys);
			// Names are written in case-insensitive invariant order, so the output does not depend
			// on insertion order.
			names.Sort(CompareNames);

			foreach (string name in names)
			{
				string value = _headers[name];
				if (value == null)
					continue;

				StringReader reader = new StringReader(value);
				string line = reader.ReadLine();
				// An empty value yields no line, so its header is left out.
				if (line == null)
					continue;

				sb.AppendLine(name + "" + line);
				while ((line = reader.ReadLine()) != null)
					sb.AppendLine("" + line);
			}

			return sb.ToString();
		}

		public void Serialize(BinaryWriter writer)
		{
			RalviRioIO.WriteTag(writer, "");

			List<string> names = new List<string>(_headers.Keys);
			writer.Write(names.Count);
			for (int i = 0; i < names.Count; i++)
			{
				BinaryIO.WriteString(writer, names[i]);
				BinaryIO.WriteString(writer, _headers[names[i]]);
			}
		}

		public static HeaderCollection Deserialize(BinaryReader reader)
		{
			RalviRioIO.CheckTag(reader, "");

			HeaderCollection headers = new HeaderCollection();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string name = BinaryStrings.ReadString(reader);
				string value = BinaryStrings.ReadString(reader);
				// Stored directly, so values read here skip Normalize.
				headers._headers[name] = value;
			}

			return headers;
		}

		public HeaderCollection Clone()
		{
			return Deserialize(Serialize());
		}

		private static int CompareNames(string x, string y)
		{
			return string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		private Dictionary<string, string> _headers = new Dictionary<string, string>();
	}
}
