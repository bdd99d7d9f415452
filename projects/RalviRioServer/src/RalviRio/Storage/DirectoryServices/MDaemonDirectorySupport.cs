/*
 * Holds mail server user and group records as plain mutable objects. A group keeps a list of its
 * users and a user keeps its aliases and the groups it belongs to, so the two types refer to each
 * other. Both constructors start every list empty rather than null, so callers can add to it at
 * once. The setters accept any list, including null, and keep the reference they are given.
 */
using System.Collections.Generic;

namespace RalviRio.Storage.DirectoryServices
{
    /// <summary>
    /// Group record whose Users list is filled by whoever builds the group; nothing here keeps it
    /// in step with the Groups list of each user.
    /// </summary>
    public sealed class MDaemonGroupInfo
    {
        public MDaemonGroupInfo()
        {
            Users = new List<MDaemonUserInfo>();
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        private string name;

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        private string description;

        /// <summary>
        /// Setting this replaces the list reference, so a list handed to two groups would be
        /// changed through both of them.
        /// </summary>
        public System.Collections.Generic.List<MDaemonUserInfo> Users
        {
            get
            {
                return users;
            }
            set
            {
                users = value;
            }
        }
        private System.Collections.Generic.List<MDaemonUserInfo> users;
    }

    /// <summary>
    /// User record of a mail server; Domain, Mailbox and Email are stored separately, and no code
    /// here derives one from the others.
    /// </summary>
    public sealed class MDaemonUserInfo
    {
        public MDaemonUserInfo()
        {
            Aliases = new List<string>();
            Groups = new List<MDaemonGroupInfo>();
        }

        public string Domain
        {
            get
            {
                return domain;
            }
            set
            {
                domain = value;
            }
        }
        private string domain;

        public string Mailbox
        {
            get
            {
                return mailbox;
            }
            set
            {
                mailbox = value;
            }
        }
        private string mailbox;

        public string FullName
        {
            get
            {
                return fullName;
            }
            set
            {
                fullName = value;
            }
        }
        private string fullName;

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }
        private string email;

        public string MailDir
        {
            get
            {
                return mailDir;
            }
            set
            {
                mailDir = value;
            }
        }
        private string mailDir;

        /// <summary>
        /// Extra addresses of the user, one string each; the list starts empty.
        /// </summary>
        public System.Collections.Generic.List<string> Aliases
        {
            get
            {
                return aliases;
            }
            set
            {
                aliases = value;
            }
        }
        private System.Collections.Generic.List<string> aliases;

        /// <summary>
        /// Back-references to the groups that hold this user, kept separately from the Users list
        /// of each group.
        /// </summary>
        public System.Collections.Generic.List<MDaemonGroupInfo> Groups
        {
            get
            {
                return groups;
            }
            set
            {
                groups = value;
            }
        }
        private System.Collections.Generic.List<MDaemonGroupInfo> groups;
    }
}
