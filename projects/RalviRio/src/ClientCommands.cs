/*
 * Turns console command names into actions on the current session, ClientContext.Current. Register
 * maps each name to a handler. The profile commands check the user's rights and find a profile by
 * ID or name. They can patch its properties from bracketed arguments, then run it on the server
 * through ApiInvoke or locally through a worker. Other handlers switch the debug logs on or off,
 * through the registry or live in the client or server, and set a few global properties. The
 * x-test commands measure RPC round trips, create numbered test users or add an e-mail generator
 * import profile.
 */
using RalviRio.Common.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
using System.Security.Cryptography;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

internal static class ClientCommands
{
    /// <summary>
    /// CommandRegistry only reaches a handler through the name given here; the list DoHelp prints
    /// is written out by hand and kept apart from these registrations.
    /// </summary>
    public static void Register()
    {
        CommandRegistry.Register("clear", DoClear);
        CommandRegistry.Register("debug-conn", DoDebugConn);
        CommandRegistry.Register("debuglog-browse", DoDebugLogBrowse);
        CommandRegistry.Register("debuglog-disable", DoDebugLogDisable);
        CommandRegistry.Register("debuglog-enable", DoDebugLogEnable);
        CommandRegistry.Register("export-execute", DoExportExecute);
        CommandRegistry.Register("export-list", DoExportList);
        CommandRegistry.Register("help", DoHelp);
        CommandRegistry.Register("import-execute", DoImportExecute);
        CommandRegistry.Register("import-list", DoImportList);
        CommandRegistry.Register("livelog-client-disable", DoLiveLogClientDisable);
        CommandRegistry.Register("livelog-client-enable", DoLiveLogClientEnable);
        CommandRegistry.Register("livelog-server-disable", DoLiveLogServerDisable);
        CommandRegistry.Register("livelog-server-enable", DoLiveLogServerEnable);
        CommandRegistry.Register("store-setprop", DoStoreSetProp);
        CommandRegistry.Register("user-list", DoUserList);
        CommandRegistry.Register("x-test-rpc", DoXTestRpc);
        CommandRegistry.Register("x-create-test-users", DoXCreateTestUsers);
        CommandRegistry.Register("x-create-emailgen-profile", DoXCreateEmailGenProfile);
    }

    private static void DoHelp(IConsole console, CommandArguments args)
    {
        console.WriteLine("");
        console.WriteLine("*** Client-side Commands ***");
        console.WriteLine("");
        console.WriteLine("clear");
        console.WriteLine("debug-conn");
        console.WriteLine("debuglog-browse");
        console.WriteLine("debuglog-disable");
        console.WriteLine("debuglog-enable");
        console.WriteLine("export-execute [--name=<profilename>] [--id=<profileid>] [--verbose] [--user=<username>] [--temp-name=<tempname>]");
        console.WriteLine("export-list");
        console.WriteLine("help");
        console.WriteLine("import-execute [--name=<profilename>] [--id=<profileid>] [--verbose] [--user=<username>] [--temp-name=<tempname>]");
        console.WriteLine("import-list [--user=<username>]");
        console.WriteLine("livelog-client-disable");
        console.WriteLine("livelog-client-enable");
        console.WriteLine("livelog-server-disable");
        console.WriteLine("livelog-server-enable");
        console.WriteLine("store-setprop --name=<name> [--value=<value>]");
        console.WriteLine("user-list");
        console.WriteLine("x-html-sanitizer-ui");
        console.WriteLine("x-mailbox-ui");
        console.WriteLine("x-server-worker-ui");
        console.WriteLine("");
        console.WriteLine("*** Server-side Commands (Management API) ***");
        console.WriteLine("");
        // The server's own command list comes from ApiHelp on the session and is trimmed so no
        // blank lines trail the output.
        console.WriteLine(ClientContext.Current.Intf.ApiHelp().Trim());
    }

    private static void DoClear(IConsole console, CommandArguments args)
    {
        console.Clear();
    }

    private static void DoDebugConn(IConsole console, CommandArguments args)
    {
        // Only the in-process flag is set; nothing is written to the registry, so it lasts until
        // this client exits.
        DebugLog.Enabled = true;
        console.WriteLine("Connection debug log enabled for this process and for server-side tasks manually run by this process.");
    }

    private static void DoDebugLogBrowse(IConsole console, CommandArguments args)
    {
        string s = EnvironmentBootstrap.GetDirectory();
        // The directory is wrapped in quotes so a path with spaces reaches Explorer as one
        // argument.
        Process.Start("explorer.exe", "\"" + s + "\"");
    }

    private static void DoDebugLogDisable(IConsole console, CommandArguments args)
    {
        // The value goes to the machine-wide key in the 32-bit registry view, so processes that
        // read that view see it; as the message says, it takes effect only after a restart.
        RegistryReader.SetStringValue(RegistryHive.LocalMachine, @"Software\zaldatix\RalviRio", "Debug Logging", "0", RegistryView.Registry32);
        console.WriteLine("Local debug logging is disabled. Please restart client and/or server.");
    }

    private static void DoDebugLogEnable(IConsole console, CommandArguments args)
    {
        RegistryReader.SetStringValue(RegistryHive.LocalMachine, @"Software\zaldatix\RalviRio", "Debug Logging", "1", RegistryView.Registry32);
        console.WriteLine("Local debug logging is enabled. Please restart client and/or server.");
    }

    private static void DoLiveLogClientEnable(IConsole console, CommandArguments args)
    {
        // Unlike the debuglog commands, this changes the client's live log at once, with no
        // registry write or restart.
        Logger.SetLiveDebugLogEnabled(true);
        console.WriteLine("Client live debug log is enabled.");
    }

    private static void DoLiveLogClientDisable(IConsole console, CommandArguments args)
    {
        Logger.SetLiveDebugLogEnabled(false);
        console.WriteLine("Client live debug log is disabled.");
    }

    private static void DoLiveLogServerEnable(IConsole console, CommandArguments args)
    {
        // The server's live log is switched through the session, so it needs a working connection.
        ClientContext.Current.Intf.ServerLiveDebugLogSetEnabled(true);
        console.WriteLine("Server live debug log is enabled.");
    }

    private static void DoLiveLogServerDisable(IConsole console, CommandArguments args)
    {
        ClientContext.Current.Intf.ServerLiveDebugLogSetEnabled(false);
        console.WriteLine("Server live debug log is disabled.");
    }

    private static void DoImportList(IConsole console, CommandArguments args)
    {
        InternalProfileList(console, args, ProfileCommandType.Archive);
    }

    private static void DoExportList(IConsole console, CommandArguments args)
    {
        InternalProfileList(console, args, ProfileCommandType.Export);
    }

    private static void DoImportExecute(IConsole console, CommandArguments args)
    {
        InternalProfileExecute(console, args, ProfileCommandType.Archive);
    }

    private static void DoExportExecute(IConsole console, CommandArguments args)
    {
        InternalProfileExecute(console, args, ProfileCommandType.Export);
    }

    /// <summary>
    /// Listing needs the right to modify profiles, not the right to run them; admins pass. The user
    /// argument defaults to the signed-in user. Import lists profiles of both types 'I' and 'B',
    /// export only 'E'. The combined list is sorted before printing.
    /// </summary>
    private static void InternalProfileList(IConsole console, CommandArguments args, ProfileCommandType profileCommandType)
    {
        UserRights requiredRights = (profileCommandType == ProfileCommandType.Archive) ? UserRights.ModifyImportProfiles : UserRights.ModifyExportProfiles;

        if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(requiredRights))
        {
            throw new ServerAccessDeniedException("Access denied.");
        }

        string userName = args["user"] ?? ClientContext.Current.UserName;
        ProfileList profiles = new ProfileList();

        if (profileCommandType == ProfileCommandType.Archive)
        {
            profiles.AddRange(ClientContext.Current.Intf.ProfileList(userName, 'I'));
            profiles.AddRange(ClientContext.Current.Intf.ProfileList(userName, 'B'));
        }
        else
        {
            profiles.AddRange(ClientContext.Current.Intf.ProfileList(userName, 'E'));
        }

        profiles.Sort();

        foreach (ProfileInfo profile in profiles)
        {
            // Each row is the ID right-aligned in five characters, two spaces and the name; ID 42
            // prints as "   42  Mailbox".
            console.WriteLine(profile.ProfileID.Value.ToString(CultureInfo.InvariantCulture).PadLeft(5) + "  " + profile.Name);
        }
    }

    /// <summary>
    /// Arguments named in square brackets, such as "[password]", are profile properties to
    /// overwrite for this run. Their presence raises the needed rights, forces a temporary profile
    /// and decides the generated temporary name. The profile then runs on the server or locally.
    /// </summary>
    private static void InternalProfileExecute(IConsole console, CommandArguments args, ProfileCommandType profileCommandType)
    {
        List<string> patchPropertyNames = new List<string>();

        foreach (string argumentName in args.ArgumentNames)
        {
            // The length of at least 3 ensures at least one character between the brackets; a name
            // that normalizes to null is dropped.
            if ((argumentName.Length >= 3) && (argumentName[0] == '[') && (argumentName[argumentName.Length - 1] == ']'))
            {
                string argumentName1 = TextNormalizer.Normalize(argumentName.Substring(1, argumentName.Length - 2));
                
                if (argumentName1 != null)
                {
                    patchPropertyNames.Add(argumentName1);
                }
            }
        }

        // Running needs Import or Export; patching properties also needs the matching modify
        // right, because the run uses changed settings.
        UserRights requiredRights = (profileCommandType == ProfileCommandType.Archive) ? UserRights.Import : UserRights.Export;
        if (patchPropertyNames.Count > 0)
        {
            requiredRights |= ((profileCommandType == ProfileCommandType.Archive) ? UserRights.ModifyImportProfiles : UserRights.ModifyExportProfiles);
        }

        if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(requiredRights))
        {
            throw new ServerAccessDeniedException("Access denied.");
        }

        console.Verbose = args.ArgumentSpecified("verbose");

        string userName = args["user"] ?? ClientContext.Current.UserName;

        string profileName = args["name"];
        long profileID = -1;
        if (args["id"] != null)
        {
            // Convert.ToInt64 throws on a non-numeric id, and an id of -1 is treated as not given.
            profileID = Convert.ToInt64(args["id"]);
        }

        // Exactly one of name and id must be given: name alone gives true == false, which passes,
        // while both or neither throw.
        if ((profileName != null) == (profileID != -1))
        {
            throw new ApplicationException("Either name or id has to be specified.");
        }

        string tempName = args["temp-name"];

        // The command kind fixes which profile types are accepted, so an export profile cannot be
        // run through import-execute.
        char[] profileTypesToCheck = (profileCommandType == ProfileCommandType.Archive) ? new[] { 'I', 'B' } : new[] { 'E' };

        ProfileInfo profileInfo;

        if (profileID != -1)
        {
            // A lookup by ID ignores the user argument, and a profile of the wrong type is refused
            // with an access-denied error.
            profileInfo = ClientContext.Current.Intf.ProfileGetInfo(profileID);
            if (Array.IndexOf(profileTypesToCheck, profileInfo.Type) == -1)
            {
                throw new ServerAccessDeniedException();
            }
        }
        else
        {
            var profiles = new ProfileList();
            foreach (char profileType in profileTypesToCheck)
            {
                profiles.AddRange(ClientContext.Current.Intf.ProfileList(userName, profileType));
            }
            profileInfo = profiles.FindByName(profileName, true);
        }

        // If no temporary profile name has been specified on the command line, generate one
        // from the user-specified properties.
        StringBuilder sb = new StringBuilder();

        // The delegate gets the profile's property bag and overwrites each patched property with
        // its normalized argument value. It also builds the generated temporary name in sb.
        Profile2 profileConfiguration = Profile2.FromProfileInfo(new RpcProfileAdapter(ClientContext.Current), profileInfo, delegate(PropertyBag properties)
        {
            foreach (var patchPropertyName in patchPropertyNames)
            {
                string propValue = TextNormalizer.Normalize(args["[" + patchPropertyName + "]"]);

                console.WriteLine("Setting profile property \"{0}\" to \"{1}\"", patchPropertyName, propValue ?? string.Empty);
                properties[patchPropertyName] = propValue;

                // The name starts with the profile ID, then adds "+name=value" per patch. Profile
                // 42 with [folder]=Inbox and [password]=x gives
                // "42+folder=Inbox+password=********". A null value leaves "name=" empty.
                if (sb.Length == 0)
                {
                    sb.Append(profileInfo.ProfileID.Value.ToString(CultureInfo.InvariantCulture));
                }
                sb.Append('+');
                sb.Append(patchPropertyName);
                sb.Append('=');
                if (propValue != null)
                {
                    if (patchPropertyName == "password")
                    {
                        sb.Append("********");
                    }
                    else
                    {
                        sb.Append(propValue);
                    }
                }
            }
        });

        // An explicit --temp-name wins over the generated one; with no patches and no --temp-name
        // the stored profile runs as it is.
        if ((sb.Length > 0) && (tempName == null))
        {
            tempName = sb.ToString();
        }

        if (tempName != null)
        {
            // Clearing the ID makes the run use an unsaved copy under the temporary name rather
            // than the stored profile.
            profileConfiguration.ProfileID = null;
            profileConfiguration.Name = tempName;
        }

        profileConfiguration.CheckExecutionTypeConsistency();

        // Server-side profiles are sent to the server as API commands; all others run in this
        // process through a worker.
        if (profileConfiguration.RunOnServerSide)
        {
            if (tempName != null)
            {
                console.WriteLine("The chosen profile is a server-side profile. Calling the RunTemporaryProfile API command.");

                ProfileInfo tmpProfileInfo = profileConfiguration.ToProfileInfo();
                // The serialized copy must carry no ID and the temporary name; otherwise the
                // command throws before anything is sent.
                if (tmpProfileInfo.ProfileID != null)
                {
                    throw new InvalidOperationException();
                }
                if (tmpProfileInfo.Name != tempName)
                {
                    throw new InvalidOperationException();
                }
                PropertyBag props = new PropertyBag();
                // The password is included only while this copy is serialized and is turned off in
                // finally, even when serialization throws.
                tmpProfileInfo.IncludePasswordWhenSerializing = true;

                try
                {
                    props["properties"] = JsonSerializer2.ToString(tmpProfileInfo);
                }
                finally
                {
                    tmpProfileInfo.IncludePasswordWhenSerializing = false;
                }

                props["raw"] = "true";
                // RunWithTerminal supplies the terminal ID that ApiInvoke receives; a non-empty
                // string result is printed afterwards.
                string retValue = (string)console.RunWithTerminal(new TerminalRunDelegate((terminalID) =>
                {
                    return ClientContext.Current.Intf.ApiInvoke(terminalID, "RunTemporaryProfile", props);
                }));

                if (!string.IsNullOrEmpty(retValue))
                {
                    console.WriteLine(retValue);
                }
            }
            else
            {
                console.WriteLine("The chosen profile is a server-side profile. Calling the RunProfile API command.");

                PropertyBag props = new PropertyBag();
                // This branch is reached only without a temporary name, which means no patches, so
                // the server runs its stored settings by ID.
                props["id"] = profileConfiguration.ProfileID.Value.ToString(CultureInfo.InvariantCulture);

                string retValue = (string)console.RunWithTerminal(new TerminalRunDelegate((terminalID) =>
                {
                    return ClientContext.Current.Intf.ApiInvoke(terminalID, "RunProfile", props);
                }));

                if (!string.IsNullOrEmpty(retValue))
                {
                    console.WriteLine(retValue);
                }
            }
        }
        else
        {
            // The worker is built from the possibly patched configuration; for a temporary profile
            // its ProfileID is null.
            ProfileWorker worker = profileConfiguration.CreateWorker();

            console.RunWorker(worker, profileConfiguration.ProfileID);
        }
    }

    private static void DoStoreSetProp(IConsole console, CommandArguments args)
    {
        string name = args.RequireArgument("name");
        string value = TextNormalizer.Normalize(args["value"]);

        // Only these property names are accepted; any other name throws for "name".
        if (
            (name == "public.arcclient.skipMimeContentConversionFailed") ||
            (name == "public.arcclient.skipVirusDetected") ||
            (name == "public.arcclient.skipEwsErrorItemNotFound") ||
            (name == "public.arcclient.skipGraphErrorItemNotFound") ||
            (name == "public.arcclient.skipGraphContentConversionFailed") ||
            (name == "public.backup.hideNotDetectedWarningMessage"))
        {
            // A value must be absent or exactly GlobalPropertyStore.TrueValue or FalseValue;
            // anything else throws for "value".
            if ((value != null) && (value != GlobalPropertyStore.TrueValue) && (value != GlobalPropertyStore.FalseValue))
            {
                throw new ArgumentOutOfRangeException("value");
            }
        }
        else
        {
            throw new ArgumentOutOfRangeException("name");
        }

        // No reason is passed, so no audit reason accompanies the change.
        ClientContext.Current.StoreSetGlobalProperty(name, value, null);
    }

    private static void DoUserList(IConsole console, CommandArguments args)
    {
        UserInfoList users = ClientContext.Current.Intf.UserList(false, false);
        users.Sort();

        foreach (var user in users)
        {
            console.WriteLine(user.UserName);
        }
    }

    /// <summary>
    /// Builds the request stream as compressible bytes (every byte 123) followed by random bytes
    /// and hashes it. TestRpc then sends it and receives a reply of the requested sizes with the
    /// server's hash. The reply's recomputed hash must match, which checks both directions of the
    /// transfer.
    /// </summary>
    private static void InternalXTestRpc(long inputCompressableBytes, long inputUncompressableBytes, long outputCompressableBytes, long outputUncompressableBytes)
    {
        using (MSMemoryStream inputStream = new MSMemoryStream(inputCompressableBytes + inputUncompressableBytes))
        {
            byte[] block = new byte[4096];

            if (inputCompressableBytes > 0)
            {
                for (int i = 0; i < block.Length; i++)
                {
                    block[i] = (byte) 123;
                }

                while (inputCompressableBytes > 0)
                {
                    // The final block is partial: 5000 bytes are written as 4096 and then 904.
                    int cb = (int)Math.Min(inputCompressableBytes, block.Length);
                    inputStream.Write(block, 0, cb);
                    inputCompressableBytes -= cb;
                }
            }

            if (inputUncompressableBytes > 0)
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    while (inputUncompressableBytes > 0)
                    {
                        // The whole block is refilled with random bytes each round, but only cb of
                        // them are written.
                        rng.GetBytes(block);
                        int cb = (int)Math.Min(inputUncompressableBytes, block.Length);
                        inputStream.Write(block, 0, cb);
                        inputUncompressableBytes -= cb;
                    }
                }
            }

            // Writing leaves the position at the end, so it is reset before hashing and again
            // before sending, because hashing reads to the end.
            inputStream.Seek(0, SeekOrigin.Begin);
            string inputHash = StreamCopier.ComputeHash(inputStream);

            inputStream.Seek(0, SeekOrigin.Begin);
            ClientContext.Current.Intf.TestRpc(inputStream, inputHash, outputCompressableBytes, outputUncompressableBytes, out MSMemoryStream returnedStream, out string returnedStreamHash);
            using (returnedStream)
            {
                returnedStream.Seek(0, SeekOrigin.Begin);
                var returnedStreamComputedHash = StreamCopier.ComputeHash(returnedStream);
                // A mismatch means the returned data differs from what the server hashed, and the
                // command fails with a ServerException.
                if (returnedStreamComputedHash != returnedStreamHash)
                {
                    throw new ServerException("The computed output data hash does not match the received output data hash.");
                }
            }
        }
    }

    /// <summary>
    /// Three timed rounds: per-call overhead with empty payloads, then 1 MiB each way of constant
    /// bytes, then 1 MiB of random bytes. These show how much compression helps. Each prints its
    /// elapsed TimeSpan.
    /// </summary>
    private static void DoXTestRpc(IConsole console, CommandArguments args)
    {
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        stopwatch.Reset();
        stopwatch.Start();
        for (int i = 0; i < 1000; i++)
        {
            InternalXTestRpc(0, 0, 0, 0);
        }
        stopwatch.Stop();
        console.WriteLine("{0} - 1,000 zero-byte calls", stopwatch.Elapsed);

        stopwatch.Reset();
        stopwatch.Start();
        for (int i = 0; i < 10; i++)
        {
            InternalXTestRpc(1 * 1024 * 1024, 0, 1 * 1024 * 1024, 0);
        }
        stopwatch.Stop();
        console.WriteLine("{0} - 10 one-megabyte compressable calls", stopwatch.Elapsed);

        stopwatch.Reset();
        stopwatch.Start();
        for (int i = 0; i < 10; i++)
        {
            InternalXTestRpc(0, 1 * 1024 * 1024, 0, 1 * 1024 * 1024);
        }
        stopwatch.Stop();
        console.WriteLine("{0} - 10 one-megabyte uncompressable calls", stopwatch.Elapsed);
    }

    private static void DoXCreateTestUsers(IConsole console, CommandArguments args)
    {
        // int.Parse throws on a missing or non-numeric count; a count of 0 or less creates
        // nothing.
        int count = int.Parse(args.RequireArgument("count"));
        // The user list is read once before the loop and is not refreshed while users are added.
        UserInfoList userInfos = ClientContext.Current.Intf.UserList(false, false);

        string userPassword = "Password1!";

        for (int i = 1; i <= count; i++)
        {
            // Numbers are zero-padded to four digits: 7 gives "user0007", while 12345 gives
            // "user12345".
            string userName = "user" + i.ToString(CultureInfo.InvariantCulture).PadLeft(4, '0');
            if (!userInfos.ContainsUserName(userName))
            {
                // Every test user gets the same fixed password, no rights, no login privilege and
                // integrated authentication.
                ClientContext.Current.Intf.UserAdd(
                    userName,
                    userPassword,
                    null,
                    null,
                    false,
                    UserRights.None,
                    LoginPrivilege.None,
                    AuthenticationMode.Integrated
                );
                console.WriteLine(userName + " created");
            }
            else
            {
                console.WriteLine(userName + " already exists");
            }
        }
    }

    private static void DoXCreateEmailGenProfile(IConsole console, CommandArguments args)
    {
        EmailGeneratorImportProfile conn = new EmailGeneratorImportProfile(new RpcProfileAdapter(ClientContext.Current));

        ProfileInfo profileInfo = conn.ToProfileInfo();

        string name = "E-mail Generator";
        // The profile is added as an import profile ('I') of the signed-in user with manual
        // server-side execution. The name is passed by ref, so the message prints the name the
        // call leaves in it.
        ClientContext.Current.Intf.ProfileAdd(ClientContext.Current.UserName, 'I', profileInfo.Connector, ref name, conn.Properties, ServerSideExecution2.CreateManual().Serialize());

        console.WriteLine("The profile '{0}' has been created.", name);
    }

    /// <summary>
    /// Archive stands for the import commands (profile types 'I' and 'B', Import rights); Export
    /// stands for type 'E' and Export rights.
    /// </summary>
    private enum ProfileCommandType
    {
        Archive = 0,
        Export = 1
    }
}
