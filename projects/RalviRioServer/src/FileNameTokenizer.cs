/*
 * Turns '|'-separated file names into search terms. Reset reads the whole input, lowercases it and
 * queues all terms at once. IncrementToken then passes one queued term per call through Next,
 * which returns null once the queue is empty. Each name yields itself, the pieces of the name
 * before its extension, and the extension without dots.
 */
using RalviRio;
using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;

internal sealed class FileNameTokenizer : Tokenizer
{
    private static char[] addtlTokenSeparators = new char[] { ' ', '.', '-', '_' };

    private Queue<Token> tokenqueue;

    private const int maxTermLength = 255;

    private readonly ICharTermAttribute termAttribute;

    public FileNameTokenizer(TextReader input)
        : base(input)
    {
        tokenqueue = new Queue<Token>();
        termAttribute = AddAttribute<ICharTermAttribute>();
    }

    public override void Reset()
    {
        base.Reset();
        tokenqueue.Clear();

        foreach (var s in m_input.ReadToEnd().ToLowerInvariant().Split(new char[] { '|' }))
        {
            var extension = FileNameHelper.SafeGetExtension(s);
            tokenqueue.Enqueue(CreateToken(s));

            // Example: if "q1-report.pdf" gets ".pdf" as its extension, the queue holds
            // "q1-report.pdf", "q1", "report" and "pdf", in that order.
            foreach (var ss in s.Substring(0, s.Length - extension.Length).Split(addtlTokenSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                // Keeps a name like "readme", which has no separator and no extension, from being
                // queued twice.
                if (ss != s)
                {
                    tokenqueue.Enqueue(CreateToken(ss));
                }
            }

            if (extension.Length > 1)
            {
                tokenqueue.Enqueue(CreateToken(extension.TrimStart(new char[] { '.' })));
            }
        }
    }

    public override bool IncrementToken()
    {
        return LuceneTokenAdapter.IncrementToken(this, termAttribute, Next());
    }

    public Token Next()
    {
        if (tokenqueue.Count == 0)
        {
            return null;
        }
        else
        {
            return tokenqueue.Dequeue();
        }
    }

    public Token CreateToken(string str)
    {
        if (str.Length > maxTermLength)
        {
            // Terms over 255 characters keep their first 255, and every token has start and end
            // offsets of 0.
            str = str.Substring(0, maxTermLength);
        }
        return new Token(str, 0, 0);
    }
}
