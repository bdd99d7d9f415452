using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using Rebex.Net;
using Rebex.Mime;

#region LoadTest

sealed class GeneratedMailbox : IMailbox, IDisposable
{
   const int NumberOfMessagesInInbox = 100000;

   string _url;
   string[] _userNames;
   int _folderCountLevel1;
   int _folderCountLevel2;
   int _folderCountLevel3;

   int _currentIndex = -1;

   Random _random = new Random();

   string _connectionGroupName;

   public GeneratedMailbox(string url, string[] userNames, int folderCountLevel1, int folderCountLevel2, int folderCountLevel3)
   {
      _url = url;
      _userNames = userNames;
      _folderCountLevel1 = folderCountLevel1;
      _folderCountLevel2 = folderCountLevel2;
      _folderCountLevel3 = folderCountLevel3;
      _connectionGroupName = Guid.NewGuid().ToString();
   }

   public AccessMode SupportMask
   {
      get { return AccessMode.RandomAccess; }
   }

   public bool IsReady
   {
      get { return true; }
   }

   public FolderTree GetFolders()
   {
      FolderTree folderHierarchy = new FolderTree();
      var folder = folderHierarchy.CreateFolder("INBOX");
      folder.Key = "INBOX";
      return folderHierarchy;
   }

   public object CreateFolder(object parentKey, string name)
   {
      throw new NotSupportedException();
   }

   public void SelectFolder(object key)
   {
      if (key == null)
      {
         throw new ArgumentNullException("key");
      }
   }

   public bool IsReadOnlyFolder
   {
      get { throw new InvalidOperationException(); }
   }

   public void CreateMessage(Stream stream, DateTime? internalDate)
   {
      throw new NotSupportedException();
   }

   public int EnumMessages(IMessageCallback callback)
   {
      _currentIndex = -1;
      return 0;
   }

   public MessageEntry NextMessage()
   {
      _currentIndex++;
      if (_currentIndex >= NumberOfMessagesInInbox)
      {
         return null;
      }

      MessageEntry result = new MessageEntry();

      result.Key = Guid.NewGuid();
      result.DateUtc = DateTime.UtcNow;
      result.DisplayName = "Generated Message #" + (_currentIndex + 1).ToString(CultureInfo.InvariantCulture);
      result.NormalizedMessageID = HashHelper.NormalizeMessageID(Guid.NewGuid().ToString() + "@generated.example");
      result.NormalizedHeaderHash = "0000000000000000000000000000000000000000";
      result.IsRead = true;
      result.IsSent = false;
      result.IsFlaggedOrFollowUpRequired = false;
      result.OverrideFolder = FolderFilter.EncodePart(_userNames[_random.Next(_userNames.Length)]) +
         "/Folder #" + (_random.Next(_folderCountLevel1) + 1).ToString(CultureInfo.InvariantCulture) +
         "/Folder #" + (_random.Next(_folderCountLevel2) + 1).ToString(CultureInfo.InvariantCulture) +
         "/Folder #" + (_random.Next(_folderCountLevel3) + 1).ToString(CultureInfo.InvariantCulture);

      return result;
   }

   public void GetMessage(object key, Stream stream)
   {
      var request = WebRequest.CreateHttp(_url);
      request.Proxy = null;
      request.Method = "GET";
      request.ConnectionGroupName = _connectionGroupName;
      using (WebResponse webResponse = request.GetResponse())
      {
         using (Stream responseStream = webResponse.GetResponseStream())
         {
            StreamUtil.CopyToEnd(responseStream, stream);
         }
      }
   }

   public void DeleteMessage(object key)
   {
      throw new NotSupportedException();
   }

   public void Purge()
   {
      throw new NotSupportedException();
   }

   public void SetMessageStoreHint(object key, string storeHint)
   {
      throw new NotSupportedException();
   }

   public void Dispose()
   {
   }

   public void CancelAsync()
   {
   }
}

#endregion
