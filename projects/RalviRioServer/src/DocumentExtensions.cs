/*
 * Extension helpers read a Lucene document's "documenttype" field and map it to SortDateSource,
 * treating a missing field as a message. The type is stored as the enum's integer written as
 * decimal text: ToIndexString writes it that way and GetDocumentType parses it back.
 */
using System;
using System.Linq;
using Lucene.Net.Documents;
using Lucene.Net.Index;

internal static class DocumentExtensions
{
	internal static bool IsMessageDocument(this Document doc)
	{
		return doc.GetDocumentType() == SortDateSource.Message;
	}

	internal static SortDateSource GetDocumentType(this Document doc)
	{
		string value;
		// A missing field or a null value falls back to Message, so documents without the field
		// count as messages.
		if (!doc.TryGet("documenttype", out value) || value == null)
		{
			return SortDateSource.Message;
		}
		int documentType;
		if (!int.TryParse(value, out documentType))
		{
			throw new Exception("Invalid Lucene document type");
		}
		// A number that parses but is not a defined enum value is rejected rather than cast.
		if (!Enum.IsDefined(typeof(SortDateSource), documentType))
		{
			throw new Exception("Invalid Lucene document type");
		}
		return (SortDateSource)documentType;
	}

	internal static bool TryGet(this Document doc, string fieldName, out string fieldValue)
	{
		if (doc.FieldExists(fieldName))
		{
			fieldValue = doc.Get(fieldName);
			return true;
		}
		fieldValue = null;
		return false;
	}

	internal static bool FieldExists(this Document doc, string fieldName)
	{
		// Scans every field for an exact name match; a present field counts even if its value is
		// empty.
		return Enumerable.Any<IIndexableField>(Enumerable.Cast<IIndexableField>(doc.Fields), f => f.Name == fieldName);
	}

	internal static string ToIndexString(this SortDateSource documentType)
	{
		return ((int)documentType).ToString();
	}
}
