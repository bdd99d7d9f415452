/*
 * Lucene analyzer whose token stream is a FileNameTokenizer over the field's reader, with no
 * further filters.
 */
using Lucene.Net.Analysis;
using System.IO;

internal sealed class AttachmentNameAnalyzer : Analyzer
{
    protected override TokenStreamComponents CreateComponents(string fieldName, System.IO.TextReader reader)
    {
        return new TokenStreamComponents(new FileNameTokenizer(reader));
    }
}
