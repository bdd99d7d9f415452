/*
 * Exposes a directory tree under a fixed root. ListSubdirectories walks it depth first and returns
 * every nested folder as a root-relative path with '/' separators, and OpenDirectory maps such a
 * path back to a platform path, returning null when the folder does not exist.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DirectoryStore
{
    public class DirectoryProvider : IDirectoryProvider,IDisposable
    {
        public DirectoryProvider(string directory)
        {
            _Directory=new DirectoryInfo(directory);
        }

        public void Dispose()
        {
        }

        public string[] ListSubdirectories()
        {
            List<string> folders=new List<string>();
            
            GetSubFolders(folders,_Directory,"");

            return folders.ToArray();
        }

        static void GetSubFolders(List<string> folders,DirectoryInfo directory,string relative)
        {
            foreach(DirectoryInfo sub in directory.GetDirectories())
            { 
                // A root holding A, which holds B, yields "A" and then "A/B"; each parent is
                // listed before its children.
                folders.Add(relative+sub.Name);
                GetSubFolders(folders,sub,relative+sub.Name+"/");
            }
        }
        public IDirectoryHandle OpenDirectory(string path)
        {
            string newpath=Path.Combine(_Directory.FullName,path.Replace('/',Path.DirectorySeparatorChar));
            if (!Directory.Exists(newpath))
            {
                return null;
            }
            else
            {
                return new DirectoryHandle(newpath);
            }
        }

        DirectoryInfo _Directory;
    }
}
