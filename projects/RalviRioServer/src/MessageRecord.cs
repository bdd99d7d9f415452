/*
 * Mutable record for one message. It holds the header text, message ID, header hash, display name
 * and date, plus status: whether to skip it, whether it is sent mail, any error, and whether
 * deletion is blocked. Nothing ties the fields together; for example, setting Error leaves DoSkip
 * unchanged.
 */
using System;
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

   internal sealed class MessageRecord {
      private string headerString;
      private string messageID;
      private string headerHash;
      private string displayName;
      private bool doSkip;
      private bool isSent;
      private DateTime? date;
      private Exception error;
      private bool preventDelete;

      public string HeaderString {
         get { return headerString; }
         set { headerString = value; }
      }

      public string MessageID {
         get { return messageID; }
         set { messageID = value; }
      }

      public string HeaderHash {
         get { return headerHash; }
         set { headerHash = value; }
      }

      public string DisplayName {
         get { return displayName; }
         set { displayName = value; }
      }

      public bool DoSkip {
         get { return doSkip; }
         set { doSkip = value; }
      }

      public bool IsSent {
         get { return isSent; }
         set { isSent = value; }
      }

      public DateTime? Date {
         get { return date; }
         set { date = value; }
      }

      public Exception Error {
         get { return error; }
         set { error = value; }
      }

      public bool PreventDelete {
         get { return this.preventDelete; }
         set { this.preventDelete = value; }
      }

      /// <summary>
      /// Every field already starts at these values by default. MessageID is not assigned here and
      /// stays at its default null.
      /// </summary>
      public MessageRecord() {
         this.HeaderString = null;
         this.HeaderHash = null;
         this.DisplayName = null;
         this.DoSkip = false;
         this.IsSent = false;
         this.Date = null;
         this.Error = null;
         this.PreventDelete = false;
      }
   }
