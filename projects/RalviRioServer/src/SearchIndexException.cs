/*
 * Wraps a search-index failure and adds two flags that callers can act on: whether the index
 * should be rebuilt and whether the query was too complex. Create sorts the inner exception by
 * type. Too many Lucene boolean clauses sets the complexity flag. A user error replaces the
 * message with the formatted inner one. A timeout appends the formatted inner exception. An I/O
 * error or any other exception appends the corrupt-index text and sets the rebuild flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lucene.Net.Search;
using RalviRio.Storage;

sealed class SearchIndexException : Exception
{
    /// <summary>
    /// This public constructor always sets SearchTooComplex to false; only Create can produce an
    /// exception with that flag set.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public SearchIndexException(string message, Exception innerException, bool needsRebuild)
        : this(message, innerException, needsRebuild, false)
    {
    }

    protected SearchIndexException(string message, Exception innerException, bool needsRebuild, bool searchTooComplex)
        : base(message, innerException)
    {
        this.needsRebuild = needsRebuild;
        this.searchTooComplex = searchTooComplex;
    }

    readonly bool needsRebuild;

    public bool NeedsRebuild
    {
        get { return this.needsRebuild; }
    }

    readonly bool searchTooComplex;

    public bool SearchTooComplex
    {
        get { return this.searchTooComplex; }
    }

    public static SearchIndexException Create(string message, Exception innerException)
    {
        bool needsRebuild = false;
        bool searchTooComplex = false;

        if (innerException is BooleanQuery.TooManyClausesException)
        {
            message = message + " " + SR.SearchIndexPubReadTooManyClausesError;
            searchTooComplex = true;
        }
        else if (innerException is RalviRio.Common.Interfaces.UserErrorException)
        {
            // Unlike the other branches, this replaces the caller's message instead of appending
            // to it, and it sets neither flag.
            message = ExceptionFormatter.Format(innerException);
        }
        else if (ExceptionFormatter.IsTimeoutException(innerException))
        {
            message = message + " " + ExceptionFormatter.Format(innerException);
        }
        else if (innerException is System.IO.IOException)
        {
            message = message + " " + SR.SearchIndexPubReadCorruptError;
            needsRebuild = true;
        }
        else
        {
            message = message + " " + SR.SearchIndexPubReadCorruptError;
            needsRebuild = true;
        }

        return new SearchIndexException(message, innerException, needsRebuild, searchTooComplex);
    }
}
