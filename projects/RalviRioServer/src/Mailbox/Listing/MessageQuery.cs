/*
 * Builds a sorted list of message records from a mailbox's folder index, optionally keeping only
 * the folders that share a label with the requested group IDs.
 */
using System;
using System.Collections.Generic;
using RalviRio;
using RalviRio.Api;

namespace Mailbox.Listing
{
	public static class MessageQuery
	{
		public static List<MessageRecord> QueryMessages(PropertyBag properties)
		{
			string mailboxId = properties["mailboxId"];
			string groupIds = properties["includedUserGroupIDs"];
			List<MessageRecord> records = new List<MessageRecord>();

			using (RalviRioReader reader = new RalviRioReader(mailboxId))
			{
				FolderIndex index = reader.ReadFolderIndex();

				List<Label2> requiredGroups = null;
				// A missing group list turns filtering off, but a present list whose IDs match no
				// label leaves the required set empty, so no folder passes.
				if (groupIds != null)
				{
					requiredGroups = new List<Label2>();
					// IDs are separated by spaces, and runs of spaces produce no empty IDs.
					foreach (string groupId in groupIds.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						Label2 label = index.Labels.Find((m) => m.Id == groupId);
						if (label != null)
						{
							requiredGroups.Add(label);
						}
					}
				}
				foreach (Folder folder in index.Folders)
				{
					if (requiredGroups == null || OverlapsGroups(folder.Labels, requiredGroups))
					{
						MessageRecord record = new MessageRecord();
						record.Name = folder.Name;
						record.DisplayName = folder.DisplayName;
						// Slot 0 holds the folder name and the aliases follow, so a folder with
						// two aliases gets a three-element array.
						record.Names = new string[folder.Aliases.Count + 1];
						record.Names[0] = folder.Name;
						for (int i = 0; i < folder.Aliases.Count; ++i)
						{
							record.Names[i+1] = folder.Aliases[i];
						}
						records.Add(record);
					}
				}
			}
			records.Sort();

			return records;
		}

		private static bool OverlapsGroups(List<Label2> groups, List<Label2> requiredGroups)
		{
			return groups.FindIndex(m => requiredGroups.Contains(m)) != -1;
		}
	}
}
