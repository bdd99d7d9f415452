namespace RalviRio.Common.Properties
{
    internal class Resources
    {
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(string.Intern(StringResources.StringLookup.GetString("", 911438593)), typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture { get { return resourceCulture; } set { resourceCulture = value; } }
        
        internal static global::System.Drawing.Icon Message { get { object obj = ResourceManager.GetObject(string.Intern(StringResources.StringLookup.GetString("", 1116257783)), resourceCulture); return (global::System.Drawing.Icon)obj; } }

        internal Resources() { }

        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
    }
}
