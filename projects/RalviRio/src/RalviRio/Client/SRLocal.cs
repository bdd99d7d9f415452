namespace RalviRio.Client
{
  #region Using
  using System.CodeDom.Compiler;
  using System.Globalization;
  using System.Resources;
  #endregion
  
  
  [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
  public class SRLocal
  {
    
    #region Public static
    public static CultureInfo Culture
    {
      get
      {
        return Keys.Culture;
      }
      set 
      {
        Keys.Culture = value;
      }
    }
    
    public static string AutoUpdateCheck
    {
      get
      {
        return Keys.GetString(Keys.AutoUpdateCheck);
      }
    }
    
    public static string AutoUpdateDownload
    {
      get
      {
        return Keys.GetString(Keys.AutoUpdateDownload);
      }
    }
    
    public static string AutoUpdateNotAvailableNotify
    {
      get
      {
        return Keys.GetString(Keys.AutoUpdateNotAvailableNotify);
      }
    }
    
    public static string BackupToFSDescription
    {
      get
      {
        return Keys.GetString(Keys.BackupToFSDescription);
      }
    }
    
    public static string BurnBackupCDDVD
    {
      get
      {
        return Keys.GetString(Keys.BurnBackupCDDVD);
      }
    }
    
    public static string FileGroupConfigRepairFailed
    {
      get
      {
        return Keys.GetString(Keys.FileGroupConfigRepairFailed);
      }
    }
    
    public static string FileGroupConfigRepairSucceeded
    {
      get
      {
        return Keys.GetString(Keys.FileGroupConfigRepairSucceeded);
      }
    }
    
    public static string RebuildingSearchIndex
    {
      get
      {
        return Keys.GetString(Keys.RebuildingSearchIndex);
      }
    }
    
    public static string UpdatingSearchIndex
    {
      get
      {
        return Keys.GetString(Keys.UpdatingSearchIndex);
      }
    }

    public static string AutoUpdateAvailable(string fullAppName, string version)
    {
      return Keys.GetString(Keys.AutoUpdateAvailable, new object[] { fullAppName, version });
    }
    #endregion

    #region Keys
    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class Keys
    {
      
      #region Public static
      public static CultureInfo Culture
      {
        get
        {
          return Keys._culture;
        }
        set 
        {
          Keys._culture = value;
        }
      }

      public static string GetString(string key)
      {
        return resourceManager.GetString(key, Keys._culture);
      }

      public static string GetString(string key, object[] args)
      {
        return string.Format(resourceManager.GetString(key, Keys._culture), args);
      }      

      #endregion
      
      #region Public
      public const string AutoUpdateAvailable = "AutoUpdateAvailable";
      public const string AutoUpdateCheck = "AutoUpdateCheck";
      public const string AutoUpdateDownload = "AutoUpdateDownload";
      public const string AutoUpdateNotAvailableNotify = "AutoUpdateNotAvailableNotify";
      public const string BackupToFSDescription = "BackupToFSDescription";
      public const string BurnBackupCDDVD = "BurnBackupCDDVD";
      public const string FileGroupConfigRepairFailed = "FileGroupConfigRepairFailed";
      public const string FileGroupConfigRepairSucceeded = "FileGroupConfigRepairSucceeded";
      public const string RebuildingSearchIndex = "RebuildingSearchIndex";
      public const string UpdatingSearchIndex = "UpdatingSearchIndex";
      #endregion
      
      #region Private static
      private static ResourceManager resourceManager = new ResourceManager("RalviRio.Client.SRLocal", typeof(SRLocal).Assembly);
      private static CultureInfo _culture = null;
      #endregion
    }
    #endregion

  }
}
