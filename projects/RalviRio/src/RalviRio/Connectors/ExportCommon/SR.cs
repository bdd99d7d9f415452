using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

namespace RalviRio.Connectors.ExportCommon
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR
    {
        public static CultureInfo Culture
        {
            get { return SR.Keys.Culture; }
            set { SR.Keys.Culture = value; }
        }

        public static string ScopeDisplayAllFolders
        {
            get
            {
                return SR.Keys.GetString("ScopeDisplayAllFolders");
            }
        }

        public static string ScopeDisplayEmlFiles(string name)
        {
            return SR.Keys.GetString("ScopeDisplayEmlFiles", new object[]
            {
                name
            });
        }

        public static string ScopeDisplayMsgFiles(string name)
        {
            return SR.Keys.GetString("ScopeDisplayMsgFiles", new object[]
            {
                name
            });
        }

        public static string ScopeDisplayMyArchive
        {
            get
            {
                return SR.Keys.GetString("ScopeDisplayMyArchive");
            }
        }

        public static string ScopeDisplaySelection(int count)
        {
            return SR.Keys.GetString("ScopeDisplaySelection", new object[]
            {
                count
            });
        }
        public static string ScopeFolder
        {
            get
            {
                return SR.Keys.GetString("ScopeFolder");
            }
        }
        public static string ScopeSearch
        {
            get
            {
                return SR.Keys.GetString("ScopeSearch");
            }
        }

        [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class Keys
        {
            public const string ScopeDisplayAllFolders = "ScopeDisplayAllFolders";
            public const string ScopeDisplayEmlFiles = "ScopeDisplayEmlFiles";
            public const string ScopeDisplayMsgFiles = "ScopeDisplayMsgFiles";
            public const string ScopeDisplayMyArchive = "ScopeDisplayMyArchive";
            public const string ScopeDisplaySelection = "ScopeDisplaySelection";
            public const string ScopeFolder = "ScopeFolder";
            public const string ScopeSearch = "ScopeSearch";

            private static ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.ExportCommon.SR", typeof(SR).Assembly);
            private static CultureInfo _culture = null;

            public static CultureInfo Culture
            {
                get { return _culture; }
                set { _culture = value; }
            }

            public static string GetString(string key)
            {
                return resourceManager.GetString(key, _culture);
            }

            public static string GetString(string key, object[] args)
            {
                return String.Format(resourceManager.GetString(key, _culture), args);
            }
        }
    }
}
