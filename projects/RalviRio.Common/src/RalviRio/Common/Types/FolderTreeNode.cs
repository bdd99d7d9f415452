/*
 * One folder of the archive's folder tree (FolderGetChildFolders, GetFirstLevelFolders): its name,
 * its parent (null for the root, which has no name) and whether it has subfolders; the subfolders
 * themselves are there only when they were read (ChildFoldersAvailable). FullName is the folder's
 * path from the root, each name encoded as FolderPath does.
 */
namespace RalviRio.Common.Types
{
    public sealed class FolderTreeNode
    {
        public FolderTreeNode(FolderTreeNode parentFolder, string name, bool hasChildFolders)
        {
            ParentFolder = parentFolder;
            Name = name;
            HasChildFolders = hasChildFolders;
        }

        public FolderTreeNode ParentFolder { get; private set; }

        public string Name { get; }

        public bool HasChildFolders { get; private set; }

        public bool ChildFoldersAvailable { get; private set; }

        public FolderTreeNode[] ChildFolders { get; private set; }

        /// <summary>
        /// The depth in the archive tree: 0 for the (unnamed) root, 1 for an archive, 2 for its folders, and so on.
        /// </summary>
        public int Level
        {
            get { return ParentFolder == null ? (Name == null ? 0 : 1) : ParentFolder.Level + 1; }
        }

        public string FullName
        {
            get
            {
                if (Name == null)
                {
                    return null;
                }
                string parentFullName = ParentFolder?.FullName;
                return parentFullName == null ? FolderPath.EncodePart(Name) : FolderPath.Build(parentFullName, FolderPath.EncodePart(Name));
            }
        }

        /// <summary>
        /// The folder at the path (folder names) below this one, looking at most maxLevels levels down; null when a
        /// folder on the way is missing or was not read.
        /// </summary>
        public FolderTreeNode FindFolder(string[] path, int maxLevels, bool ignoreCase)
        {
            FolderTreeNode folder = this;
            for (int i = 0; i < path.Length; i++)
            {
                if (i >= maxLevels || folder.ChildFolders == null)
                {
                    return null;
                }
                string name = path[i];
                folder = System.Array.Find(folder.ChildFolders, f => string.Equals(f.Name, name, ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal));
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }

        /// <summary>
        /// This folder and all subfolders that were read, parents before their children.
        /// </summary>
        public System.Collections.Generic.List<FolderTreeNode> GetAllFolders()
        {
            var result = new System.Collections.Generic.List<FolderTreeNode>();
            AddAllFolders(result);
            return result;
        }

        private void AddAllFolders(System.Collections.Generic.List<FolderTreeNode> result)
        {
            result.Add(this);
            if (ChildFolders != null)
            {
                foreach (FolderTreeNode child in ChildFolders)
                {
                    child.AddAllFolders(result);
                }
            }
        }

        /// <summary>
        /// The folder and its loaded subfolders as a folder tree (names only; no keys).
        /// </summary>
        public FolderTree ToGenericFolder()
        {
            var folder = new FolderTree(Name);
            if (ChildFolders != null)
            {
                foreach (FolderTreeNode child in ChildFolders)
                {
                    FolderTree childFolder = child.ToGenericFolder();
                    childFolder.Parent = folder;
                    folder.Folders.Add(childFolder);
                }
            }
            return folder;
        }

        public void SetChildFolders(System.Collections.Generic.IEnumerable<FolderTreeNode> childFolders)
        {
            SetChildFolders(System.Linq.Enumerable.ToArray(childFolders));
        }

        /// <summary>
        /// The subfolders become this folder's (a subtree read below it, FolderGetChildFolders(FullName, …), has an unnamed
        /// root as their parent, and their FullName missed this folder's).
        /// </summary>
        public void SetChildFolders(FolderTreeNode[] childFolders)
        {
            System.Array.ForEach(childFolders, child => child.ParentFolder = this);
            ChildFolders = childFolders;
            ChildFoldersAvailable = true;
            HasChildFolders = childFolders.Length != 0;
        }

        /// <summary>
        /// The tree below this folder as a session operation's result (ApiSerializer, FolderGetChildFolders): each folder's
        /// name, whether it has subfolders and, when they were read, the subfolders. As JSON the parent references made a
        /// loop and the subfolders (private setter) were not read back.
        /// </summary>
        public void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(Name != null);
            if (Name != null)
            {
                writer.Write(Name);
            }
            writer.Write(HasChildFolders);
            writer.Write(ChildFoldersAvailable);
            if (ChildFoldersAvailable)
            {
                writer.Write(ChildFolders.Length);
                foreach (FolderTreeNode child in ChildFolders)
                {
                    child.Serialize(writer);
                }
            }
        }

        public static FolderTreeNode Deserialize(System.IO.BinaryReader reader)
        {
            return Deserialize(reader, null);
        }

        private static FolderTreeNode Deserialize(System.IO.BinaryReader reader, FolderTreeNode parentFolder)
        {
            string name = reader.ReadBoolean() ? reader.ReadString() : null;
            var folder = new FolderTreeNode(parentFolder, name, reader.ReadBoolean());
            if (reader.ReadBoolean())
            {
                var childFolders = new FolderTreeNode[reader.ReadInt32()];
                for (int i = 0; i < childFolders.Length; i++)
                {
                    childFolders[i] = Deserialize(reader, folder);
                }
                folder.SetChildFolders(childFolders);
            }
            return folder;
        }
    }
}
