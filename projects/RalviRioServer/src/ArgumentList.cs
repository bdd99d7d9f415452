/*
 * A list of strings (LDAP attribute names, addresses, command-line arguments) that the readable
 * server line builds with AddIfNotInList and searches with IndexOf under a given comparison.
 * (The namespaced twin's ArgumentList in RalviRio/Common/Utils is another class: a parsed command line.)
 */
using System;
using System.Collections.Generic;

internal sealed class ArgumentList : List<string>
{
    public int IndexOf(string value, StringComparison comparison)
    {
        return FindIndex(x => string.Equals(x, value, comparison));
    }

    /// <summary>Adds value unless the list holds it already (under comparison); true when added.</summary>
    public bool AddIfNotInList(string value, StringComparison comparison)
    {
        if (IndexOf(value, comparison) != -1)
        {
            return false;
        }
        Add(value);
        return true;
    }
}
