using Lucene.Net.Analysis;
using System.IO;

internal sealed class AttachmentNameAnalyzer : Analyzer
{
    public override TokenStream TokenStream(string fieldName, System.IO.TextReader reader)
    {
        return new FileNameTokenizer(reader);
    }
}
