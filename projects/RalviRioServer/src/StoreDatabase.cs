/*
 * Maps byte sizes onto ordered bucket terms for a Lucene "size" field and builds size range
 * queries over those buckets. Splits free text into lowercase search terms, with extra sub-terms
 * for words joined by punctuation. Also rewrites one stored profile property during a schema
 * upgrade in the Firebird database, sets up the database layer and Lucene's clause limit, and
 * holds a lock file that records who owns it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using RalviRio.Storage;

internal static class SizeQuery
{
	public static System.String ToString(System.Int64 size)
	{
		return size.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public static System.Int64 FromString(System.String str)
	{
		return System.Int64.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
	}



	/// <summary>
	/// Needs at least one bound and throws InvalidOperationException when both are null. Bounds are
	/// inclusive on bucket text, so a whole bucket matches: minSize 250000 gives "b02", which also
	/// matches a 204800-byte document.
	/// </summary>
	public static Lucene.Net.Search.Query ToQuery(System.Nullable<System.Int64> minSize, System.Nullable<System.Int64> maxSize)
	{
		if (minSize.HasValue && maxSize.HasValue) {
			return TermRangeQuery.NewStringRange("size", ToQueryText(minSize.Value), ToQueryText(maxSize.Value), true, true);
		} else if (minSize.HasValue) {
			// The range clause is joined by explicit clauses for each higher letter bucket, and
			// MinimumNumberShouldMatch = 1 lets any one of them match. For example, minSize 2000
			// gives "b00", so the range from "b00", prefix "c" and term "d" are OR'ed.
			BooleanQuery ret = new BooleanQuery();
			System.String queryText = ToQueryText(minSize.Value);
			ret.Add(TermRangeQuery.NewStringRange("size", queryText, null, true, true), Occur.SHOULD);
			char first = queryText[0];
			if (first == 'a') {
				ret.Add(new PrefixQuery(new Term("size", "b")), Occur.SHOULD);
			}
			if (first == 'a' || first == 'b') {
				ret.Add(new PrefixQuery(new Term("size", "c")), Occur.SHOULD);
			}
			if (first == 'a' || first == 'b' || first == 'c') {
				ret.Add(new TermQuery(new Term("size", "d")), Occur.SHOULD);
			}
			ret.MinimumNumberShouldMatch = 1;
			return ret;
		} else if (maxSize.HasValue) {
			// Mirrors the minSize case downward: maxSize 5 MB gives "c0005", so the range up to
			// "c0005" is OR'ed with term "a" and prefix "b".
			BooleanQuery ret = new BooleanQuery();
			System.String queryText = ToQueryText(maxSize.Value);
			ret.Add(TermRangeQuery.NewStringRange("size", null, queryText, true, true), Occur.SHOULD);
			char first = queryText[0];
			if (first == 'b' || first == 'c' || first == 'd') {
				ret.Add(new TermQuery(new Term("size", "a")), Occur.SHOULD);
			}
			if (first == 'c' || first == 'd') {
				ret.Add(new PrefixQuery(new Term("size", "b")), Occur.SHOULD);
			}
			if (first == 'd') {
				ret.Add(new PrefixQuery(new Term("size", "c")), Occur.SHOULD);
			}
			ret.MinimumNumberShouldMatch = 1;
			return ret;
		} else {
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Fixed-width digits keep lexicographic order equal to numeric order within a letter, and the
	/// letters order the tiers: "a" &lt; "b00".."b10" &lt; "c0001".."c1023" &lt; "d".
	/// </summary>
	public static System.String ToQueryText(System.Int64 size)
	{
		const System.Int64 _1kb = 1024;
		const System.Int64 _1mb = _1kb * 1024;
		const System.Int64 _1gb = _1mb * 1024;
		if (size < _1kb) {
			return "a";
		} else if (size < _1mb) {
			// For example, 250000 bytes / 1024 = 244 KB, and 244 / 100 = 2, giving "b02". The
			// largest value here is 1023 KB, which gives "b10".
			return "b" + (size / _1kb /*1024 bytes per KB*/ / 100 /*100 KB buckets*/).ToString().PadLeft(2, '0');
		} else if (size < _1gb) {
			// For example, 5242880 bytes / 1048576 = 5, giving "c0005".
			return "c" + (size / _1mb).ToString().PadLeft(4, '0');
		} else {
			return "d";
		}
	}

	public class SizeAnalyzer : Lucene.Net.Analysis.Analyzer
	{
		protected override TokenStreamComponents CreateComponents(System.String fieldName, System.IO.TextReader reader)
		{
			return new TokenStreamComponents(new SizeTokenStream(reader));
		}

		internal sealed class SizeTokenStream : Lucene.Net.Analysis.Tokenizer
		{
			internal SizeTokenStream(System.IO.TextReader reader) : base(reader)
			{
				this.termAttribute = AddAttribute<ICharTermAttribute>();
			}
			private string value;
			private bool isread;
			private readonly ICharTermAttribute termAttribute;
			public override void Reset()
			{
				base.Reset();
				// The whole field text must be an invariant-culture Int64, or Int64.Parse throws.
				// The text is converted to its bucket once per Reset.
				this.value = ToQueryText(FromString(m_input.ReadToEnd()));
				this.isread = false;
			}
			public override bool IncrementToken()
			{
				return LuceneTokenAdapter.IncrementToken(this, termAttribute, Next());
			}
			/// <summary>
			/// Yields the single bucket token once, then null until the next Reset re-arms isread.
			/// </summary>
			public Token Next()
			{
				if (isread) {
					return null;
				}
				isread = true;
				return new Token(value, 0, value.Length - 1);
			}

		}

	}
}

internal sealed class SearchAnalyzer : Analyzer
{
	protected override TokenStreamComponents CreateComponents(System.String fieldName, System.IO.TextReader reader)
	{
		return new TokenStreamComponents(new SearchTokenizer(reader));
	}
}

internal sealed class SearchTokenizer : Tokenizer
{
	private char[] charBuffer;
	private int charPos;
	private int charLen;
	private Queue<System.String> tokenqueue;
	private Token tokenObj;
	/// <summary>
	/// A token containing any of these characters is also split on them into sub-terms.
	/// </summary>
	private static char[] addtlTokenSeparators = { ',', '.', ';', '-', '_', '@', '\\', '/', '\0' };
	private System.Text.StringBuilder sb;
	private const int maxTermLength = 255;
	private readonly ICharTermAttribute termAttribute;
	public SearchTokenizer(System.IO.TextReader input) : base(input)
	{
		termAttribute = AddAttribute<ICharTermAttribute>();
		charBuffer = new char[4096];
		charLen = 0;
		// Starting at -1 makes the first increment in Next reach charLen (0) and trigger the first
		// read.
		charPos = -1;
		tokenqueue = new Queue<System.String>();
		tokenObj = new Token(System.String.Empty, 0, 0);
		sb = new System.Text.StringBuilder();
	}

	public override void Reset()
	{
		// Clearing the queue and buffer state makes the next Next read fresh input instead of
		// leftover text from the previous field.
		base.Reset();
		charLen = 0;
		charPos = -1;
		tokenqueue.Clear();
	}

	public override bool IncrementToken()
	{
		return LuceneTokenAdapter.IncrementToken(this, termAttribute, Next());
	}

	/// <summary>
	/// Queued sub-terms are returned before any new input is read. tokenObj is reused on every
	/// call, so its text is valid only until the next call.
	/// </summary>
	public Token Next()
	{
		if (tokenqueue.Count > 0) {
			tokenObj.SetEmpty().Append(tokenqueue.Dequeue());
			return tokenObj;
		} else {
			while (true) {
				charPos++;
				if (charPos >= charLen) {
					charLen = m_input.Read(charBuffer, 0, charBuffer.Length);
					if (charLen == 0) {
						return null;
					}
					charPos = 0;
				}
				char c = charBuffer[charPos];
				// Characters that are not letters or digits are skipped until one starts a token.
				// The token then runs to the next whitespace and keeps any punctuation inside it.
				if (Char.IsLetterOrDigit(c)) {
					bool queueAddtlTokens = false;
					sb.Length = 0;
					sb.Append(c);
					while (true) {
						charPos++;
						if (charPos >= charLen) {
							charLen = m_input.Read(charBuffer, 0, charBuffer.Length);
							if (charLen == 0) {
								// At end of input, the partly built token is returned at once; the
								// following call reads 0 again and returns null.
								tokenObj.SetEmpty().Append(CreateToken(sb.ToString(), queueAddtlTokens));
								return tokenObj;
							}
							charPos = 0;
						}
						c = charBuffer[charPos];
						if (Char.IsWhiteSpace(c)) {
							break;
						}
						sb.Append(c);
						if (Array.IndexOf(addtlTokenSeparators, c) != -1) {
							queueAddtlTokens = true;
						}
					}
					System.String str = CreateToken(sb.ToString(), queueAddtlTokens);
					if (str != null) {
						tokenObj.SetEmpty().Append(str);
						return tokenObj;
					}
					// Otherwise we have an empty token, continue
				}
			}
		}
	}

	private System.String CreateToken(System.String str, bool queueAddtlTokens)
	{
		int i = -1;
		for (int j = str.Length - 1; j >= 0; j--) {
			if (Char.IsLetterOrDigit(str[j])) {
				i = j;
				break;
			}
		}
		if (i == -1) {
			return null;
		}
		str = str.Substring(0, i + 1).ToLowerInvariant();
		if (queueAddtlTokens) {
			System.String[] tokens = str.Split(addtlTokenSeparators, StringSplitOptions.RemoveEmptyEntries);
			// A split with only one part would repeat the whole term, so nothing is queued.
			if (tokens.Length > 1) {
				foreach (System.String s in tokens) {
					if (s.Length > maxTermLength) {
						tokenqueue.Enqueue(s.Substring(0, maxTermLength));
					} else {
						tokenqueue.Enqueue(s);
					}
				}
			}
		}
		if (str.Length > maxTermLength) {
			str = str.Substring(0, maxTermLength);
		}
		return str;
	}
}

internal sealed class SchemaUpgrader
{
	public const System.String SqlScriptsNamespace = "RalviRio.Storage.SQL";

	internal static void BeforeCommit(FirebirdEmbeddedDatabase db, DatabaseTransaction tx, object obj, System.String upgradingVersion)
	{
		// Only the exact version string "M38" triggers work here.
		if (upgradingVersion == "M38") {
			UpgradeM38(db);
		}
	}

	internal static void AfterCommit(FirebirdEmbeddedDatabase db, System.String upgradingVersion)
	{
	}

	internal static void UpgradeM38(FirebirdEmbeddedDatabase db)
	{
		Logger.Info("Upgrading M38 database. Transforming DeleteAfterImport to DeleteCondition property in journal and multidrop profiles...");
		using (var tx = db.CreateTransaction(true)) {
			// Rows are collected first, so the reader is closed before the update commands run on
			// the same transaction.
			List<(int ProfileID, RecoveryProperties Connector)> profiles = new List<(int, RecoveryProperties)>();
			using (var cmd = db.CreateCommand(tx)) {
				cmd.CommandText = "SELECT ProfileID, Properties FROM Profile WHERE Connector IN ('Exchange Journal','FSMultidrop','NoSpamProxy','Gateway','Multidrop')";

				using (var reader = cmd.ExecuteReader()) {
					while (reader.Read()) {
						var json = reader.IsDBNull(1) ? null : reader.GetString(1);
						// Profiles with NULL Properties are skipped.
						if (json != null) {
							profiles.Add((reader.GetInt32(0), RecoveryProperties.Deserialize(json)));
						}
					}
				}
			}

			foreach (var (ProfileID, Connector) in profiles) {
				int? deleteAfterImport = Connector.ReadInt32("deleteAfterImport");
				// Profiles without the key are left unwritten. A value of 1 becomes
				// "after-import"; any other value clears the condition, and the old key is set to
				// null.
				if (deleteAfterImport.HasValue) {
					Connector["deleteAfterImport"] = null;
					Connector["deleteCondition"] = deleteAfterImport == 1 ? "after-import" : null;

					using (var cmd = db.CreateCommand(tx)) {
						cmd.CommandText = "UPDATE Profile SET Properties = @Properties WHERE ProfileID = @ProfileID";
						cmd.Parameters.AddWithValue("@ProfileID", ProfileID);
						cmd.Parameters.AddWithValue("@Properties", Connector.Serialize());
						cmd.ExecuteNonQuery();
					}
				}
			}

			// All updates are committed together in this one commit.
			tx.Commit();
		}
	}
}

internal static class ComponentInitializer
{
	/// <summary>
	///   Inits the Store DB classes.
	/// </summary>
	public static void Initialize()
	{
		ExceptionFormatter.Register(new ExceptionFormatter.ExceptionHandler2(FirebirdErrorMapper.AnalyzeFbException));

		FirebirdEmbeddedDatabase.Initialize();

		// The property is static, so this limit applies to every BooleanQuery in the process.
		BooleanQuery.MaxClauseCount = 4096;
	}
}

internal sealed class LockFile : IDisposable
{
	private String path;
	private String lockedObject;
	private String lockingObject;
	private System.IO.FileStream fileStream = null;

	/// <summary>
	/// The constructor takes no lock; Acquire must be called, and Release or Dispose ends the lock.
	/// </summary>
	public LockFile(String path, String lockedObject, String lockingObject)
	{
		this.path = path;
		this.lockedObject = lockedObject;
		this.lockingObject = lockingObject;
	}

	public void Acquire()
	{
		// Calling Acquire while already holding the lock does nothing.
		if (fileStream == null) {
			try {
				// First delete the lockfile.
				System.IO.File.Delete(path);

				// We use FileShare.Read here exclusively for designed for a multiple concurrent reader lock scenario.
				fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read, 256, System.IO.FileOptions.None);

				// The writer is flushed but not disposed, because disposing it would close
				// fileStream and end the lock. The flush makes the owner name readable through the
				// shared-read handle.
				var writer = new System.IO.StreamWriter(fileStream, System.Text.Encoding.UTF8);
				writer.Write(lockingObject);
				writer.Flush();
			} catch (System.IO.IOException ex) when (System.Runtime.InteropServices.Marshal.GetHRForException(ex) == -2147024864) {
				throw new ApplicationException(SR.FSLockAcquireFailed(lockedObject, SafeGetActualLockingObject()), ex);
			}
		}
	}

	/// <summary>
	/// Opens the file with broad sharing so the owner's open handle does not block the read. Any
	/// failure or empty content gives the unknown-owner text.
	/// </summary>
	private String SafeGetActualLockingObject()
	{
		try {
			using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete)) {
				using (var sr = new System.IO.StreamReader(stream)) {
					var value = sr.ReadToEnd().Trim();
					if (String.IsNullOrEmpty(value)) {
						return SR.FSLockLockingObjectUnknown;
					} else {
						return value;
					}
				}
			}
		} catch {
			return SR.FSLockLockingObjectUnknown;
		}
	}

	public void Release()
	{
		if (fileStream != null) {
			// The stream is closed before the file is deleted, and clearing the field lets a later
			// Acquire run again.
			fileStream.Close();
			fileStream = null;
			System.IO.File.Delete(path);
			Logger.Info("Lockfile $ deleted.", path);
		}
	}

	public void Dispose()
	{
		Release();
	}
}
