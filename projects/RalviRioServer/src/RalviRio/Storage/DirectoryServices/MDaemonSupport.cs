/*
 * Reads users, aliases, groups and group memberships from the configuration files of a locally
 * installed mail server and joins them into one MDaemonDomainInfo. The constructor must succeed
 * first: it fixes the installation folder, either given or read from the 32-bit and then the
 * 64-bit registry view, and parses the server version from an INI file. That version later decides
 * which of two group-file layouts ReadGroups and ReadGroupMemberships expect. GetDomainInfo is the
 * only public reader: it calls the private readers in turn, attaches aliases to users by mailbox
 * address, then creates groups and links users and groups both ways. All names and addresses are
 * lowercased on reading, so later lookups compare exact strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using av;

using az;

using dy;

using eq;

using hf;

using RalviRio.Common;
using RalviRio.Common.IO;
using RalviRio.Common.Types;

namespace RalviRio.Storage.DirectoryServices
{
    public sealed class MDaemonSupport : IDisposable
    {
        /// <summary>
        /// The installation folder that every file path is combined with; it is never null once the
        /// constructor returns.
        /// </summary>
        private string applicationPath;
        public Version MDaemonVersion;
        /// <summary>
        /// Used to decode user records and the group and alias files. The version INI is always
        /// read as UTF-8 without a BOM.
        /// </summary>
        public Encoding FileEncoding;

        /// <summary>
        /// A code page of 0 selects the system default ANSI encoding through the other constructor.
        /// </summary>
        public MDaemonSupport(string appPath, int codePage)
            : this(appPath, codePage != 0 ? Encoding.GetEncoding(codePage) : null)
        {
        }

        /// <summary>
        /// Throws MDaemonNotInstalled, naming this machine, when no folder is given and neither
        /// registry view has a non-blank value. A missing version INI file surfaces as the
        /// FileStream exception.
        /// </summary>
        public MDaemonSupport(string appPath, Encoding encoding)
        {
            applicationPath = appPath;
            FileEncoding = encoding ?? Encoding.Default;
            if (applicationPath == null)
            {
                applicationPath = StringExtensions.TrimToNull(RegistryHelper.GetString(Microsoft.Win32.RegistryHive.LocalMachine, StringTable.Get(238763), StringTable.Get(238812),
                                              Microsoft.Win32.RegistryView.Registry32));
                if (applicationPath == null)
                {
                    applicationPath = StringExtensions.TrimToNull(RegistryHelper.GetString(Microsoft.Win32.RegistryHive.LocalMachine, StringTable.Get(238763),
                                                  StringTable.Get(238812),
                                                  Microsoft.Win32.RegistryView.Registry64));
                }

                if (applicationPath == null)
                {
                    throw new Exception(SR.MDaemonNotInstalled(Environment.MachineName));
                }
            }

            using (FileStream iniStream = new FileStream(Path.Combine(applicationPath, StringTable.Get(238825)),
                                                    FileMode.Open, FileAccess.Read, FileShare.Read))
            using (
                StreamReader iniReader = new StreamReader(iniStream, EncodingHelper.Utf8NoBom))
            {
                // The version is read from a key with the same name as its section, compared
                // case-insensitively.
                string versionText = IniFileParser.Parse(iniReader).GetValue(StringTable.Get(37625), StringTable.Get(37625), null, StringComparison.OrdinalIgnoreCase);
                DebugLog.Info(StringTable.Get(238842), versionText);

                Match versionMatch = Regex.Match(versionText, StringTable.Get(238871),
                                        RegexOptions.None);
                if (!versionMatch.Success)
                {
                    throw new Exception(StringTable.Get(238888));
                }

                // The first capture group must be text that Version accepts. For example "13.5.1"
                // gives Major 13 and Minor 5, which is what the group readers test.
                MDaemonVersion = new Version(versionMatch.Groups[1].Value);
                DebugLog.Info(StringTable.Get(238941), MDaemonVersion);
            }
        }

        public void Dispose()
        {
        }

        public string AppPath => applicationPath;

        /// <summary>
        /// Reads the user file as records through RecordReader until Read returns -1. Records
        /// shorter than 235 bytes are skipped. Fields sit at fixed byte offsets: domain 0–44,
        /// mailbox 45–74, full name 75–104 and mail folder 105–194. Each is decoded with
        /// FileEncoding and trimmed to null.
        /// </summary>
        private List<MDaemonUserInfo> ReadUsers()
        {
            List<MDaemonUserInfo> users = new List<MDaemonUserInfo>();

            using (FileStream userStream = new FileStream(Path.Combine(applicationPath, StringTable.Get(238978)), FileMode.Open,
                                                    FileAccess.Read, FileShare.Read))
            {
                RecordReader recordReader = new RecordReader(userStream);

                byte[] buffer = new byte[1024];
                int length;
                while ((length = recordReader.Read(buffer)) != -1)
                {
                    if (length >= 235)
                    {
                        MDaemonUserInfo user = new MDaemonUserInfo();
                        user.Domain = StringExtensions.TrimToNull(FileEncoding.GetString(buffer, 0, 45));
                        user.Mailbox = StringExtensions.TrimToNull(FileEncoding.GetString(buffer, 45, 30));
                        // A record needs both a domain and a mailbox to become a user; Email is
                        // built as mailbox, separator and domain, all lowercased.
                        if (user.Domain != null && user.Mailbox != null)
                        {
                            user.Domain = user.Domain.ToLowerInvariant();
                            user.Mailbox = user.Mailbox.ToLowerInvariant();
                            user.Email = user.Mailbox + StringTable.Get(15874) + user.Domain;

                            user.FullName = StringExtensions.TrimToNull(FileEncoding.GetString(buffer, 75, 30));
                            user.MailDir = StringExtensions.TrimToNull(FileEncoding.GetString(buffer, 105, 90));

                            users.Add(user);
                        }
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Returns lowercased group name mapped to description, and an empty map when the group
        /// file does not exist. Groups without a description are left out, so GetDomainInfo never
        /// creates them.
        /// </summary>
        private Dictionary<string, string> ReadGroups()
        {
            var groups = new Dictionary<string, string>();

            string groupFile = Path.Combine(applicationPath, StringTable.Get(238995));
            if (File.Exists(groupFile))
            {
                using (FileStream groupStream = new FileStream(groupFile, FileMode.Open, FileAccess.Read,
                                                        FileShare.Read))
                using (StreamReader groupReader = new StreamReader(groupStream, FileEncoding))
                {
                    var iniFile = IniFileParser.Parse(groupReader);

                    // From version 13.5 on, each INI section is one group and its description is a
                    // named property. Earlier versions keep all groups in one section with values
                    // of the form "name;description".
                    if (MDaemonVersion.Major > 13
                        || MDaemonVersion.Major == 13
                        && MDaemonVersion.Minor >= 5)
                    {
                        foreach (IniFileSection section in iniFile.Sections)
                        {
                            string groupName = section.Name.ToLowerInvariant();
                            IniFileProperty property = Array.Find(section.Properties,
                                                  delegate(IniFileProperty item)
                                                  {
                                                      return
                                                          string.Compare(
                                                                         item.Name,
                                                                         StringTable.Get(74647),
                                                                         StringComparison.OrdinalIgnoreCase)
                                                          == 0;
                                                  });
                            if (property != null)
                            {
                                string description = property.Value;
                                if (!string.IsNullOrEmpty(description))
                                {
                                    // A later section with the same lowercased name overwrites the
                                    // earlier description.
                                    groups[groupName] = description;
                                }
                            }
                        }
                    }
                    else
                    {
                        IniFileSection section = iniFile.FindSection(StringTable.Get(239012),
                                                     StringComparison.OrdinalIgnoreCase);
                        if (section != null)
                        {
                            foreach (IniFileProperty property in section.Properties)
                            {
                                // The split is at the first ';', so a description may itself
                                // contain semicolons. Example: "Sales ; Team A" gives "sales" and
                                // "Team A".
                                int separatorIndex = property.Value.IndexOf(';');
                                if (separatorIndex != -1)
                                {
                                    string groupName =
                                        property.Value.Substring(0, separatorIndex).Trim().ToLowerInvariant();
                                    string description = property.Value.Substring(separatorIndex + 1).Trim();
                                    if (groupName.Length > 0 && description.Length > 0)
                                    {
                                        groups[groupName] = description;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Returns lowercased member address mapped to the group names it belongs to, using the
        /// same version switch and file as ReadGroups.
        /// </summary>
        private Dictionary<string, string[]> ReadGroupMemberships()
        {
            var memberships = new Dictionary<string, string[]>();

            string groupFile = Path.Combine(applicationPath, StringTable.Get(238995));
            if (File.Exists(groupFile))
            {
                using (FileStream groupStream = new FileStream(groupFile, FileMode.Open, FileAccess.Read,
                                                        FileShare.Read))
                using (StreamReader groupReader = new StreamReader(groupStream, FileEncoding))
                {
                    var iniFile = IniFileParser.Parse(groupReader);

                    if (MDaemonVersion.Major > 13
                        || MDaemonVersion.Major == 13
                        && MDaemonVersion.Minor >= 5)
                    {
                        foreach (IniFileSection section in iniFile.Sections)
                        {
                            string groupName = section.Name.ToLowerInvariant();

                            foreach (IniFileProperty property in section.Properties)
                            {
                                string memberAddress = property.Name.ToLowerInvariant();

                                // In the newer layout, only property names containing '@' count as
                                // members, and only when their value equals one fixed string.
                                if (memberAddress.IndexOf('@') != -1)
                                {
                                    if (property.Value == StringTable.Get(16410))
                                    {
                                        string[] groupNames;
                                        // The array is grown by copying so each address lists a
                                        // group once. Example: an address listed in sections "a"
                                        // and "b" ends with ["a", "b"].
                                        if (memberships.TryGetValue(memberAddress, out groupNames))
                                        {
                                            if (Array.IndexOf(groupNames, groupName) == -1)
                                            {
                                                string[] previousGroupNames = groupNames;
                                                groupNames = new string[previousGroupNames.Length + 1];
                                                Array.Copy(previousGroupNames, groupNames, previousGroupNames.Length);
                                                groupNames[groupNames.Length - 1] = groupName;
                                            }
                                        }
                                        else
                                        {
                                            groupNames = new string[] { groupName };
                                        }
                                        memberships[memberAddress] = groupNames;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        IniFileSection section = iniFile.FindSection(StringTable.Get(239021),
                                                     StringComparison.OrdinalIgnoreCase);
                        if (section != null)
                        {
                            foreach (IniFileProperty property in section.Properties)
                            {
                                string memberAddress = property.Name.ToLowerInvariant();
                                // In the older layout, the key is the member and the value is a
                                // space-separated group list; "Sales  Support" gives ["sales",
                                // "support"] because empty entries are removed. A repeated key
                                // replaces the earlier list.
                                string groupList = property.Value.ToLowerInvariant();
                                if (memberAddress.Length > 0 && groupList.Length > 0)
                                {
                                    memberships[memberAddress] = groupList.Split(new char[] { ' ' },
                                                                  StringSplitOptions.RemoveEmptyEntries);
                                }
                            }
                        }
                    }
                }
            }

            return memberships;
        }

        // returns a list of aliases -> local mailboxes
        private Dictionary<string, string> ReadAliases()
        {
            var aliases = new Dictionary<string, string>();

            string aliasFile = Path.Combine(applicationPath, StringTable.Get(239038));
            if (File.Exists(aliasFile))
            {
                using (FileStream aliasStream = new FileStream(aliasFile, FileMode.Open, FileAccess.Read,
                                                        FileShare.Read))
                using (StreamReader aliasReader = new StreamReader(aliasStream, FileEncoding))
                {
                    string line;
                    while ((line = aliasReader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length > 0 && line[0] != '#')
                        {
                            int separatorIndex = line.IndexOf('=');
                            if (separatorIndex != -1)
                            {
                                string alias = line.Substring(0, separatorIndex).Trim().ToLowerInvariant();
                                string mailbox = line.Substring(separatorIndex + 1).Trim().ToLowerInvariant();
                                if (alias.Length > 0 && mailbox.Length > 0)
                                {
                                    aliases[alias] = mailbox;
                                }
                            }
                        }
                    }
                }
            }

            return aliases;
        }

        /// <summary>
        /// The order of steps matters: users are read and sorted before aliases are attached, and
        /// groups must exist before memberships can link to them.
        /// </summary>
        public MDaemonDomainInfo GetDomainInfo()
        {
            var domainInfo = new MDaemonDomainInfo();
            domainInfo.Users = ReadUsers();
            domainInfo.Users.Sort((MDaemonUserInfo item1, MDaemonUserInfo item2) =>
                               string.Compare(item1.Email, item2.Email, StringComparison.OrdinalIgnoreCase));

            Dictionary<string, string> aliases = ReadAliases();
            foreach (string alias in aliases.Keys)
            {
                string mailbox = aliases[alias];
                // An alias whose target FindUser does not resolve to a user is dropped.
                MDaemonUserInfo aliasUser = domainInfo.FindUser(mailbox);
                if (aliasUser != null)
                {
                    aliasUser.Aliases.Add(alias);
                }
            }

            foreach (MDaemonUserInfo user in domainInfo.Users)
            {
                user.Aliases.Sort((k1, k2) => string.Compare(k1, k2, StringComparison.OrdinalIgnoreCase));
            }

            // Only groups returned by ReadGroups are created, so memberships naming a group
            // without a description are ignored below.
            var groups = ReadGroups();
            foreach (string groupName in groups.Keys)
            {
                MDaemonGroupInfo group = new MDaemonGroupInfo();
                group.Name = groupName;
                group.Description = groups[groupName];
                domainInfo.Groups.Add(group);
            }
            domainInfo.Groups.Sort(delegate(MDaemonGroupInfo item1, MDaemonGroupInfo item2)
            {
                return string.Compare(item1.Name, item2.Name, StringComparison.OrdinalIgnoreCase);
            });

            var memberships = ReadGroupMemberships();
            foreach (MDaemonUserInfo user in domainInfo.Users)
            {
                string[] groupNames;
                // Both the membership keys and user.Email are lowercased, so an exact dictionary
                // lookup matches them.
                if (memberships.TryGetValue(user.Email, out groupNames))
                {
                    foreach (string memberGroupName in groupNames)
                    {
                        // The group is found by exact name, and the link is recorded on both
                        // sides, the group's user list and the user's group list.
                        MDaemonGroupInfo group = domainInfo.Groups.Find(item => item.Name == memberGroupName);
                        if (group != null)
                        {
                            group.Users.Add(user);
                            user.Groups.Add(group);
                        }
                    }
                }
            }

            foreach (MDaemonGroupInfo group in domainInfo.Groups)
            {
                group.Users.Sort((k1, k2) => string.Compare(k1.Email, k2.Email, StringComparison.OrdinalIgnoreCase));
            }

            return domainInfo;
        }
    }
}
