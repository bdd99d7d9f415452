/*
 * Keeps the settings shared by import profiles: three folder lists, two flags and a thread count.
 * The lists are loaded from and saved to same-named stored properties when ReadProperties and
 * WriteProperties run. The scalar settings go straight through the string indexer on every access.
 * Subclasses supply CreateImportProfiles and may override AutoExcludedSourceFolders and
 * AutomaticDetectionOfSentFolders.
 */
using System;
using System.Collections.Generic;


public abstract class ImportProfileBase : Profile2
{
    /// <summary>
    /// The getters return these list instances themselves, so callers edit them in place, and edits
    /// are persisted only by a later WriteProperties.
    /// </summary>
    List<String> includeSourceFolders = new List<string>();
    List<String> excludeSourceFolders = new List<string>();
    List<String> sentFolders = new List<string>();

    public ImportProfileBase(IServerContext host)
        :base(host)
    {
    }

    public override string EffectiveTargetUserFolder
    {
        get
        {
            return null; // import profiles do not support target user folder
        }
    }

    public List<String> IncludeSourceFolders
    {
        get { return this.includeSourceFolders; }
    }

    public List<String> ExcludeSourceFolders
    {
        get { return this.excludeSourceFolders; }
    }

    public List<String> SentFolders
    {
        get { return this.sentFolders; }
    }

    public Boolean DisableAutoExcludeSourceFolders
    {
        // Only the stored text "1" reads as true; "0", a missing value or any other text reads as
        // false.
        get { return this["disableAutoExcludeSourceFolders"] == "1"; }
        // Convert.ToInt32 turns true into 1 and false into 0, so the stored text is always "1" or
        // "0".
        set { this["disableAutoExcludeSourceFolders"] = Convert.ToInt32(value).ToString(); }
    }

    public Int32 MaxThreads
    {
        // Falls back to 5 when TextNormalizer.ToInt32 yields null for the stored text.
        get { return TextNormalizer.ToInt32(this["maxThreads"]) ?? 5; }
        set { this["maxThreads"] = value.ToString(); }
    }

    /// <summary>
    /// Gets the auto excluded source folders.
    /// </summary>
    public virtual String AutoExcludedSourceFolders
    {
        get { return null; }
    }

	public Boolean DisableAutomaticDetectionOfSentFolders
    {
        get
        {
            // Unlike the other flag, a missing value counts as "1", so detection stays disabled
            // until the property is explicitly stored as "0".
            return (this["disableAutomaticDetectionOfSentFolders"] ?? "1") == "1";
        }
        set { this["disableAutomaticDetectionOfSentFolders"] = Convert.ToInt32(value).ToString(); }
    }

    public virtual Boolean AutomaticDetectionOfSentFolders
    {
        get { return true; }
    }

    public abstract List<ImportProfile2> CreateImportProfiles();

    protected override void ReadProperties()
    {
        base.ReadProperties();

        // The base properties are read first, then each list is filled from the property with the
        // same name.
        ReadFoldersFromProperty("includeSourceFolders", includeSourceFolders);
        ReadFoldersFromProperty("excludeSourceFolders", excludeSourceFolders);
        ReadFoldersFromProperty("sentFolders", sentFolders);
    }

    protected override void WriteProperties()
    {
        base.WriteProperties();

        WriteFoldersToProperty("includeSourceFolders", includeSourceFolders);
        WriteFoldersToProperty("excludeSourceFolders", excludeSourceFolders);
        WriteFoldersToProperty("sentFolders", sentFolders);
    }
}
