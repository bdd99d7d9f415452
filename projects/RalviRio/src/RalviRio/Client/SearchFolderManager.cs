/*
 * Keeps named search criteria as strings in the current user's server-side data under the
 * "SearchCriteria" category. Listing returns sorted name keys, and loading deserializes one entry.
 * Save-as, rename and delete prompt through dialogs and return false when the user cancels or
 * declines, or true once the server calls are made. Every call goes through
 * ClientContext.Current, so a session must exist first.
 */
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Common.Dialogs;

using System.Windows.Forms;
using System.Collections.Generic;
using System;

namespace RalviRio.Client
{
  public class SearchFolderKey
  {
    private string _name;

    public SearchFolderKey(string name)
    {
      _name = name;
    }

    public string Name
    {
      get { return _name; }
    }
  }

  public static class SearchFolderManager
  {
    public static IEnumerable<SearchFolderKey> EnumSearchFolders()
    {
      var list = new List<string>(ClientContext.Current.Intf.UserDataList(ClientContext.Current.UserName, "SearchCriteria"));
      // The sort is culture-aware and ignores case, so "beta", "Alpha" is ordered Alpha, beta.
      list.Sort(delegate (string a, string b)
      {
        return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
      });
      foreach (string name in list)
      {
        // As an iterator, this queries the server only when enumeration starts, and again on every
        // new enumeration.
        yield return new SearchFolderKey(name);
      }
    }

    public static MessageSearchCriteria Load(SearchFolderKey searchFolderKey, bool fixDateRange)
    {
      string serializedCriteria = TextNormalizer.Normalize(ClientContext.Current.Intf.UserDataLoad(ClientContext.Current.UserName, "SearchCriteria", searchFolderKey.Name));
      // A null result after normalization means no stored entry, and the caller gets null instead
      // of criteria.
      if (serializedCriteria == null) return null;
      MessageSearchCriteria searchCriteria = MessageSearchCriteria.Deserialize(serializedCriteria);
      if (fixDateRange)
      {
        // With fixDateRange set, both the message and archive date ranges are evaluated against
        // the local time zone before returning.
        searchCriteria.EvaluateDateRange(TimeZoneInfo.Local);
        searchCriteria.EvaluateArchiveDateRange(TimeZoneInfo.Local);
      }
      return searchCriteria;
    }

    public static bool InteractiveSaveAs(IWin32Window owner, MessageSearchCriteria searchCriteria)
    {
      string name = InputBox.Show(owner, StringResources.ExSearchSaveCriteriaPrompt, false);
      if (name is null)
      {
        return false;
      }
      // Array.IndexOf matches names exactly, so a name that differs only in case counts as new and
      // skips the overwrite prompt.
      if (Array.IndexOf(ClientContext.Current.Intf.UserDataList(ClientContext.Current.UserName, "SearchCriteria"), name) != -1)
      {
        if (!MessageDisplay.Confirm(owner, StringResources.ExSearchConfirmOverwrite(name)))
        {
          return false;
        }
      }
      string serializedCriteria = searchCriteria.SerializeAsString();
      ClientContext.Current.Intf.UserDataSave(ClientContext.Current.UserName, "SearchCriteria", name, serializedCriteria);
      return true;
    }

    public static bool InteractiveRename(IWin32Window owner, SearchFolderKey searchFolderKey)
    {
      var oldName = searchFolderKey.Name;
      if (oldName is null)
      {
        return false;
      }
      string newName = InputBox.Show(owner, StringResources.ExSearchRenameCriteriaPrompt, oldName, null, null, false);
      if (newName is null)
      {
        return false;
      }
      // An unchanged name counts as a cancel; otherwise the delete below would remove the entry
      // that was just saved.
      if (oldName == newName)
      {
        return false;
      }
      if (Array.IndexOf(ClientContext.Current.Intf.UserDataList(ClientContext.Current.UserName, "SearchCriteria"), newName) != -1)
      {
        if (!MessageDisplay.Confirm(owner, StringResources.ExSearchConfirmOverwrite(newName)))
        {
          return false;
        }
      }
      // The stored text is copied unchanged and saved under the new name before the old one is
      // deleted, so a failing save leaves the original in place.
      string serializedCriteria = ClientContext.Current.Intf.UserDataLoad(ClientContext.Current.UserName, "SearchCriteria", oldName);
      ClientContext.Current.Intf.UserDataSave(ClientContext.Current.UserName, "SearchCriteria", newName, serializedCriteria);
      ClientContext.Current.Intf.UserDataDelete(ClientContext.Current.UserName, "SearchCriteria", oldName);
      return true;
    }

    public static bool InteractiveDelete(IWin32Window owner, SearchFolderKey searchFolderKey)
    {
      string name = searchFolderKey.Name;
      if (name is null)
      {
        return false;
      }
      if (!MessageDisplay.Confirm(owner, StringResources.ExSearchConfirmDeleteCriteria(name)))
      {
        return false;
      }
      ClientContext.Current.Intf.UserDataDelete(ClientContext.Current.UserName, "SearchCriteria", name);
      return true;
    }
  }
}
