/*
 * A list of strings (LDAP attribute names, addresses, command-line arguments) that the readable
 * server line builds with AddIfNotInList and searches with IndexOf under a given comparison.
 * (The namespaced twin's ArgumentList in RalviRio/Common/Utils is another class: a parsed command line.)
 * The client calls it AddressList.
 */
using System;
using System.Collections.Generic;

internal sealed class ArgumentList : List<string>
{
    public ArgumentList()
    {
    }

    public ArgumentList(IEnumerable<string> values)
        : base(values)
    {
    }

    public void Sort(StringComparison comparison)
    {
        Sort((x, y) => string.Compare(x, y, comparison));
    }

    /// <summary>The values joined by separator.</summary>
    public string Implode(string separator)
    {
        return string.Join(separator, this);
    }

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
