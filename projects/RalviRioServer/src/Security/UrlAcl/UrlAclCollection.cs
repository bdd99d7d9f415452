/*
 * A list of UrlAclEntry items, filled either all at once by UrlAclStore.LoadAll or one
 * prefix-and-SDDL pair at a time through AddRule.
 */
namespace Security.UrlAcl
{
    using System.Collections.Generic;

    public class UrlAclCollection : List<UrlAclEntry>
    {
        public UrlAclCollection()
        {
        }

        public static UrlAclCollection LoadAll()
        {
            return UrlAclStore.LoadAll();
        }

        public void AddRule(UrlAclStore.UrlAclPrefix prefix, UrlAclStore.SddlText sddl)
        {
            base.Add(new UrlAclEntry(prefix, sddl));
        }
    }
}
