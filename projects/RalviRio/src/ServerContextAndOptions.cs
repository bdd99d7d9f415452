/*
 * Declares contracts shared by server-side code. IServerContext gives the product type,
 * environment, locality, user, store service, property store and mailbox cache of a server
 * context. Small option interfaces let a settings object expose a thread limit, directory sync, a
 * user list filter (which includes the directory sync option) and deletion of flagged mails.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RalviRio.Common.Utility;
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using Rebex.Net;
using RalviRio.Common.Database;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Common;

public interface IServerContext
{
	ProductType ProductType { get; }
	EnvironmentInfo ServerEnvironmentInfo { get; }
	bool IsLocal { get; }
	string UserName { get; }
	IStoreService Service { get; }
	Dictionary<string, string> UserPrimarySmtpMappingDictByUserName();
	GlobalPropertyStore GlobalProperties { get; }
	MailboxCache MailboxCache { get; }
}

interface IThreadLimit
{
	int MaxThreads { get; set; }
}

interface IDirectorySyncOption
{
	bool PerformDirectorySync { get; set; }
}

interface IUserListFilter : IDirectorySyncOption
{
	bool UserListExclude { get; set; }
	List<string> UserList { get; }
}

interface IDeleteFlaggedOptions
{
	string DeleteCondition { get; set; }
	bool DeleteFlaggedMailsSupported { get; }
	bool DeleteFlaggedMails { get; set; }
	string DeleteFlaggedMailsCheckboxText { get; }
	string DeleteFlaggedMailsSummaryText { get; }
}
