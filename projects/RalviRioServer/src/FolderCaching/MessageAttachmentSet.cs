/*
 * Builds a disposable snapshot of one message for indexing. Create copies the address lists,
 * subject, attachment count and attachment names from an IMessageInfo, and pulls content out of
 * attachments whose extension is in a filter. MergeParts turns the address lists into deduplicated
 * PartKey arrays. For each matching attachment, the first entity part is written to a temporary
 * file, and a factory chosen by extension reads that file into ExtractedData. The instance owns
 * SourceEntry and every kept ExtractedItem, so Dispose must be called to release them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using App.Ranges;
using Logging;
using RalviRio.Core;
using MimeEntities;
using PathUtils;

namespace FolderCaching
{
	public class MessageAttachmentSet : IDisposable
	{
		private MessageAttachmentSet()
		{
		}

		/// <summary>
		/// Extension matching trims leading dots and lower-cases the result, so filter entries must
		/// be lower-case with no dot. For example, "Report.PDF" gives ".PDF", then "pdf", which
		/// matches only a filter entry "pdf". A null or empty filter skips extraction.
		/// </summary>
		static public MessageAttachmentSet Create(IMessageInfo message, string[] extensionFilter)
		{
			if (message == null)
				throw new ArgumentNullException("message");

			MessageAttachmentSet helper = new MessageAttachmentSet();
			// From and Sender addresses share one list, so a sender that is also in From appears
			// only once.
			helper._primaryParts = MergeParts(message.FromAddresses, message.SenderAddresses);
			helper._secondaryParts = MergeParts(message.ToAddresses);
			helper._inlineParts = MergeParts(message.CcAddresses);
			helper._relatedParts = MergeParts(message.BccAddresses);
			helper._subject = message.Subject;
			helper._order = message.NumberOfAttachments;
			helper._fileNames = FlattenAttachmentNames(message.Attachments);
			helper._sourceEntry = message.EmbeddedMessage();

			if (extensionFilter != null && extensionFilter.Length != 0 && message.Attachments != null)
			{
				foreach (AttachmentInfo entity in message.Attachments)
				{
					if (entity.FileName != null)
					{
						string ext = PathHelper.GetExtension(entity.FileName);
						if (ext != null)
						{
							ext = ext.TrimStart(new char[] { '.' }).ToLowerInvariant();
							if (ext != null && ext != string.Empty && Array.IndexOf(extensionFilter, ext) != -1)
							{
								ExtractedData extractor = ExtractAttachmentContent(entity);
								if (extractor != null)
								{
									// A result with no content is disposed at once and not kept.
									// ExtractedFiles is created only for the first kept item, so
									// it stays null when nothing is kept.
									if (extractor.Length > 0)
									{
										ExtractedItem holder = new ExtractedItem(entity.FileName, extractor);
										if (helper._extractedFiles == null)
										{
											helper._extractedFiles = new List<ExtractedItem>();
										}

										helper._extractedFiles.Add(holder);
									}
									else
									{
										extractor.Dispose();
									}
								}
							}
						}
					}	
				}
			}

			return helper;
		}

		/// <summary>
		/// Walks the lists in argument order and skips null ones. The first occurrence of each
		/// Address and DisplayName pair is kept as a fresh MimePartKey copy. Example: From {a@x
		/// "A"} and Sender {a@x "A", b@x "B"} give two keys. Each lookup scans the results so far,
		/// so cost grows with the square of the entry count. Returns null, not an empty array, when
		/// no entries are left.
		/// </summary>
		static internal PartKey[] MergeParts(params PartKey[][] partLists)
		{
			List<PartKey> results = new List<PartKey>();

			for (int i = 0; i < partLists.Length; i++)
			{
				if (partLists[i] == null)
					continue;

				foreach (PartKey part in partLists[i])
				{
					PartKey current = part;
					PartKey existing = results.Find(delegate(PartKey k)
					{
						return k.Address == current.Address && k.DisplayName == current.DisplayName;
					});

					if (existing == null)
					{
						MimePartKey key = new MimePartKey();
						key.Address = current.Address;
						key.DisplayName = current.DisplayName;
						results.Add(key);
					}
				}
			}

			if (results.Count == 0)
				return null;

			return results.ToArray();
		}

		/// <summary>
		/// Attachments with no file name are skipped, and null is returned instead of an empty
		/// array.
		/// </summary>
		static private string[] FlattenAttachmentNames(AttachmentInfo[] attachments)
		{
			List<string> results = new List<string>();

			if (attachments != null)
			{
				foreach (AttachmentInfo attachment in attachments)
				{
					if (attachment.FileName != null)
						results.Add(attachment.FileName);
				}
			}

			if (results.Count == 0)
				return null;

			return results.ToArray();
		}

		/// <summary>
		/// Returns null when the attachment has no parts, has no MimeEntityPart, or has an entity
		/// without content. It also returns null, after logging, when writing or extracting throws.
		/// </summary>
		static private ExtractedData ExtractAttachmentContent(AttachmentInfo entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			if (entity.Parts == null)
				return null;

			MimeEntityPart part = Array.Find(entity.Parts, IsEntityPart) as MimeEntityPart;
			if (part == null)
				return null;

			CacheEntry cacheEntry = part.Entity;
			if (cacheEntry == null || cacheEntry.Content == null)
				return null;

			try
			{
				// Here the extension keeps its dot, e.g. ".pdf", both in the temporary file name
				// and in the factory lookup, unlike the dotless filter match in Create.
				string ext = PathHelper.GetExtension(entity.FileName).ToLowerInvariant();
				string tempFile = MSTemp.GetTempFileName() + ext;

				try
				{
					// The write stream is closed before extraction starts, so the factory reads
					// the complete content.
					using (Stream stream = SafeFile.CreateWrite(tempFile))
						cacheEntry.StreamContent(stream);

					FileExtractor factory = ExtractorFactory.Instance.GetFactoryByExtension(ext);
					if (factory != null)
						return factory.Extract(tempFile);
					else
						return null;
				}
				finally
				{
					// Runs whether Extract returns or throws, so the temporary file is gone by the
					// time this method returns.
					if (File.Exists(tempFile))
						File.Delete(tempFile);
				}
			}
			catch (Exception ex)
			{
				Log.WriteError("Extracting the content of an attachment failed", ex);
				return null;
			}
		}

		static private bool IsEntityPart(MimePartBase part)
		{
			return part is MimeEntityPart;
		}

		#region IDisposable
			/// <summary>
			/// Each list slot is cleared before its item is disposed, and then the list is dropped,
			/// so a second call skips this loop.
			/// </summary>
			public void Dispose()
		{
			DisposeHelper.DisposeAndSetToNull(ref _sourceEntry);

			#region if (_extractedFiles != null)
			if (_extractedFiles != null)
			{
				for (int i = 0; i < _extractedFiles.Count; i++)
				{
					IDisposable d = _extractedFiles[i];
					if (d != null)
					{
						_extractedFiles[i] = null;
						d.Dispose();
					}
				}
				_extractedFiles = null;
			}
			#endregion
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// This and the other part arrays, and FileNames, are null rather than empty when there is
		/// nothing to hold.
		/// </summary>
		public PartKey[] PrimaryParts
		{
			get
			{
				return _primaryParts;
			}
		}

		public PartKey[] SecondaryParts
		{
			get
			{
				return _secondaryParts;
			}
		}

		public PartKey[] InlineParts
		{
			get
			{
				return _inlineParts;
			}
		}

		public PartKey[] RelatedParts
		{
			get
			{
				return _relatedParts;
			}
		}

		public string Subject
		{
			get
			{
				return _subject;
			}
		}

		/// <summary>
		/// Holds the message's NumberOfAttachments count.
		/// </summary>
		public int Order
		{
			get
			{
				return _order;
			}
		}

		public string[] FileNames
		{
			get
			{
				return _fileNames;
			}
		}

		public ExtractedData SourceEntry
		{
			get
			{
				return _sourceEntry;
			}
		}

		public List<ExtractedItem> ExtractedFiles
		{
			get
			{
				return _extractedFiles;
			}
		}
		#endregion

		private PartKey[] _primaryParts;
		private PartKey[] _secondaryParts;
		private PartKey[] _inlineParts;
		private PartKey[] _relatedParts;
		private string _subject;

		private int _order;
		private string[] _fileNames;
		private List<ExtractedItem> _extractedFiles;

		private ExtractedData _sourceEntry;
	}
}
