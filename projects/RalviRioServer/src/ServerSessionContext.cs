/*
 * Presents a SessionContext as an IMailboxConnection that reports itself as local. Environment
 * info, the user name and a GlobalPropertyStore are fetched once in the constructor. The explicit
 * interface members then return these stored values. The mailbox cache is stored as given, without
 * a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

internal sealed class ServerSessionContext : IMailboxConnection
{
    private readonly SessionContext _service;
    private readonly EnvironmentInfo _serverEnvironmentInfo;
    private readonly string _userName;
    private readonly StoreProperties _properties;
    private readonly IMailboxCache _mailboxCache;

    /// <summary>
    /// The constructor calls the service twice, so a failure in either call makes construction
    /// fail.
    /// </summary>
    public ServerSessionContext(SessionContext service, IMailboxCache mailboxCache)
    {
        if (service == null)
        {
            throw new ArgumentNullException("service");
        }

        this._service = service;
        this._mailboxCache = mailboxCache;
        this._serverEnvironmentInfo = this._service.ServerGetEnvironmentInfo();
        this._userName = this._service.SessionGetUserName();
        this._properties = new GlobalPropertyStore(this._service);
    }

    ProductType IMailboxConnection.ProductType
    {
        get
        {
            return this._serverEnvironmentInfo.ProductType;
        }
    }

    EnvironmentInfo IMailboxConnection.ServerEnvironmentInfo
    {
        get
        {
            return this._serverEnvironmentInfo;
        }
    }

    bool IMailboxConnection.IsLocal
    {
        get
        {
            return true;
        }
    }

    string IMailboxConnection.UserName
    {
        get
        {
            return this._userName;
        }
    }

    SessionContext IMailboxConnection.Service
    {
        get
        {
            return this._service;
        }
    }

    /// <summary>
    /// The service returns lines that alternate between a user name and an email address: four
    /// lines give two entries, and three lines throw InvalidDataException. An empty string gives an
    /// empty dictionary. If a user name repeats, the later address replaces the earlier one.
    /// </summary>
    Dictionary<string, string> IMailboxConnection.UserPrimarySmtpMappingDictByUserName()
    {
        string mapping = _service.UserPrimarySmtpMappingDict();

        var dict = new Dictionary<string, string>();

        using (var reader = new StringReader(mapping))
        {
            string userName;
            while ((userName = reader.ReadLine()) != null)
            {
                string emailAddress = reader.ReadLine();
                if (emailAddress == null)
                {
                    throw new InvalidDataException();
                }

                dict[userName] = emailAddress;
            }
        }

        return dict;
    }

    StoreProperties IMailboxConnection.GlobalProperties
    {
        get
        {
            return this._properties;
        }
    }

    IMailboxCache IMailboxConnection.MailboxCache
    {
        get
        {
            return this._mailboxCache;
        }
    }
}
