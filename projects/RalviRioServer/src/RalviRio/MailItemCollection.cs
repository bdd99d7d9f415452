/*
 * Holds a list of mail items that writes itself to a binary stream as a tag, an item count and
 * then each item in list order, and reads itself back in that same order. It also finds items by
 * name, ignoring case, and groups items by the values they carry under one label key. A small
 * read-only struct carries a message's group and message identifiers, internal date and estimated
 * size.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RalviRio {
  public class MailItemCollection : List<MailItem> {
    public void Serialize(BinaryWriter writer) {
      // The tag comes before the count, and Deserialize reads a tag before the count, so the two
      // orders must stay in step.
      RalviRioIO.WriteTag(writer, string.Intern(StringResources.StringLookup.GetString("", 45734596)));
      int count = this.Count;
      writer.Write(count);
      for (int i = 0; i < count; i++) {
        this[i].Serialize(writer);
      }
    }
    public static MailItemCollection Deserialize(BinaryReader reader) {
      var result = new MailItemCollection();
      RalviRioIO.ReadTag(reader, string.Intern(StringResources.StringLookup.GetString("", 935698493)));
      // A count of zero, or any negative count, gives an empty collection because the loop body
      // never runs.
      int itemCount = reader.ReadInt32();
      for (int i = 0; i < itemCount; i++) {
        result.Add(MailItem.Deserialize(reader));
      }
      return result;
    }
    public bool ContainsName(string name) {
      foreach (MailItem item in this) {
        if (string.Compare(item.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0) {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Returns the first match in list order, using the same case-insensitive invariant comparison
    /// as ContainsName, or null when none matches.
    /// </summary>
    public MailItem FindByName(string name) {
      foreach (MailItem item in this) {
        if (string.Compare(item.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0) {
          return item;
        }
      }
      return null;
    }
    /// <summary>
    /// Maps each value found under the label key to the items carrying it, in list order; items
    /// lacking the key are skipped, and a value repeated within one item adds that item twice.
    /// </summary>
    public Dictionary<string, MailItem[]> GroupByLabel(string label) {
      if (label == null) {
        throw new ArgumentNullException(string.Intern(StringResources.StringLookup.GetString("", 716094133)));
      }
      var result = new Dictionary<string, MailItem[]>();
      foreach (MailItem item in this) {
        string[] values;
        if (item.Labels.TryGetValue(label, out values)) {
          foreach (string value in values) {
            MailItem[] existing;
            if (result.TryGetValue(value, out existing)) {
              // Each addition copies the array into one a slot longer, so a value's third item
              // copies two entries and appends itself.
              var grown = new MailItem[existing.Length + 1];
              System.Array.Copy(existing, grown, existing.Length);
              grown[grown.Length - 1] = item;
              result[value] = grown;
            } else {
              result.Add(value, new MailItem[] { item });
            }
          }
        }
      }
      return result;
    }
  }

  public struct MessageInfo {
    public readonly int GroupId;
    public readonly long MessageId;
    public readonly DateTime InternalDate;
    public readonly long EstimatedSize;
    public MessageInfo(int gid, long mid, DateTime internalDate, long estimatedSize) {
      GroupId = gid;
      MessageId = mid;
      InternalDate = internalDate;
      EstimatedSize = estimatedSize;
    }
  }
}
