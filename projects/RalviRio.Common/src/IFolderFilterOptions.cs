/*
 * Folder include and exclude lists, plus a switch that controls automatic source-folder exclusion.
 */
using System.Collections.Generic;

internal interface IFolderFilterOptions
{
    List<string> IncludeSourceFolders { get; }
    List<string> ExcludeSourceFolders { get; }
    bool DisableAutoExcludeSourceFolders { get; set; }
    string AutoExcludedSourceFolders { get; }
}
