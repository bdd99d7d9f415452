/*
 * Base for import profiles. It keeps include, exclude and sent-folder lists in memory, loading
 * them from colon-separated properties in ReadProperties and writing them back in WriteProperties,
 * so the lists and the bag agree only after those calls. Static helpers build a short text summary
 * of the folder selection, which Profile2.GetSummary uses. CreateMailboxImportWorkerContext
 * gathers source folders, connection, filters and deletion options into an ArchiveJobConfig for
 * the worker, and PostProcessContext lets the derived class adjust it last.
 */
using RalviRio.Common.Types;
using RalviRio.Connectors;
using System.Collections.Generic;
using System;
using System.Text;

public abstract class ImportProfile2 : Profile2
{
	/// <summary>
	/// Edited in place through the getters below; changes reach the property bag only when
	/// WriteProperties runs.
	/// </summary>
	private List<string> includeSourceFolders = new List<string>();
	private List<string> excludeSourceFolders = new List<string>();
	private List<string> sentFolders = new List<string>();

	public ImportProfile2(IServerContext host) : base(host) { }

	public List<string> IncludeSourceFolders
	{
		get { return this.includeSourceFolders; }
	}

	public List<string> ExcludeSourceFolders
	{
		get { return this.excludeSourceFolders; }
	}

	public List<string> SentFolders
	{
		get { return this.sentFolders; }
	}

    public bool DisableAutoExcludeSourceFolders
    {
        get
        {
            var result = this["disableAutoExcludeSourceFolders"];
            // Only "1" counts as disabled; a missing value leaves auto-exclusion on.
            return result == "1";
        }
        set
        {
            this["disableAutoExcludeSourceFolders"] = Convert.ToInt32(value).ToString();
        }
    }

    public virtual string AutoExcludedSourceFolders
    {
        get { return null; }
    }

    public bool DisableAutomaticDetectionOfSentFolders
    {
        get
        {
            // default is 1 (disabled), e.g. 
            // => automatic detection of sent items folder is opt-in
            var result = this["disableAutomaticDetectionOfSentFolders"] ?? "1";
            return result == "1";
        }
        set
        {
            this["disableAutomaticDetectionOfSentFolders"] = Convert.ToInt32(value).ToString();
        }
    }

    public virtual bool AutomaticDetectionOfSentFolders
    {
        get { return true; }
    }

	public static string FormatSourceFolderSummary(List<string> includeSourceFolders, List<string> excludeSourceFolders, List<string> sentItemsFolders, string autoExcludedSourceFolders, bool isProfileWithSentItemsFolders, bool autoDetectSentItemsFolders)
	{
		StringBuilder sb = new StringBuilder();

		// Include part: no entries means all folders, more than three gives only a count, and one
		// to three are named. Both folder lists must be non-null here.
		if (includeSourceFolders.Count == 0)
		{
			sb.Append(ConnectorResources.SFSummaryAll);
		}
		else if (includeSourceFolders.Count > 3)
		{
			sb.Append(ConnectorResources.SFSummaryNFolders(includeSourceFolders.Count) + " " + ConnectorResources.SFSummaryIncluded);
		}
		else
		{
			sb.Append(SummaryCombineSourceFolders(includeSourceFolders) + " " + ConnectorResources.SFSummaryIncluded);
		}

		// Explicit exclusions win over the auto-excluded text; the latter appears only when no
		// folder is excluded explicitly and the text is not null.
		if (excludeSourceFolders.Count > 0 || autoExcludedSourceFolders != null)
		{
			if (excludeSourceFolders.Count > 0)
			{
				sb.Append(". " + ConnectorResources.SFSummarySomeFolders + " " + ConnectorResources.SFSummaryExcluded);
			}
			else
			{
				sb.Append(". " + autoExcludedSourceFolders + " " + ConnectorResources.SFSummaryExcluded);
			}
		}

		if (isProfileWithSentItemsFolders)
		{
		    // A null sent list counts as empty. The four branches cover every case: one folder
		    // without detection is named, several folders or one with detection give a generic
		    // text, and zero folders give the detection text or the no-sent-folders text.
		    int sentItemsCount = sentItemsFolders?.Count ?? 0;
            if (sentItemsCount == 1 && !autoDetectSentItemsFolders)
			{
                sb.Append(". " + SummaryCombineSourceFolders(sentItemsFolders) + " " + ConnectorResources.SFSummarySentFolder);
			}
            else if (sentItemsCount > 1 || sentItemsCount == 1 & autoDetectSentItemsFolders)
			{
				sb.Append(". " + ConnectorResources.SFSummarySomeFolders + " " + ConnectorResources.SFSummaryNSentFolders);
			}
            else if (sentItemsCount == 0 & autoDetectSentItemsFolders)
			{
				sb.Append(". " + ConnectorResources.SFSummaryAutoDetectSentFolders);
			}
            else if (sentItemsCount == 0 && !autoDetectSentItemsFolders)
			{
				sb.Append(". " + ConnectorResources.SFSummaryNoSentFolders);
			}
		}
		
		return sb.ToString();
	}

	private static string SummaryCombineSourceFolders(List<string> sourceFolders)
	{
		StringBuilder sb = new StringBuilder();
		// Joins names as in "A", "B" and "C": a comma goes before each middle item and the
		// and-word before the last, while a single item gets no separator.
		for (int i = 0; i < sourceFolders.Count; ++i)
		{
			if (i == sourceFolders.Count - 1 && i > 0)
			{
				sb.Append(" " + ConnectorResources.SFSummaryAnd + " ");
			}
			else if (i > 0)
			{
				sb.Append(", ");
			}
			sb.Append(SummaryExtractSourceFolderName(sourceFolders[i]));
		}
		return sb.ToString();
	}

	public static string SummaryExtractSourceFolderName(string sourceFolder)
	{
	    string[] p = FolderPathHelper.ToPath(sourceFolder);
		if (p == null || p.Length == 0)
		{
			return "?";
		}
		// A trailing "." segment is skipped, so a path ending in Inbox then "." yields "Inbox" in
		// quotes; a lone "." is still returned as it is.
		if (p.Length > 1 && p[p.Length - 1] == ".")
		{
			return "\"" + p[p.Length - 2] + "\"";
		}
		return "\"" + p[p.Length - 1] + "\"";
	}

	public string TargetUserFolder
	{
		get { return this["targetUserFolder"]; }
		set { this["targetUserFolder"] = value; }
	}

	public override ProfileWorker CreateWorker()
	{
		return CreateImportWorker();
	}

	public abstract ImportWorker CreateImportWorker();
	
	public FolderNode GetSourceFolders()
	{
		return GetSourceFolders(false);
	}
	
	public virtual FolderNode GetSourceFolders(bool withkeys)
	{
		return null;
	}

	public bool ShouldIncludeSourceFolder(string folder)
	{
		// Decided against both lists with case ignored; the lists are used as they are at call
		// time, so they must have been loaded by ReadProperties.
		return FolderPathHelper.IsFolderIncluded_IgnoreCase(folder, includeSourceFolders, excludeSourceFolders);
	}
	
	protected override void ReadProperties()
	{
		base.ReadProperties();
		
		ReadFoldersFromProperty("includeSourceFolders", this.includeSourceFolders);
		ReadFoldersFromProperty("excludeSourceFolders", this.excludeSourceFolders);
		ReadFoldersFromProperty("sentFolders", this.sentFolders);
	}
	
	protected override void WriteProperties()
	{
		base.WriteProperties();
		
		WriteFoldersToProperty("includeSourceFolders", this.includeSourceFolders);
		WriteFoldersToProperty("excludeSourceFolders", this.excludeSourceFolders);
		WriteFoldersToProperty("sentFolders", this.sentFolders);
	}

    public override string EffectiveTargetUserFolder
    {
        // Falls back to the owner when no target folder is stored.
        get { return TargetUserFolder ?? Owner; }
    }

    public virtual bool ProfileHasSingleTargetArchive
    {
        get { return true; }
    }
	
	public ArchiveJobConfig CreateMailboxImportWorkerContext()
	{
		// Compared after GetSourceFolders runs; if Password differs by then, a saved
		// OutlookComImportProfile sends the new password to the server silently.
		string oldPassword = Password;

		FolderNode folders = GetSourceFolders(true);
        // The message store travels on the root node's Key; it is taken off the node so only the
        // config built below refers to it, and on any failure it is disposed before the exception
        // is rethrown.
        IMessageStore connectionFactory = (IMessageStore)folders.Key;
	    folders.Key = null;
	    try
	    {
			if (this is OutlookComImportProfile &&
				this.Password != null)
			{
				if (ProfileID.HasValue)
				{
					if (!string.Equals(oldPassword, this.Password, StringComparison.Ordinal))
					{
						ProfileHost.Service.ProfileChangePasswordSilent(ProfileID.Value, this.Password);
					}
				}
			}

			ArchiveJobConfig context = new ArchiveJobConfig(connectionFactory, folders);
			if (this is ISourceFolderFilter)
			{
				ISourceFolderFilter profile = (ISourceFolderFilter)this;
				context.SourceFoldersInclude = profile.IncludeSourceFolders.ToArray();
				context.SourceFoldersExclude = profile.ExcludeSourceFolders.ToArray();
				context.SourceFoldersAutoExclude = !profile.DisableAutoExcludeSourceFolders;
			}
			else
			{
				// Without a folder filter the job gets empty include and exclude lists and keeps
				// auto-exclusion on.
				context.SourceFoldersInclude = new string[0];
				context.SourceFoldersExclude = new string[0];
				context.SourceFoldersAutoExclude = true;
			}
			context.SourceFoldersInboxAndSubfoldersOnly = false;

			if (this is ICutOffMailFilter)
			{
				ICutOffMailFilter profile = (ICutOffMailFilter)this;
				context.FilterExcludeUnRead = profile.ExcludeUnRead;
				if (profile.CutOffBeforeDate.HasValue)
				{
					context.FilterCutOffBeforeDateUtc = profile.CutOffBeforeDate.Value.ToUniversalTime();
				}
				else
				{
				    // No fixed date: the stored variable is parsed into an interval and a count,
				    // and DateAdd is given the negated count from the current UTC time, so a count
				    // of 6 becomes -6. An interval of None sets no cut-off.
				    DateIntervalFormatter.Deserialize(profile.CutOffBeforeDateVariable, out DateInterval interval, out int value);
				    if (interval != DateInterval.None)
				    {
				        context.FilterCutOffBeforeDateUtc = DateIntervalFormatter.DateAdd(interval, value*-1, DateTime.UtcNow);
				    }
				}
				if (profile.CutOffDate.HasValue)
				{
					context.FilterCutOffDateUtc = profile.CutOffDate.Value.ToUniversalTime();
				}
				else
				{
				    DateIntervalFormatter.Deserialize(profile.CutOffDateVariable, out DateInterval interval, out int value);
					if (interval != DateInterval.None)
					{
						context.FilterCutOffDateUtc = DateIntervalFormatter.DateAdd(interval, value*-1, DateTime.UtcNow);
					}
				}
			}
			else
			{
				context.FilterExcludeUnRead = false;
				context.FilterCutOffDateUtc = null;
				context.FilterCutOffBeforeDateUtc = null;
			}

			if (this is IDeleteFlaggedOptions)
			{
				IDeleteFlaggedOptions profile = (IDeleteFlaggedOptions)this;
				context.DeleteCondition = DeleteCondition.Deserialize(profile.DeleteCondition);
				// Flagged mails are deleted only if the profile both supports and enables it.
				context.DeleteFlaggedMails = profile.DeleteFlaggedMailsSupported && profile.DeleteFlaggedMails;
			}
			else
			{
				context.DeleteCondition = DeleteCondition.None;
				context.DeleteFlaggedMails = false;
			}

			context.TargetUserName = this.EffectiveTargetUserFolder;
			context.TargetAutoMove = true;
			context.TargetUseHeaderHash = true;
            // Runs after all shared settings are filled in, so a derived profile can override any
            // of them.
            PostProcessContext(context);
			return context;
	    }
	    catch
	    {
            DisposeHelper.DisposeAndNull(ref connectionFactory);
            throw;
	    }
	}

    protected abstract void PostProcessContext(ArchiveJobConfig context);
}
