/*
 * Defines the shared base of export scopes and builds the folder tree from which scopes are
 * chosen. Each tree node that can be exported carries a string key, and DeserializeScope turns a
 * key back into a scope object by exact match or by prefix. The keys written by GetDefaultFolder
 * and AddPrivateFolderKeysRecursively must therefore use the same prefixes. A scope holds its Host
 * and a format set through SetFormat; subclasses supply the display name, serialization, mailbox
 * writer and per-message handling, and may override the empty processing hooks.
 */
using System;

namespace RalviRio.Connectors.ExportCommon
{
	/// Base class of items to export in a single export run, i.e. one of the private folders, public
	///	folders, or search (default folder or specific search path).

	/// See implementations for details (e.g., mutable properties).
	public abstract class ExportScopeBase : IExportScope
	{
		private Host host;
		private string format;

		public abstract string GetDisplayName();

		public abstract string Serialize();

		public abstract RalviRio.Connectors.IMailboxWriter CreateMailboxWriter();

		public abstract void ProcessMessage(RalviRio.Connectors.IExportMessage message, string folderPath);

		/// Initializes a new instance of the ExportScope class with the specified instance.

		/// The host object for this export scope (used by subclasses to
		///		access/interact with RalviRio.)
		///	    Must not be null.
		public ExportScopeBase(Host host)
		{
			if (host == null)
			{
				throw new ArgumentNullException(nameof(host));
			}
			this.host = host;
		}

		protected Host Host
		{
			get { return host; }
		}

		/// Supports instantiating appropriate subclasses based on the specified descriptor.

		/// The host object for this export scope.
		/// A string instance identifying the scope.

		///	Returns an instance of a subclass of this class, depending on
		///	the value of parameter ; never returns null. The
		///	default (initial) values for the properties of this instance
		///	are as documented for the respective subclass.

		/// If the value of parameter  doesn't specify
		///	RalviRio.Common.Constants.GenericFolderSearchKey and doesn't
		///	start with either of
		///	RalviRio.Common.Constants.PrivateFoldersKeyPrefix or
		///	RalviRio.Common.Constants.PublicFoldersKeyPrefix.

		///	If the value of parameter  is of an unsupported format.
		public static ExportScopeBase DeserializeScope(Host host, string key)
		{
			// Keys are tested in order: first an exact match on the generic search key, then
			// ordinal prefix checks. The text after the prefix goes to the constructor; for
			// example, PrivateFoldersKeyPrefix followed by "Inbox/Sub" gives a PrivateFolder built
			// with "Inbox/Sub". Any other key throws FormatException.
			if (key == Common.Constants.GenericFolderSearchKey)
			{
				return new EXC.Scopes.Search(host);
			}
			else if (key.StartsWith(RalviRio.Common.Constants.PrivateFoldersKeyPrefix,
				StringComparison.Ordinal))
			{
				return new EXC.Scopes.PrivateFolder(host,
					key.Substring(RalviRio.Common.Constants.PrivateFoldersKeyPrefix.Length));
			}
			else if (key.StartsWith(RalviRio.Common.Constants.PublicFoldersKeyPrefix,
				StringComparison.Ordinal))
			{
				return new EXC.Scopes.PublicFolder(host,
					key.Substring(RalviRio.Common.Constants.PublicFoldersKeyPrefix.Length));
			}
			else
			{
				throw new FormatException(Constants.Error_UnrecognizedItemFormat);
			}
		}

		public static RalviRio.Common.Types.GenericFolder GetDefaultFolder(Host host)
		{
			RalviRio.Common.Types.GenericFolder root = new RalviRio.Common.Types.GenericFolder();

			RalviRio.Common.Types.GenericFolder privateFoldersRootFolder =
				host.Service.GetSubfolders(null, Int32.MaxValue, true).ToGenericFolder();

			// Keys are assigned while the root's name is null, so every key is computed from Path
			// with the root unnamed. Only afterwards does the root receive the scope folder name.
			privateFoldersRootFolder.Name = null;
			AddPrivateFolderKeysRecursively(privateFoldersRootFolder);
			privateFoldersRootFolder.Name = EXC.Constants.ScopeFolder;
			// For the Home product type, a lone child named Mailbox is removed and its subfolders
			// move up one level. The list is copied before Clear because clearing drops the
			// Mailbox node, and each moved folder's Parent is repointed. Keys assigned above are
			// not recomputed.
			if ((RalviRio.Common.Types.LicensingSystemCreator.ProductType ==
				RalviRio.Common.Types.ProductType.Home) &&
				(privateFoldersRootFolder.Folders.Count == 1) &&
				(privateFoldersRootFolder.Folders[0].Name == @"Mailbox"))
			{
				// Strip ".../Mailbox/*" from the path to ".../*"
				var newSubfolders = new System.Collections.Generic.List<RalviRio.Common.Types.GenericFolder>();
				newSubfolders.AddRange(privateFoldersRootFolder.Folders[0].Folders);
				privateFoldersRootFolder.Folders.Clear();
				foreach (var folder in newSubfolders)
				{
					privateFoldersRootFolder.Folders.Add(folder);
					folder.Parent = privateFoldersRootFolder;
				}
			}
			root.Folders.Add(privateFoldersRootFolder);
			privateFoldersRootFolder.Parent = root;

			// add search tree

			privateFoldersRootFolder = root.GetOrAddChildFolder(EXC.Constants.ScopeSearch, true);
			privateFoldersRootFolder.Key = null;

			System.Collections.Generic.List<string> mailboxes = new System.Collections.Generic.List<string>(
				host.Service.GetSharedPrivateFoldersMailboxes(host.UserName, @"Inbox"));
			// The culture-aware, case-insensitive sort fixes the order in which the mailbox nodes
			// are added.
			mailboxes.Sort((alpha, beta) => String.Compare(alpha, beta, StringComparison.CurrentCultureIgnoreCase));

			foreach (string mailbox in mailboxes)
			{
				RalviRio.Common.Types.GenericFolder subfolder = privateFoldersRootFolder.GetOrAddChildFolder(
					RalviRio.Common.Types.GenericFolder.ParsePath(mailbox), true);
				// The key is the private folders prefix plus the raw mailbox string, which
				// DeserializeScope maps to a PrivateFolder.
				subfolder.Key = RalviRio.Common.Constants.PrivateFoldersKeyPrefix + mailbox;
			}

			return root;
		}

		private static void AddPrivateFolderKeysRecursively(RalviRio.Common.Types.GenericFolder folder)
		{
			// Depth-first, every node, including the one passed in, gets the private prefix
			// followed by its Path.
			folder.Key = RalviRio.Common.Constants.PrivateFoldersKeyPrefix + folder.Path;
			foreach (var subfolder in folder.Folders)
			{
				AddPrivateFolderKeysRecursively(subfolder);
			}
		}

		/// Reads the export format.

		///	This property can only be set by calling .
		public string Format { get { return format; } }

		/// Sets the property  to the specified value.

		/// The export format.
		public void SetFormat(string format)
		{
			// Nothing is validated, so any string, null included, is stored.
			this.format = format;
		}

		/// Export initializer.

		/// A reference to a mailbox writer.

		///	In the base class implementation, this method does nothing and
		///	returns immediately, i.e. it can be overridden and does not need
		///	to be called via base.
		public virtual void InitializeProcessing(RalviRio.Connectors.IMailboxWriter mailboxWriter)
		{
			return;
		}

		/// Called by clients when export processing is complete, i.e. no further messages are going to be
		///	passed to .

		///	In the base class implementation, this method does nothing and
		///	returns immediately, i.e. it can be overridden and does not need
		///	to be called via base.

		///	Clients may invoke
		///	 one or more times before
		///	exceptions are thrown. Furthermore, calls to
		///	 and 
		///	may be received by implementing classes before a call to
		///	 is made in which case
		///	these messages should be ignored.
		public virtual void FinalizeProcessing()
		{
			return;
		}

		/// >Called by clients when the user requests to cancel the export for this scope.

		///	In the base class implementation, this method does nothing and
		///	returns immediately, i.e. it can be overridden and does not need
		///	to be called via base.

		///	Calls to ,
		///	 or 
		///	may be received by implementing classes either before a call to
		///	 is made in which case
		///	this messages should be ignored. It is unspecified whether and
		///	when exceptions are thrown in case any of the aforementioned
		///	methods are called in the AbortProcessing state.
		public virtual void AbortProcessing()
		{
			return;
		}
	}
}
