/*
 * Loads lists of IMAP or Exchange implementation guides, either from an embedded resource or from
 * a cached download under local application data. UpdateImplementationGuides refreshes that cache
 * from a home-page link, showing a progress dialog during the download. The resource name and the
 * cache path share the per-type file name constants, so a download for a type replaces the file
 * that LoadImplementationGuideListCache reads for that type. ParseImplementationGuidePropertySet
 * turns a loaded set into localized id/description pairs sorted by description.
 */
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using RalviRio.Common.Progress;
using RalviRio.Client.ProfileWizards;
#endregion

sealed class ImplementationGuides
{
  /// <summary>
  /// Each name serves both as the resource name suffix and as the cache file name.
  /// </summary>
  const string FilenameImap = "ImplementationGuideList.txt";
  const string FilenameExchange = "ImplementationGuideListExchange.txt";

  public static ImplementationGuideSet LoadImplementationGuideListResource(ImplementationGuideType type)
  {
    ImplementationGuideSet servers = null;
    System.IO.Stream stream = null;
    switch (type)
    {
      case ImplementationGuideType.Imap: stream = typeof(GenericServerProfileWizardDialog).Assembly.GetManifestResourceStream("RalviRio.Client.ProfileWizards." + FilenameImap); break;
      case ImplementationGuideType.Exchange: stream = typeof(GenericServerProfileWizardDialog).Assembly.GetManifestResourceStream("RalviRio.Client.ProfileWizards." + FilenameExchange); break;
      // For None, null is returned without opening any resource.
      default: return servers;
    }

    // Disposing the reader also closes the resource stream.
    using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
    {
      servers = ImplementationGuideSet.Deserialize(reader.ReadToEnd());
    }

    return servers;
  }

  public static ImplementationGuideSet LoadImplementationGuideListCache(ImplementationGuideType type)
  {
    ImplementationGuideSet servers = null;

    string s = GetImplementationGuideListCacheFileName(type, false);

    // Returns null when no list has been downloaded for this type yet.
    if (File.Exists(s))
    {
      // FileShare.Read lets other readers open the file while it is being read.
      using (var fileStream = new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (var reader = new StreamReader(fileStream, System.Text.Encoding.UTF8))
      {
        servers = ImplementationGuideSet.Deserialize(reader.ReadToEnd());
      }

      return servers;
    }

    return null;
  }

  private static string GetImplementationGuideListCacheFileName(ImplementationGuideType type, bool createdir)
  {
    var tempdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalviRio Temp");
    // Only the download path passes true, so reading from the cache never creates the directory.
    if (createdir)
    {
      Directory.CreateDirectory(tempdir);
    }

    switch (type)
    {
      case ImplementationGuideType.Imap: return Path.Combine(tempdir, FilenameImap);
      case ImplementationGuideType.Exchange: return Path.Combine(tempdir, FilenameExchange);
    }

    // None, and any other value, falls back to the IMAP file name.
    return Path.Combine(tempdir, FilenameImap);
  }

  public static List<KeyValuePair<string, string>> ParseImplementationGuidePropertySet(ImplementationGuideSet propset)
  {
    List<KeyValuePair<string, string>> serverlist = new List<KeyValuePair<string, string>>();

    // A German UI culture reads the "de." keys; every other culture reads the "en." keys.
    var prefix = CultureHelper.CurrentThreadUICultureIsGerman ? "de" : "en";
    var allservers = propset[prefix + ".list"];
    if (allservers != null)
    {
      // For example, the list "a,,b" splits into "a" and "b". Each part is normalized, and the
      // description key is then looked up as "en.a". Entries with a null id or a missing
      // description are skipped.
      foreach (var server in allservers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var serverid = GuideKeyNormalizer.Normalize(server);
        if (serverid != null)
        {
          var descstring = propset[prefix + "." + serverid];
          if (descstring != null)
          {
            serverlist.Add(new KeyValuePair<string, string>(serverid, descstring));
          }
        }
      }
    }

    // Sorting is by description, case-insensitive, under the current culture.
    serverlist.Sort((left, right) => String.Compare(left.Value, right.Value, StringComparison.CurrentCultureIgnoreCase));

    return serverlist;
  }

  private static string GetImplementationGuidesUrl(ImplementationGuideType type)
  {

    String s = null;

    switch (type)
    {
      // Only Exchange gets the exchange link; None and Imap both get the imap link.
      case ImplementationGuideType.Exchange: s = HomePageLinks.CreateHomePageGo("implementation-guides","exchange").ToUrlString(); break;
      default: s = HomePageLinks.CreateHomePageGo("implementation-guides","imap").ToUrlString(); break;
    }

    return s;

  }

  private static void DownloadImplementationGuideListFile(string url, ImplementationGuideType type)
  {
    // The switch is the body of the using statement, so the WebClient is disposed after the
    // download. The cache directory is created before writing.
    using (var client = new WebClient())
    switch (type)
    {
      case ImplementationGuideType.Exchange: client.DownloadFile(url, GetImplementationGuideListCacheFileName(ImplementationGuideType.Exchange, true)); break;
      default: client.DownloadFile(url, GetImplementationGuideListCacheFileName(ImplementationGuideType.Imap, true)); break;
    }
  }

  public static void UpdateImplementationGuides(IWin32Window owner, ImplementationGuideType type)
  {
    // The download runs inside the progress dialog callback with the Threadsafe option.
    ProgressDialog.Show(owner, ProgressDialogOptions.Threadsafe, delegate (ProgressContext progress)
    {
      DownloadImplementationGuideListFile(GetImplementationGuidesUrl(type), type);
    });
  }

  public enum ImplementationGuideType
  {
    None = 0,
    Imap = 1,
    Exchange = 2,
  }
}
