/*
 * Loads one of two embedded guide lists and turns it into sorted pairs for the current UI
 * language. LoadImplementationGuideListResource picks the resource by list kind and deserializes
 * its UTF-8 text into a PropertyBag. ParseImplementationGuidePropertySet reads that bag. It
 * expects a "<lang>.list" entry of comma-separated keys and one "<lang>.<key>" entry giving each
 * key's display name. Callers load first and then parse; the None kind yields null instead of a
 * bag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalviRio.Client.Profiles;
using RalviRio.Client.ProfileWizards;
using RalviRio.Common.Types;

sealed class ImplementationGuideReader
{
    public enum GuideListKind
    {
        None,
        Imap,
        Exchange
    }

    const string FilenameImap = "ImplementationGuideList.txt";
    const string FilenameExchange = "ImplementationGuideListExchange.txt";

    public static PropertyBag LoadImplementationGuideListResource(GuideListKind type)
    {
        PropertyBag propset = null;

        System.IO.Stream st = null;

        switch (type)
        {
            case GuideListKind.Imap:
                // The resource name is the namespace prefix plus the file name, looked up in the
                // assembly that contains GenericServerProfileWizardDialog.
                st = typeof(GenericServerProfileWizardDialog).Assembly.GetManifestResourceStream("RalviRio.Client.ProfileWizards." + FilenameImap);
                break;
            case GuideListKind.Exchange:
                st = typeof(GenericServerProfileWizardDialog).Assembly.GetManifestResourceStream("RalviRio.Client.ProfileWizards." + FilenameExchange);
                break;
            default:
                // None, and any value outside the enum, returns null before any stream is opened.
                return propset;
        }

        // Disposing the reader also disposes the resource stream once the whole text has been
        // read.
        using (System.IO.StreamReader sr = new System.IO.StreamReader(st, Encoding.UTF8))
        {
            propset = PropertyBag.Deserialize(sr.ReadToEnd());
        }

        return propset;
    }

    public static List<KeyValuePair<string, string>> ParseImplementationGuidePropertySet(PropertyBag propset)
    {
        List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

        // Only German is singled out; every other UI culture falls back to the "en" keys, so a
        // German UI reads "de.list".
        string language = CultureSetup.CurrentThreadUICultureIsGerman ? "de" : "en";

        string prop = propset[language + ".list"];

        if (prop != null)
        {
            // Empty pieces are dropped, so "a,,b" yields "a" and "b", and each piece is then
            // normalized before lookup.
            string[] lines = prop.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string item = TextNormalizer.Normalize(line);

                if (item == null)
                {
                    continue;
                }

                string name = propset[language + "." + item];

                // Keys without a display name for this language are skipped rather than shown
                // bare.
                if (name == null)
                {
                    continue;
                }

                list.Add(new KeyValuePair<string, string>(item, name));
            }
        }

        // Sorting is by display name, culture-aware and case-insensitive, so the result does not
        // keep the order of the list entry.
        list.Sort((a, b) => string.Compare(a.Value, b.Value, StringComparison.CurrentCultureIgnoreCase));

        return list;
    }
}
