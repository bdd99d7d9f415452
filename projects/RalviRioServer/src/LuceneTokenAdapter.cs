using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Util;

/// <summary>
/// The server's tokenizers were written for Lucene 2.x (a Token from Next()); Lucene.Net 4.8 asks IncrementToken for
/// the next term through the term attribute. Each tokenizer's IncrementToken hands its Next() to this.
/// </summary>
internal static class LuceneTokenAdapter
{
	/// <summary>Puts the token's text into the term attribute; false (no more tokens) for null.</summary>
	public static bool IncrementToken(AttributeSource source, ICharTermAttribute termAttribute, Token token)
	{
		if (token == null)
		{
			return false;
		}
		source.ClearAttributes();
		termAttribute.SetEmpty().Append(token.ToString());
		return true;
	}
}
