/*
 * Exposes the server's administrative API as static methods tagged with ApiMethod names, each
 * taking the service and the call context followed by attributed request parameters. Most methods
 * check their inputs with MSParametersValidationUtility or a local parser, call an
 * IRalviRioService operation, and reshape the result into Newtonsoft JObject or JArray output; a
 * few return service objects unchanged. Long operations run through
 * ApiHelpers.RunBackgroundWorkerWithPercentProgress, which supplies the job manager the service
 * call needs, while profile runs are polled by RunProfileInternal, which copies progress, status
 * text and log lines into the context. The Rights and FolderAccesses tables translate flag enums
 * to and from the comma-separated privilege strings the API uses. Setters that change a single
 * field of a user or job first read the current record and then write it back whole.
 */
using RalviRio.Api;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Common.Types.Compliance;
using RalviRio.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace RalviRio.Api
{
    /// <summary>
    /// These methods provide access to all functionalities of RalviRio Server.
    /// </summary>
    public static class ApiMethods
    {
        /// <summary>
        /// Maps each UserRights flag to its name in privilege strings. GetUserPrivilegesFromArray
        /// looks names up here by exact, case-sensitive match to build a flag set, and GetUserInfo
        /// walks the array in this order to list a non-admin user's rights, so the array order is
        /// the output order. "Admin" is not an entry; it is handled separately as a role that
        /// expands to UserRights.All.
        /// </summary>
        private static readonly KeyValuePair<UserRights, String>[] Rights = new KeyValuePair<UserRights, String>[]
        {
            new KeyValuePair<UserRights, String>(UserRights.Login, "Login"),
            new KeyValuePair<UserRights, String>(UserRights.ChangePassword, "ChangePassword"),
            new KeyValuePair<UserRights, String>(UserRights.Import, "Import"),
            new KeyValuePair<UserRights, String>(UserRights.ModifyImportProfiles, "ModifyImportProfiles"),
            new KeyValuePair<UserRights, String>(UserRights.Export, "Export"),
            new KeyValuePair<UserRights, String>(UserRights.ModifyExportProfiles, "ModifyExportProfiles"),
            new KeyValuePair<UserRights, String>(UserRights.Delete, "Delete")
        };

        /// <summary>
        /// Plays the same role for folder privileges: GetUserFolderAccessFromArray turns "Read",
        /// "Write" and "Delete" into FolderAccess flags, and GetUserInfo emits them in this order
        /// for each folder in a user's access list.
        /// </summary>
        private static readonly KeyValuePair<FolderAccess, String>[] FolderAccesses = new KeyValuePair<FolderAccess, String>[]
        {
            new KeyValuePair<FolderAccess, String>(FolderAccess.Read, "Read"),
            new KeyValuePair<FolderAccess, String>(FolderAccess.Write, "Write"),
            new KeyValuePair<FolderAccess, String>(FolderAccess.Delete, "Delete")
        };

        /// <summary>
        /// Parses a day name case-insensitively after trimming, so " FRIDAY " becomes
        /// DayOfWeek.Friday. Numeric text such as "5" is rejected even though Enum.Parse would
        /// accept it, because the value must first match one of the enum names. Any other value
        /// raises ArgumentOutOfRangeException that names the parameter and lists the valid names.
        /// </summary>
        private static DayOfWeek GetDayOfWeek(String value, String parameterName)
        {
            var trimmedValue = value.Trim();
            // Lower-casing only shapes the list shown in the error message; the Contains check
            // below ignores case anyway.
            var validNames = Enum.GetNames(typeof(DayOfWeek)).Select((name) => name.ToLowerInvariant());

            if (validNames.Contains(trimmedValue, StringComparer.InvariantCultureIgnoreCase))
                return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), trimmedValue, true);

            throw new ArgumentOutOfRangeException(parameterName, String.Format("Value of parameter '{0}' is not valid. Valid values are: {1}", parameterName, String.Join(", ", validNames)));
        }

        /// <summary>
        /// Returns the server GUID and the machine name, both as reported by the service.
        /// </summary>
        [ApiMethod("GetServerInfo")]
        public static Object GetServerInfo(IRalviRioService service, ApiCallContext context)
        {
            return new JObject()
            {
                { "serverId", service.GetServerGuid() },
                { "machineName", service.GetMachineName() }
            };
        }

        /// <summary>
        /// Builds a nested JSON view of the service configuration: plain settings at the top level,
        /// the TLS certificate thumbprint in its own object, and an "endpoints" object with one
        /// entry per listener.
        /// </summary>
        [ApiMethod("GetServiceConfiguration")]
        public static Object GetServiceConfiguration(IRalviRioService service, ApiCallContext context)
        {
            var configuration = service.GetConfiguration();
            var obj = new JObject()
            {
                { "dataDirectory", configuration.DataDirectory },
                { "auditLogType", configuration.AuditLogType.ToString() },
                { "machineName", MSSystemUtility.GetMachineName() },
                { "imapServerConnectionDebugLogEnabled", configuration.ImapServerConnectionDebugLogEnabled },
                {
                    "tlsCertificate",
                    new JObject()
                    {
                        { "thumbprint", configuration.TlsCertificateThumbprint }
                    }
                }
            };

            var endpointsObject = new JObject();
            obj["endpoints"] = endpointsObject;

            // Every endpoint is rendered the same way by GetEndpointJObject under a fixed key, so
            // clients can read all five entries with one shape.
            endpointsObject["fastRpc"] = GetEndpointJObject(configuration.EndpointFastRpc);
            endpointsObject["https"] = GetEndpointJObject(configuration.EndpointHttps);
            endpointsObject["imap"] = GetEndpointJObject(configuration.EndpointImap);
            endpointsObject["imaps"] = GetEndpointJObject(configuration.EndpointImaps);
            endpointsObject["apiViaHttps"] = GetEndpointJObject(configuration.EndpointApiViaHttps);

            return obj;
        }

        /// <summary>
        /// Reports the enabled flag and a "host:port" string. A null host becomes an empty host
        /// part, so an endpoint without a host on port 143 is shown as ":143".
        /// </summary>
        private static JObject GetEndpointJObject(ServiceConfiguration.Endpoint endpoint)
        {
            return new JObject()
            {
                { "enabled", endpoint.Enabled },
                { "url", (endpoint.Host ?? "") + ":" + endpoint.Port.ToString() },
            };
        }

        /// <summary>
        /// Lists current sessions with client details; both timestamps are written by XmlConvert in
        /// UTC mode, giving ISO 8601 strings that do not depend on the server's time zone.
        /// </summary>
        [ApiMethod("GetActiveSessions")]
        public static Object GetActiveSessions(IRalviRioService service, ApiCallContext context)
        {
            var result = new JArray();

            foreach (var session in service.GetActiveSessions())
            {
                var obj = new JObject();
                obj["userName"] = session.UserName;
                obj["machineName"] = session.MachineName;
                obj["userAgent"] = session.UserAgent;
                obj["ipAddress"] = session.IPAddress;
                obj["createdUtc"] = XmlConvert.ToString(session.CreatedUtc, XmlDateTimeSerializationMode.Utc);
                obj["lastAccessTimeUtc"] = XmlConvert.ToString(session.LastAccessTimeUtc, XmlDateTimeSerializationMode.Utc);

                result.Add(obj);
            }

            return result;
        }

        /// <summary>
        /// Returns each supported time zone as an id/name pair, in the order
        /// TimeZoneEx.GetSupportedTimeZones yields them.
        /// </summary>
        [ApiMethod("GetTimeZones")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetTimeZones(IRalviRioService service, ApiCallContext context)
        {
            var result = new JArray();

            foreach (var pair in TimeZoneEx.GetSupportedTimeZones())
            {
                var obj = new JObject();
                obj["id"] = pair.Key;
                obj["name"] = pair.Value;

                result.Add(obj);
            }

            return result;
        }

        [ApiMethod("RenewMasterKey")]
        public static void RenewMasterKey(IRalviRioService service, ApiCallContext context)
        {
            // Renewal runs inside the background worker helper, which gets both service and
            // context and hands service.RenewMasterKey the job manager it requires.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.RenewMasterKey(jobManager));
        }

        /// <summary>
        /// Sends a status report covering a named period to a comma-separated list of recipients,
        /// using the given time zone wrapped in MSTimeZoneInfo.
        /// </summary>
        [ApiMethod("SendStatusReport")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SendStatusReport(IRalviRioService service, ApiCallContext context,
            [ApiParameter("timespan")] String timespan, [ApiParameter("timeZoneId")] TimeZoneInfo timeZoneInfo,
            [ApiParameter("recipients")] String recipients)
        {
            // timespan is compared against every DateRangeType name ignoring case, so any casing
            // of a member name selects that member. When nothing matches, dateRangeType stays null
            // and that null is passed on to the service instead of being rejected here.
            var dateRangeTypeStrings = Enum.GetNames(typeof(DateRangeType));
            DateRangeType? dateRangeType = null;
            foreach (var name in dateRangeTypeStrings)
            {
                if (name.ToLower() == timespan.ToLower())
                {
                    dateRangeType = (DateRangeType)Enum.Parse(typeof(DateRangeType), name);
                    break;
                }
            }

            var rec = recipients.SplitAndTrim(',');
            service.SendStatusReport(dateRangeType, rec, new MSTimeZoneInfo(timeZoneInfo));
        }

        /// <summary>
        /// Returns an empty object when the service has no active license; otherwise the license
        /// string is parsed by MSLicenseV3 and its fields are copied out, with every date written
        /// as yyyy-MM-dd.
        /// </summary>
        [ApiMethod("GetLicenseInformation")]
        public static Object GetLicenseInformation(IRalviRioService service, ApiCallContext context)
        {
            bool licenseMachineNameIsOurs;
            var licenseRaw = service.GetActiveLicense(out licenseMachineNameIsOurs);
            var licenseString = licenseRaw.ToStringOrNull();

            var result = new JObject();
            if (licenseString == null)
                return result;

            var license = new MSLicenseV3();
            license.Initialize(licenseString);

            // Used named users is the size of GetUserList minus one. With MaxNamedUsers 50 and 11
            // users returned, used is 10 and remainingNamedUsers below is 40.
            int usedNamedUsers = service.GetUserList(false, false).Count - 1;

            result["productKey"] = license.ProductKey;
            result["productVersion"] = license.ProductVersion;
            result["maxNamedUsers"] = license.MaxNamedUsers;
            result["usedNamedUsers"] = usedNamedUsers;
            // A license without a named-user maximum gives a null remaining count rather than a
            // number.
            result["remainingNamedUsers"] = license.MaxNamedUsers == null ? null : (int?)(license.MaxNamedUsers - usedNamedUsers);
            result["supportExpiryDate"] = license.SupportExpiryDate == null ? null : license.SupportExpiryDate.Value.ToString("yyyy-MM-dd");
            result["supportLevel"] = license.SupportLevel.ToStringOrNull();
            result["validFrom"] = license.ValidFrom == null ? null : license.ValidFrom.Value.ToString("yyyy-MM-dd");
            result["validTo"] = license.ValidTo == null ? null : license.ValidTo.Value.ToString("yyyy-MM-dd");
            result["customerName"] = license.CustomerName;
            result["machineName"] = license.MachineName;

            return result;
        }

        [ApiMethod("CreateBackup")]
        public static void CreateBackup(IRalviRioService service, ApiCallContext context, [ApiParameter("path")] String path, [ApiParameter("excludeSearchIndexes", ApiParameterType.Optional, true)] bool? excludeSearchIndexes)
        {
            // A null excludeSearchIndexes is treated as false, so search indexes are included
            // unless the caller asks otherwise; the path is passed to service.CreateBackup
            // unchanged.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.CreateBackup(jobManager, path, (bool)(excludeSearchIndexes ?? false)));
        }

        /// <summary>
        /// Lists stores with their state and connection details. includeSize defaults to true when
        /// omitted and is handed to GetFileGroupInfoList. Optional fields are added only when
        /// known, so clients must tolerate missing keys.
        /// </summary>
        [ApiMethod("GetStores")]
        public static Object GetStores(IRalviRioService service, ApiCallContext context, [ApiParameter("includeSize", ApiParameterType.Optional, true)] bool? includeSize)
        {
            var array = new JArray();

            foreach (var info in service.GetFileGroupInfoList(includeSize ?? true))
            {
                var obj = new JObject();
                obj["id"] = info.FileGroupID;
                obj["name"] = info.Name;
                // The state is written with ApiUtility.GetEnumValueString; SetStoreRequestedState
                // and CreateStore read the same enum back with ApiUtility.GetEnumValueFromString.
                obj["requestedState"] = ApiUtility.GetEnumValueString(info.RequestedState);

                if (info.Error != null)
                    obj["error"] = info.Error;

                // "data" groups item count and total size and is left out entirely when neither
                // statistic is available.
                var data = new JObject();

                if (info.StatCount.HasValue)
                    data["itemCount"] = info.StatCount.Value;

                if (info.StatSize.HasValue)
                    data["totalSize"] = info.StatSize.Value;

                if (data.Count > 0)
                    obj["data"] = data;

                if (info.NeedsUpgrade.HasValue)
                    obj["needsUpgrade"] = info.NeedsUpgrade.Value;

                // Connection properties appear only when set, so the object's shape differs by
                // store type: a SqlServer store shows server and user names, a SingleStore one
                // shows paths.
                SetStringPropertyIfNotNull(obj, "type", info.Properties.Type);
                SetStringPropertyIfNotNull(obj, "databaseName", info.Properties.DatabaseName);
                SetStringPropertyIfNotNull(obj, "databasePath", info.Properties.DatabasePath);
                SetStringPropertyIfNotNull(obj, "contentPath", info.Properties.ContentPath);
                SetStringPropertyIfNotNull(obj, "indexPath", info.Properties.IndexPath);
                SetStringPropertyIfNotNull(obj, "serverName", info.Properties.ServerName);
                SetStringPropertyIfNotNull(obj, "userName", info.Properties.UserName);

                array.Add(obj);
            }

            return array;
        }

        /// <summary>
        /// Adds the property only for non-null values, which keeps absent properties out of the
        /// JSON instead of writing them as null.
        /// </summary>
        private static void SetStringPropertyIfNotNull(JObject obj, String key, String value)
        {
            if (value != null)
                obj[key] = value;
        }

        [ApiMethod("SetStoreRequestedState")]
        public static void SetStoreRequestedState(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id, [ApiParameter("requestedState")] string requestedState)
        {
            // Store ids must be positive; the same check guards every method below that takes a
            // store id.
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // The string is converted to FileGroupState and then checked to be a defined member
            // before the service sees it.
            var state = ApiUtility.GetEnumValueFromString<FileGroupState>(requestedState);

            MSParametersValidationUtility.ValidateEnumParameterDefined(state, "requestedState");

            service.SetFileGroupRequestedState(id, state);
        }

        [ApiMethod("DetachStore")]
        public static void DetachStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Passes the id straight to DetachFileGroup once it is known to be positive.
            service.DetachFileGroup(id);
        }

        [ApiMethod("RetryOpenStores")]
        public static void RetryOpenStores(IRalviRioService service, ApiCallContext context)
        {
            // Takes no parameters and returns nothing; it only forwards to RetryOpenFileGroups.
            service.RetryOpenFileGroups();
        }

        [ApiMethod("RefreshAllStoreStatistics")]
        public static void RefreshAllStoreStatistics(IRalviRioService service, ApiCallContext context)
        {
            // Forwards to RefreshAllFileGroupStatistics and returns nothing.
            service.RefreshAllFileGroupStatistics();
        }

        /// <summary>
        /// Creates a new store and returns its id. name and type are required; every other value is
        /// optional but must not be blank when given. The parameters are then combined per store
        /// type, the state defaults to Current, and the service validates the properties before
        /// creating the store.
        /// </summary>
        [ApiMethod("CreateStore")]
        public static Object CreateStore(IRalviRioService service, ApiCallContext context, [ApiParameter("name")] String name,
            [ApiParameter("type")] String type, [ApiParameter("databaseName", true)] String databaseName,
            [ApiParameter("databasePath", true)] String databasePath, [ApiParameter("contentPath", true)] String contentPath,
            [ApiParameter("indexPath", true)] String indexPath,
            [ApiParameter("serverName", true)] String serverName, [ApiParameter("userName", true)] String userName,
            [ApiParameter("password", true)] String password, [ApiParameter("requestedState", true)] String requestedState)
        {
            MSParametersValidationUtility.ValidateNotNullOrEmpty(name, "name");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(type, "type");
            // Optional values may be null but not empty or whitespace; the folder path checks
            // below likewise apply only to paths that are supplied.
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(databaseName, "databaseName");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(databasePath, "databasePath");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(contentPath, "contentPath");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(indexPath, "indexPath");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(serverName, "serverName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(userName, "userName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(password, "password");

            // The per-type combination check runs after the per-value checks, so a malformed value
            // is reported under its own parameter name before any combination error.
            PropertyBag properties = GetServerStorageProperties(type, databaseName, databasePath, contentPath, indexPath, serverName, userName, password);

            FileGroupState state;

            if (requestedState != null)
            {
                state = ApiUtility.GetEnumValueFromString<FileGroupState>(requestedState);
                MSParametersValidationUtility.ValidateEnumParameterDefined(state, "requestedState");
            }
            else
            {
                // A new store that names no state starts as Current.
                state = FileGroupState.Current;
            }

            // Runs before CreateFileGroup, so a failure here stops the store from being created.
            service.ValidateFileGroupProperties(properties);

            int id = service.CreateFileGroup(name, properties, state);

            return new JObject()
            {
                { "id", id }
            };
        }

        /// <summary>
        /// Checks that the supplied values form a valid set for the given store type and packs them
        /// into a PropertyBag. Each type has its own required and forbidden fields; an unknown type
        /// or a bad combination throws a plain Exception.
        /// </summary>
        private static PropertyBag GetServerStorageProperties(String type, String databaseName, String databasePath, String contentPath, String indexPath, String serverName, String userName, String password)
        {
            bool isValid;

            // SingleStore takes only folder paths: databasePath is required, while database,
            // server and credential values must be absent.
            if (type == "SingleStore")
            {
                isValid =
                    databaseName == null &&
                    databasePath != null &&
                    serverName == null &&
                    userName == null &&
                    password == null;

                // Missing index and content paths are derived from databasePath by
                // MSPropertyBagFileGroup, so a SingleStore given only databasePath still gets all
                // three paths. A whitespace-only path is also replaced, though the earlier folder
                // path checks limit what reaches here.
                if (String.IsNullOrWhiteSpace(indexPath))
                    indexPath = MSPropertyBagFileGroup.GetIndexPath("SingleStore", databasePath);

                if (String.IsNullOrWhiteSpace(contentPath))
                    contentPath = MSPropertyBagFileGroup.GetContentPath("SingleStore", databasePath);
            }
            else if (type == "SeparateMessageAndSearchStore")
            {
                // SeparateMessageAndSearchStore accepts databasePath and nothing else; content and
                // index paths may not be given.
                isValid = databaseName == null && databasePath != null && contentPath == null && indexPath == null &&
                    serverName == null && userName == null && password == null;
            }
            else if (type == "SqlServer" || type == "PostgreSql")
            {
                // Database-server types need a database name, index path, server, user name and
                // password, and must not have databasePath; contentPath is neither required nor
                // forbidden for them.
                isValid = databaseName != null && databasePath == null && indexPath != null &&
                    serverName != null && userName != null && password != null;
            }
            else
            {
                // Type names are compared exactly and case-sensitively, so "sqlserver" ends up
                // here as unsupported.
                throw new Exception(String.Format("Unsupported type: {0}", type));
            }

            // One generic message covers every bad combination; it does not say which field was
            // wrong.
            if (!isValid)
                throw new Exception("Invalid combination of store properties.");

            // A null database name is stored as an empty string; every other null is kept as null.
            return new PropertyBag()
            {
                Type = type,
                DatabaseName = databaseName ?? "",
                DatabasePath = databasePath,
                ContentPath = contentPath,
                IndexPath = indexPath,
                ServerName = serverName,
                UserName = userName,
                Password = password,
            };
        }

        /// <summary>
        /// Registers an existing store and returns its id. It shares CreateStore's parameter checks
        /// and property building but uses Normal as the default state, and it calls CreateFileGroup
        /// directly without the ValidateFileGroupProperties step.
        /// </summary>
        [ApiMethod("AttachStore")]
        public static Object AttachStore(IRalviRioService service, ApiCallContext context, [ApiParameter("name")] String name,
            [ApiParameter("type")] String type, [ApiParameter("databaseName", true)] String databaseName,
            [ApiParameter("databasePath", true)] String databasePath, [ApiParameter("contentPath", true)] String contentPath,
            [ApiParameter("indexPath", true)] String indexPath,
            [ApiParameter("serverName", true)] String serverName, [ApiParameter("userName", true)] String userName,
            [ApiParameter("password", true)] String password, [ApiParameter("requestedState", true)] String requestedState)
        {
            MSParametersValidationUtility.ValidateNotNullOrEmpty(name, "name");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(type, "type");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(databaseName, "databaseName");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(databasePath, "databasePath");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(contentPath, "contentPath");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(indexPath, "indexPath");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(serverName, "serverName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(userName, "userName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(password, "password");

            var properties = GetServerStorageProperties(type, databaseName, databasePath, contentPath, indexPath, serverName, userName, password);

            FileGroupState state;

            if (requestedState != null)
            {
                state = ApiUtility.GetEnumValueFromString<FileGroupState>(requestedState);
                MSParametersValidationUtility.ValidateEnumParameterDefined(state, "requestedState");
            }
            else
            {
                // An attached store that names no state starts as Normal rather than Current.
                state = FileGroupState.Normal;
            }

            int id = service.CreateFileGroup(name, properties, state);

            return new JObject()
            {
                { "id", id }
            };
        }

        [ApiMethod("RenameStore")]
        public static void RenameStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id, [ApiParameter("name")] String name)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(name, "name");

            // The new name must be non-empty; it is applied through ModifyFileGroup.
            service.ModifyFileGroup(id, name);
        }

        /// <summary>
        /// Returns the service's boolean result as is; both id and password are checked before the
        /// call.
        /// </summary>
        [ApiMethod("UnlockStore")]
        public static bool UnlockStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id, [ApiParameter("")] String password)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(password, "password");

            return service.UnlockFileGroup(id, password);
        }

        /// <summary>
        /// Replaces a store's properties. type is required again because the valid combination of
        /// the other values depends on it, and the same GetServerStorageProperties rules apply.
        /// </summary>
        [ApiMethod("SetStoreProperties")]
        public static void SetStoreProperties(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id,
            [ApiParameter("type")] String type, [ApiParameter("databaseName", true)] String databaseName,
            [ApiParameter("databasePath", true)] String databasePath, [ApiParameter("contentPath", true)] String contentPath,
            [ApiParameter("indexPath", true)] String indexPath,
            [ApiParameter("serverName", true)] String serverName, [ApiParameter("userName", true)] String userName,
            [ApiParameter("password", true)] String password)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(type, "type");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(databaseName, "databaseName");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(databasePath, "databasePath");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(contentPath, "contentPath");
            MSParametersValidationUtility.ValidateFolderPathIfNotNull(indexPath, "indexPath");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(serverName, "serverName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(userName, "userName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(password, "password");

            var properties = GetServerStorageProperties(type, databaseName, databasePath, contentPath, indexPath, serverName, userName, password);

            service.SetFileGroupProperties(id, properties);
        }

        /// <summary>
        /// Lists search index files, either for one store or for all stores when id is null. A
        /// supplied id must be positive, and filtering is done here over the full list from
        /// GetIndexInfoList.
        /// </summary>
        [ApiMethod("GetStoreIndexes")]
        public static Object GetStoreIndexes(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int? id)
        {
            if (id != null)
                MSParametersValidationUtility.ValidateNotNegativeOrZero(id.Value, "id");

            var result = new JArray();

            foreach (var info in service.GetIndexInfoList())
            {
                if (id == null || info.FileGroupID == id.Value)
                {
                    var jObject = new JObject();

                    jObject["fileGroupID"] = info.FileGroupID;
                    jObject["folder"] = info.FolderFullName;
                    jObject["fileName"] = info.FileName;
                    jObject["fileExists"] = info.FileExists;
                    jObject["rebuildRequired"] = info.RebuildRequired;
                    jObject["rebuildRecommended"] = info.RebuildRecommended;

                    var data = new JObject();

                    // "data" is always present, but totalSize is set only when the index file
                    // exists, so a missing file gives an empty data object alongside fileExists
                    // false.
                    if (info.FileExists)
                        data["totalSize"] = info.FileSize;

                    jObject["data"] = data;

                    result.Add(jObject);
                }
            }

            return result;
        }

        [ApiMethod("RebuildStoreIndex")]
        public static void RebuildStoreIndex(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id, [ApiParameter("folder")] String folder)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");
            // The folder is checked as a folder name before the rebuild for that folder in that
            // store starts in the background worker.
            MSParametersValidationUtility.ValidateFolderName(folder, "folder");

            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.RebuildIndex(jobManager, folder, id));
        }

        [ApiMethod("RebuildSelectedStoreIndexes")]
        public static void RebuildSelectedStoreIndexes(IRalviRioService service, ApiCallContext context)
        {
            // Rebuilds through the worker helper whatever indexes the service holds as selected;
            // SelectAllStoreIndexesForRebuild is the method here that sets that selection.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.RebuildSelectedIndexes(jobManager));
        }

        [ApiMethod("SelectAllStoreIndexesForRebuild")]
        public static void SelectAllStoreIndexesForRebuild(IRalviRioService service, ApiCallContext context)
        {
            // Returns immediately and starts no background worker; it only updates the service's
            // selection.
            service.SelectAllIndexesForRebuild();
        }

        [ApiMethod("CompactStore")]
        public static void CompactStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Compaction of one store runs in the background worker once the id is known to be
            // positive.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.CompactFileGroup(jobManager, id));
        }

        [ApiMethod("CompactMasterDatabase")]
        public static void CompactMasterDatabase(IRalviRioService service, ApiCallContext context)
        {
            // Compacts the master database through the worker helper; no parameters are involved.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.CompactMasterDatabase(jobManager));
        }

        [ApiMethod("UpgradeStore")]
        public static void UpgradeStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Upgrades one store in the background worker after the id check.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.UpgradeFileGroup(jobManager, id));
        }

        [ApiMethod("VerifyStore")]
        public static void VerifyStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id, [ApiParameter("includeIndexes", ApiParameterType.Optional, true)] bool? includeIndexes)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // includeIndexes defaults to true when omitted, so index files are verified too unless
            // the caller turns them off.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.VerifyFileGroup(jobManager, id, includeIndexes ?? true));
        }

        [ApiMethod("VerifyStores")]
        public static void VerifyStores(IRalviRioService service, ApiCallContext context, [ApiParameter("includeIndexes", ApiParameterType.Optional, true)] bool? includeIndexes)
        {
            // Passes null as the store id to VerifyFileGroup, where VerifyStore passes one
            // specific id; includeIndexes again defaults to true.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.VerifyFileGroup(jobManager, null, includeIndexes ?? true));
        }

        [ApiMethod("MaintainFileSystemDatabases")]
        public static void MaintainFileSystemDatabases(IRalviRioService service, ApiCallContext context)
        {
            // Runs MaintainFileSystemDatabases through the worker helper with no parameters.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.MaintainFileSystemDatabases(jobManager));
        }

        [ApiMethod("MergeStore")]
        public static void MergeStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id,
            [ApiParameter("sourceId")] int sourceId)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");
            MSParametersValidationUtility.ValidateNotNegativeOrZero(sourceId, "sourceId");

            // Both the target id and the source id must be positive before the merge starts in the
            // background worker.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.MergeFileGroup(jobManager, id, sourceId));
        }

        [ApiMethod("RecreateRecoveryRecords")]
        public static void RecreateRecoveryRecords(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Recreates recovery records for one store in the background worker after the id
            // check.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.RecreateFileGroupRecoveryRecords(jobManager, id));
        }

        /// <summary>
        /// encryptionKey is optional but must not be blank when given; recoverDeletedMessages
        /// defaults to false when omitted.
        /// </summary>
        [ApiMethod("RecoverStore")]
        public static void RecoverStore(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id, [ApiParameter("encryptionKey", true)] String encryptionKey, [ApiParameter("recoverDeletedMessages", true)] bool? recoverDeletedMessages)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(encryptionKey, "encryptionKey");

            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.RecoverFileGroup(jobManager, id, encryptionKey, recoverDeletedMessages ?? false));
        }

        [ApiMethod("RepairStoreDatabase")]
        public static void RepairStoreDatabase(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] int id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Repairs one store's database in the background worker after the id check.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.RepairFileGroupDatabase(jobManager, id));
        }

        [ApiMethod("GetStoreAutoCreateConfiguration")]
        public static Object GetStoreAutoCreateConfiguration(IRalviRioService service, ApiCallContext context)
        {
            // Returns the service's configuration object as is, without reshaping it into a
            // JObject.
            return service.GetAutoFileGroupCreationConfiguration();
        }

        [ApiMethod("SetStoreAutoCreateConfiguration")]
        public static void SetStoreAutoCreateConfiguration(IRalviRioService service, ApiCallContext context, [ApiParameter("config", ApiParameterType.Json)] String config)
        {
            // The JSON body is deserialized into AutoFileGroupCreationSettings, and
            // ValidateStorageType, called with "type", runs before the settings are stored.
            var settings = FastJsonSerializer.Deserialize<AutoFileGroupCreationSettings>(config);

            settings.ValidateStorageType("type");

            service.SetAutoFileGroupCreationConfiguration(settings);
        }

        /// <summary>
        /// Lists every user from GetUserList with name, full name and distinguished name only;
        /// rights and mappings are left to GetUserInfo.
        /// </summary>
        [ApiMethod("GetUsers")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetUsers(IRalviRioService service, ApiCallContext context)
        {
            var usersInfo = service.GetUserList(false, false);

            var jObject = new JArray();

            foreach (var userInfo in usersInfo)
            {
                var obj = new JObject();
                obj["userName"] = userInfo.UserName;
                obj["fullName"] = userInfo.FullName;
                obj["distinguishedName"] = userInfo.DistinguishedName;

                jObject.Add(obj);
            }

            return jObject;
        }

        /// <summary>
        /// Returns one user's details: authentication kind, e-mail and POP3 mappings, privileges
        /// and, for non-admins, per-folder access.
        /// </summary>
        [ApiMethod("GetUserInfo")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetUserInfo(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");

            UserInfo userInfo = service.GetUserByName(userName, true, true);

            var jObject = new JObject();
            jObject["userName"] = userInfo.UserName;
            jObject["fullName"] = userInfo.FullName;
            jObject["distinguishedName"] = userInfo.DistinguishedName;
            // Every value other than DirectoryServices is reported as "Integrated".
            jObject["authentication"] = userInfo.Auth == UserAuth.DirectoryServices ? "DirectoryServices" : "Integrated";

            var emailAddressesArray = new JArray();
            String[] emailAddresses;
            // A missing mapping still produces an empty array, so emailAddresses and pop3UserNames
            // are always present in the output.
            if (userInfo.Mappings.TryGetValue("email", out emailAddresses))
            {
                foreach (var emailAddress in emailAddresses)
                    emailAddressesArray.Add(new JValue(emailAddress));
            }

            jObject["emailAddresses"] = emailAddressesArray;

            var pop3UserNamesArray = new JArray();
            String[] Pop3UserNames;
            if (userInfo.Mappings.TryGetValue("pop3", out Pop3UserNames))
            {
                foreach (var Pop3UserName in Pop3UserNames)
                    pop3UserNamesArray.Add(new JValue(Pop3UserName));
            }

            jObject["pop3UserNames"] = pop3UserNamesArray;

            var privilegesArray = new JArray();

            // Admins report only "Admin" instead of individual rights, matching how
            // GetUserPrivilegesFromArray turns "Admin" into UserRights.All.
            if (userInfo.IsAdmin)
            {
                privilegesArray.Add("Admin");
            }
            else
            {
                foreach (var right in Rights)
                {
                    // Masking and then HasFlag is true only when every bit of the entry is set;
                    // Rights of Login|Export yields ["Login", "Export"] in table order.
                    if ((userInfo.Rights & right.Key).HasFlag(right.Key))
                        privilegesArray.Add(right.Value);
                }
            }

            jObject["privileges"] = privilegesArray;

            // folderAccessList is left out for admins, and SetUserPrivilegesOnFolder refuses to
            // set folder privileges on admins.
            if (!userInfo.IsAdmin)
            {
                var foldersArray = new JArray();
                foreach (var folder in userInfo.FolderAccessList.Keys)
                {
                    var access = userInfo.FolderAccessList[folder];

                    var privilegesArray2 = new JArray();
                    foreach (var folderAccess in FolderAccesses)
                    {
                        // Same flag test as for user rights: access of Read|Delete yields ["Read",
                        // "Delete"].
                        if ((access & folderAccess.Key).HasFlag(folderAccess.Key))
                            privilegesArray2.Add(folderAccess.Value);
                    }

                    var jObject2 = new JObject();
                    jObject2["folder"] = folder;
                    jObject2["privileges"] = privilegesArray2;

                    foldersArray.Add(jObject2);
                }

                jObject["folderAccessList"] = foldersArray;
            }

            return jObject;
        }

        /// <summary>
        /// Creates a user from a privilege string plus optional full name, distinguished name,
        /// authentication kind and password. Optional values must not be blank when supplied.
        /// Authentication defaults to Integrated, and admins also receive full access to a folder
        /// named after themselves.
        /// </summary>
        [ApiMethod("CreateUser")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void CreateUser(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("privileges")] String privileges, [ApiParameter("fullName", true)] String fullName, [ApiParameter("distinguishedName", true)] String distinguishedName,
            [ApiParameter("authentication", true)] String authentication,
            [ApiParameter("password", true)] String password)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(privileges, "privileges");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(fullName, "fullName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(distinguishedName, "distinguishedName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(password, "password");

            UserRights userPrivileges;
            bool userIsAdmin;

            // Parsing happens before any service call, so an unknown privilege name fails the
            // request before a user exists.
            GetUserPrivilegesFromArray(privileges, out userPrivileges, out userIsAdmin);

            UserAuth auth;

            if (authentication == null)
            {
                auth = UserAuth.Integrated;
            }
            else
            {
                auth = GetUserAuthenticationFromString(authentication);
            }

            // When no password is supplied, one is derived from the user name by
            // MSDeterministicPasswordGenerator.
            password = password ?? MSDeterministicPasswordGenerator.GeneratePassword(userName);

            service.CreateUser(userName, password, distinguishedName, fullName, userIsAdmin, userPrivileges, auth);

            // Runs after CreateUser because the account must exist first; an admin named "admin1"
            // gets FolderAccess.Full on folder "admin1".
            if (userIsAdmin)
                service.SetUserFolderAccess(userName, userName, FolderAccess.Full);
        }

        [ApiMethod("RenameUser")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void RenameUser(IRalviRioService service, ApiCallContext context, [ApiParameter("oldUserName")] String oldUserName, [ApiParameter("newUserName")] String newUserName)
        {
            MSParametersValidationUtility.ValidateUserName(oldUserName, "oldUserName");
            MSParametersValidationUtility.ValidateUserName(newUserName, "newUserName");

            // Both names are checked with the user name rules before UpdateUser renames the
            // account.
            service.UpdateUser(oldUserName, newUserName);
        }

        [ApiMethod("DeleteUser")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void DeleteUser(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");

            // Only the user name check precedes DeleteUser.
            service.DeleteUser(userName);
        }

        [ApiMethod("SetUserPassword")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserPassword(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("password")] String password)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");
            // The password must be non-empty; it goes to the service unchanged.
            MSParametersValidationUtility.ValidateNotNullOrEmpty(password, "password");

            service.SetUserPassword(userName, password);
        }

        [ApiMethod("SetUserEmailAddresses")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserEmailAddresses(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("emailAddresses", true)] String emailAddresses)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");

            String[] emailAddressesArray;
            try
            {
                emailAddressesArray =
                    (emailAddresses?.ToLowerInvariant() ?? String.Empty)
                        .SplitAndTrim(',', (addr) => addr.IsEmailAddress())
                        .Distinct()
                        .ToArray();
            }
            catch (ArgumentOutOfRangeException)
            {
                // Any ArgumentOutOfRangeException from splitting is replaced by one naming the
                // emailAddresses parameter.
                throw new ArgumentOutOfRangeException("emailAddresses");
            }

            // The resulting array replaces the user's whole "email" mapping.
            service.SetUserMapping(userName, "email", emailAddressesArray);
        }

        [ApiMethod("SetUserPop3UserNames")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserPop3UserNames(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("pop3UserNames", true)] String pop3UserNames)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");

            String[] pop3UserNamesArray;
            try
            {
                // Same pipeline as for e-mail addresses, except the predicate rejects any entry
                // containing a backslash; the result replaces the "pop3" mapping.
                pop3UserNamesArray =
                    (pop3UserNames?.ToLowerInvariant() ?? String.Empty)
                        .SplitAndTrim(',', (addr) => !addr.Contains(@"\"))
                        .Distinct()
                        .ToArray();
            }
            catch (ArgumentOutOfRangeException)
            {
                // Splitting errors are reported under the pop3UserNames parameter name.
                throw new ArgumentOutOfRangeException("pop3UserNames");
            }

            service.SetUserMapping(userName, "pop3", pop3UserNamesArray);
        }

        /// <summary>
        /// Replaces a user's rights and admin role with those parsed from a comma-separated
        /// privilege string.
        /// </summary>
        [ApiMethod("SetUserPrivileges")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserPrivileges(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("privileges")] String privileges)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");

            UserRights userPrivileges;
            bool userIsAdmin;

            GetUserPrivilegesFromArray(privileges, out userPrivileges, out userIsAdmin);

            // SetUserRights takes every user field, so the distinguished name, full name and
            // authentication kind are read from the current record and written back unchanged.
            var info = service.GetUserByName(userName, false, false);
            service.SetUserRights(userName, info.DistinguishedName, info.FullName, userIsAdmin, userPrivileges, info.Auth);

            // Becoming admin clears all per-folder grants first and then gives full access to the
            // folder named after the user, leaving the same state CreateUser gives a new admin.
            if (userIsAdmin)
            {
                service.ClearUserFolderAccess(userName);
                service.SetUserFolderAccess(userName, userName, FolderAccess.Full);
            }
        }

        [ApiMethod("SetUserFullName")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserFullName(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("fullName", true)] String fullName)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(fullName, "fullName");

            var info = service.GetUserByName(userName, false, false);

            // Read-modify-write: only the full name changes; admin role, rights, distinguished
            // name and authentication are copied from the current record.
            service.SetUserRights(userName, info.DistinguishedName, fullName, info.IsAdmin, info.Rights, info.Auth);
        }

        [ApiMethod("SetUserDistinguishedName")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserDistinguishedName(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("distinguishedName", true)] String distinguishedName)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");
            MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(distinguishedName, "distinguishedName");

            var info = service.GetUserByName(userName, false, false);

            // Same pattern as SetUserFullName, with only the distinguished name replaced.
            service.SetUserRights(userName, distinguishedName, info.FullName, info.IsAdmin, info.Rights, info.Auth);
        }

        [ApiMethod("SetUserAuthentication")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserAuthentication(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("authentication")] String authentication)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");

            // The string is parsed before the user is read, so an unknown value fails without a
            // service call.
            UserAuth auth = GetUserAuthenticationFromString(authentication);

            var info = service.GetUserByName(userName, false, false);

            service.SetUserRights(userName, info.DistinguishedName, info.FullName, info.IsAdmin, info.Rights, auth);
        }

        /// <summary>
        /// Accepts exactly "Integrated" or "DirectoryServices", case-sensitive; null or any other
        /// text raises ArgumentOutOfRangeException.
        /// </summary>
        private static UserAuth GetUserAuthenticationFromString(string authentication)
        {
            switch (authentication)
            {
                case "Integrated": return UserAuth.Integrated;
                case "DirectoryServices": return UserAuth.DirectoryServices;
            }
            throw new ArgumentOutOfRangeException("authentication");
        }

        [ApiMethod("SetUserPrivilegesOnFolder")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetUserPrivilegesOnFolder(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName, [ApiParameter("folder")] String folder, [ApiParameter("privileges")] String privileges)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");
            MSParametersValidationUtility.ValidateFolderName(folder, "folder");

            // The privilege string is parsed before the user lookup, so a bad string fails without
            // touching the service.
            var access = GetUserFolderAccessFromArray(privileges);

            var info = service.GetUserByName(userName, false, false);
            // Admins have no per-folder entries; GetUserInfo omits the list for them and this
            // refuses to create one.
            if (info.IsAdmin)
                throw new InvalidOperationException("Privileges to a folder cannot be set for admins.");
            service.SetUserFolderAccess(userName, folder, access);
        }

        [ApiMethod("ClearUserPrivilegesOnFolders")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void ClearUserPrivilegesOnFolders(IRalviRioService service, ApiCallContext context, [ApiParameter("userName")] String userName)
        {
            MSParametersValidationUtility.ValidateUserName(userName, "userName");

            // Removes every folder grant of the user in one call.
            service.ClearUserFolderAccess(userName);
        }

        /// <summary>
        /// Turns a comma-separated list into UserRights flags plus an admin role. Blank entries are
        /// skipped, "Admin" sets isAdmin, and any other name must match a Rights entry exactly or
        /// ArgumentOutOfRangeException is raised. "Login, Export" gives Login|Export with isAdmin
        /// false.
        /// </summary>
        private static void GetUserPrivilegesFromArray(string privilegesString, out UserRights privileges, out bool isAdmin)
        {
            privileges = UserRights.None;
            isAdmin = false;

            var array = privilegesString.SplitAndTrim(',');
            if (array != null)
            {
                foreach (var permission in array)
                {
                    if (permission == "")
                        continue;

                    if (permission == "Admin")
                        isAdmin = true;
                    else
                    {
                        var index = Array.FindIndex(Rights, (pair) => pair.Value == permission);
                        if (index == -1)
                            throw new ArgumentOutOfRangeException("privileges");

                        privileges |= Rights[index].Key;
                    }
                }
            }

            // Admin overrides whatever was listed: "Admin,Login" gives UserRights.All with isAdmin
            // true.
            if (isAdmin)
                privileges = UserRights.All;
        }

        /// <summary>
        /// Turns a comma-separated list of "Read", "Write" and "Delete" into FolderAccess flags;
        /// "Read, Delete" gives Read|Delete, blank entries are skipped, and an unknown name raises
        /// ArgumentException rather than ArgumentOutOfRangeException.
        /// </summary>
        private static FolderAccess GetUserFolderAccessFromArray(string folderAccess)
        {
            var privileges = FolderAccess.None;

            var array = folderAccess.SplitAndTrim(',');
            if (array != null)
            {
                foreach (var permission in array)
                {
                    if (permission == "")
                        continue;

                    var index = Array.FindIndex(FolderAccesses, (pair) => pair.Value == permission);
                    if (index == -1)
                        throw new ArgumentException("privileges");

                    privileges |= FolderAccesses[index].Key;
                }
            }

            return privileges;
        }

        /// <summary>
        /// Returns a folder tree below folder, or from the top when folder is null, down to
        /// maxLevels levels. A supplied maxLevels must be positive.
        /// </summary>
        [ApiMethod("GetChildFolders")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetChildFolders(IRalviRioService service, ApiCallContext context, [ApiParameter("folder", true)] String folder, [ApiParameter("maxLevels")] int? maxLevels)
        {
            MSParametersValidationUtility.ValidateNotNullOrEmptyOrWhitespace(folder, "folder");

            if (maxLevels != null)
                MSParametersValidationUtility.ValidateNotNegativeOrZero(maxLevels.Value, "maxLevels");

            String foldersWithBackslashPrefix;
            // The prefix is the parent path of the normalized folder followed by a backslash and
            // is prepended to each node's FullName in the output; with no folder the prefix is
            // empty.
            if (folder != null)
                foldersWithBackslashPrefix = MSFolderPath.GetParentFolderPath(MSFolderPath.NormalizeFolderPath(folder)) + @"\";
            else
                foldersWithBackslashPrefix = string.Empty;

            // A null maxLevels becomes Int32.MaxValue, which places no practical limit on depth.
            var childrenList = service.GetSubFolders(folder, maxLevels ?? Int32.MaxValue, true, true);

            return FolderTreeNodeToJObject(childrenList, foldersWithBackslashPrefix);
        }

        /// <summary>
        /// Converts a node and its loaded descendants recursively, passing the same prefix to every
        /// level.
        /// </summary>
        private static JObject FolderTreeNodeToJObject(FolderTreeNode node, String prefix)
        {
            var obj = new JObject();

            // Nodes without a name, such as a tree root, get only hasChildren and childFolders.
            if (node.Name != null)
            {
                obj["name"] = node.Name;
                obj["fullName"] = prefix + node.FullName;
            }

            obj["hasChildren"] = node.HasChildFolders;

            // childFolders is written only when children exist and were loaded, so hasChildren can
            // be true without a childFolders array.
            if (node.HasChildFolders && node.ChildFoldersAvailable)
            {
                var array = new JArray();
                foreach (var child in node.ChildFolders)
                    array.Add(FolderTreeNodeToJObject(child, prefix));

                obj["childFolders"] = array;
            }

            return obj;
        }

        [ApiMethod("MoveFolder")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void MoveFolder(IRalviRioService service, ApiCallContext context, [ApiParameter("fromFolder")] String fromFolder,
            [ApiParameter("toFolder")] String toFolder)
        {
            MSParametersValidationUtility.ValidateFolderName(fromFolder, "fromFolder");
            MSParametersValidationUtility.ValidateFolderName(toFolder, "toFolder");

            // Both folder names are checked before the move starts in the background worker.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.MoveFolder(jobManager, fromFolder, toFolder));
        }

        [ApiMethod("DeleteEmptyFolders")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void DeleteEmptyFolders(IRalviRioService service, ApiCallContext context, [ApiParameter("folder", true)] String folder)
        {
            // A null folder is allowed here and passed on; an empty or whitespace one is rejected.
            MSParametersValidationUtility.ValidateNotNullOrEmptyOrWhitespace(folder, "folder");

            service.DeleteEmptyFolders(folder);
        }

        [ApiMethod("GetFolderStatistics")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetFolderStatistics(IRalviRioService service, ApiCallContext context)
        {
            FolderStatisticsInfo statistics = null;

            // The lambda stores the service result in a captured local, and the method returns it
            // after the helper returns; if the lambda never ran, null is returned.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => statistics = service.GetFolderStatistics(jobManager, true, null));

            return statistics;
        }

        /// <summary>
        /// Builds the public message id "fileGroupID:messageID" with invariant digits, so store 3
        /// and message 12345 become "3:12345".
        /// </summary>
        private static String CreateIdFromValues(int fileGroupID, long messageID)
        {
            return fileGroupID.ToString(CultureInfo.InvariantCulture) + ":" + messageID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reverses CreateIdFromValues. A null id raises ArgumentNullException; every other
        /// failure, including a wrong part count, non-numeric or overflowing parts, becomes one
        /// FormatException with the same message.
        /// </summary>
        private static void ParseValuesFromId(String id, out int fileGroupID, out long messageID)
        {
            if (id == null)
                throw new ArgumentNullException("id");

            try
            {
                var parts = id.Split(new []{':'});
                if (parts.Length != 2)
                    throw new FormatException("Invalid message ID format.");

                fileGroupID = Int32.Parse(parts[0], CultureInfo.InvariantCulture);
                messageID = Int64.Parse(parts[1], CultureInfo.InvariantCulture);

                // "3:0", "-1:5" and "3:4:5" are all rejected; both parts must be positive.
                if (fileGroupID <= 0 || messageID <= 0)
                    throw new FormatException("Invalid message ID format.");
            }
            catch
            {
                // Replaces the exception from Split or Parse, and the FormatExceptions thrown
                // above, so callers see one consistent error type.
                throw new FormatException("Invalid message ID format.");
            }
        }

        /// <summary>
        /// Lists messages in one folder with composite ids, dates, parsed sender and recipient
        /// text, and an attachment flag.
        /// </summary>
        [ApiMethod("GetMessages")]
        public static Object GetMessages(IRalviRioService service, ApiCallContext context, [ApiParameter("folder")] string folder)
        {
            MSParametersValidationUtility.ValidateFolderName(folder, "folder");

            var array = new JArray();

            foreach (var message in service.GetMessageInfoList(folder, true, true))
            {
                var obj = new JObject();
                // The id is the composite from CreateIdFromValues, which DeleteMessage later
                // parses back into store and message ids.
                obj["id"] = CreateIdFromValues(message.FileGroupID, message.EntryID);
                obj["receivedDateTime"] = message.ReceivedDateTimeUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                obj["sentDateTime"] = message.SentDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                String subject = message.NormalizedSubject;
                String senders;
                String recipients;
                DateTime? headerDateTime;

                // Header fields are read with the outgoing flag so MailHeaderProcessor can fill
                // sender, recipient and header date for the message's direction.
                MailHeaderProcessor.ReadMessageHeaders(
                     message.HeaderFields,
                     message.Flags.HasFlag(MessageFlags.IsOutgoing),
                     out senders,
                     out recipients,
                     out headerDateTime);

                obj["subject"] = subject;
                obj["from"] = senders;
                obj["to"] = recipients;
                // headerSentDateTime is null when no date could be read from the headers.
                obj["headerSentDateTime"] = headerDateTime.HasValue ? headerDateTime.Value.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) : null;
                obj["hasAttachments"] = message.Flags.HasFlag(MessageFlags.HasAttachments);
                array.Add(obj);
            }

            return array;
        }

        [ApiMethod("DeleteMessage")]
        public static void DeleteMessage(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] string id,
            [ApiParameter("reason")] string reason)
        {
            MSParametersValidationUtility.ValidateNotNullOrEmpty(id, "id");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(reason, "reason");

            int fileGroupID;
            long messageID;
            // The composite id is split into store and message numbers; a malformed id stops here
            // with FormatException before the service is called.
            ParseValuesFromId(id, out fileGroupID, out messageID);

            service.DeleteMessage(fileGroupID, messageID, reason);
        }

        /// <summary>
        /// Creates a scheduled job for an admin owner and returns SetJob's result. The schedule is
        /// built from whichever of date, interval, time, dayOfWeek and dayOfMonth are supplied, in
        /// the given time zone.
        /// </summary>
        [ApiMethod("CreateJob")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object CreateJob(IRalviRioService service, ApiCallContext context, [ApiParameter("name")] String name,
            [ApiParameter("action")] String action, [ApiParameter("owner")] String owner, [ApiParameter("timeZoneId")] TimeZoneInfo timeZoneInfo,
            [ApiParameter("date", true)] DateTime? date, [ApiParameter("interval", true)] Int32? interval,
            [ApiParameter("time", true)] String time, [ApiParameter("dayOfWeek", true)] String dayOfWeek,
            [ApiParameter("dayOfMonth", true)] String dayOfMonth)
        {
            MSParametersValidationUtility.ValidateNotNullOrEmpty(name, "name");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(action, "action");
            MSParametersValidationUtility.ValidateUserName(owner, "owner");

            var userInfo = service.GetUserByName(owner, false, false);

            // Owners that are not admins are rejected after the user is loaded.
            if (!userInfo.IsAdmin)
                throw new ArgumentException("Jobs can only be created for admin users.");

            var job = new Job()
            {
                Name = name,
                Action = action,
                Owner = owner,
                JobSchedule = CreateJobSchedule(date, interval, time, dayOfWeek, dayOfMonth, timeZoneInfo.Id),
            };

            return service.SetJob(job);
        }

        /// <summary>
        /// Chooses the schedule kind from which values are present. Exactly one of date, interval
        /// and time must be given; date and interval exclude both day values. With time: no day
        /// gives EveryDayAt, only dayOfWeek gives WeeklyOn, and any dayOfMonth gives MonthlyOn.
        /// </summary>
        private static JobScheduleKind ValidateJobScheduling(DateTime? date, Int32? interval, string time, string dayOfWeek, string dayOfMonth)
        {
            var hasDate = date != null;
            var hasInterval = interval != null;
            var hasTime = !String.IsNullOrEmpty(time);
            var hasDayOfWeek = !String.IsNullOrEmpty(dayOfWeek);
            var hasDayOfMonth = !String.IsNullOrEmpty(dayOfMonth);

            // True only when exactly one of date, interval and time is present; zero or several of
            // them fall through to the exception at the end.
            if (hasDate && !hasInterval && !hasTime || !hasDate && hasInterval && !hasTime || !hasDate && !hasInterval && hasTime)
            {
                if (hasDate)
                {
                    if (hasDayOfWeek || hasDayOfMonth)
                        throw new ArgumentException("Combination of date, interval, time, day of week and day of month not valid.");

                    return JobScheduleKind.SingleExecutionOn;
                }

                if (hasInterval)
                {
                    if (hasDayOfWeek || hasDayOfMonth)
                        throw new ArgumentException("Combination of date, interval, time, day of week and day of month not valid.");

                    return JobScheduleKind.Recurring;
                }

                if (hasTime)
                {
                    if (!hasDayOfWeek && !hasDayOfMonth)
                        return JobScheduleKind.EveryDayAt;

                    if (hasDayOfWeek && !hasDayOfMonth)
                        return JobScheduleKind.WeeklyOn;

                    // dayOfMonth selects MonthlyOn whether or not dayOfWeek is also present;
                    // dayOfWeek then turns it into the nth weekday of the month.
                    if (hasDayOfMonth)
                        return JobScheduleKind.MonthlyOn;
                }

                return JobScheduleKind.None;
            }
            throw new ArgumentException("Combination of date, interval, time, day of week and day of month not valid.");
        }

        /// <summary>
        /// Builds an enabled JobSchedule of the chosen kind and fills only the fields that kind
        /// uses, checking each value on the way.
        /// </summary>
        private static JobSchedule CreateJobSchedule(DateTime? date, Int32? interval, string time, string dayOfWeek, string dayOfMonth, string timeZoneId)
        {
            JobScheduleKind scheduleKind = ValidateJobScheduling(date, interval, time, dayOfWeek, dayOfMonth);

            // Enabled is always true here, so SetJobSchedule re-enables a job that SetJobEnabled
            // had disabled.
            var jobSchedule = new JobSchedule { Enabled = true, Kind = scheduleKind, TimeZoneID = timeZoneId };

            switch (scheduleKind)
            {
                case JobScheduleKind.Recurring:
                    MSParametersValidationUtility.ValidateNotNegativeOrZero(interval.Value, "interval");

                    var availableIntervals = JobSchedule.GetAvailableIntervals();

                    // The interval must be positive and one of JobSchedule.GetAvailableIntervals;
                    // the error lists the allowed values.
                    if (!availableIntervals.Contains(interval.Value))
                        throw new ArgumentException(String.Format("Interval not valid. Valid values are: '{0}'", String.Join(", ", availableIntervals)));

                    jobSchedule.Interval = interval;
                    break;

                case JobScheduleKind.SingleExecutionOn:
                    jobSchedule.Date = date;
                    break;

                case JobScheduleKind.EveryDayAt:
                    MSParametersValidationUtility.ValidateNotNullOrEmpty(time, "time");
                    // Time must be two-digit hours and minutes separated by a colon, such as
                    // "07:30", parsed with the invariant culture.
                    jobSchedule.Time = TimeSpan.ParseExact(time, "hh':'mm", CultureInfo.InvariantCulture);
                    break;

                case JobScheduleKind.WeeklyOn:
                    MSParametersValidationUtility.ValidateNotNullOrEmpty(time, "time");

                    jobSchedule.DayOfWeek = GetDayOfWeek(dayOfWeek, "dayOfWeek");

                    jobSchedule.Time = TimeSpan.ParseExact(time, "hh':'mm", CultureInfo.InvariantCulture);
                    break;

                // MonthlyOn needs time and dayOfMonth; dayOfWeek may be absent but not blank.
                case JobScheduleKind.MonthlyOn:
                    MSParametersValidationUtility.ValidateNotNullOrEmpty(time, "time");

                    MSParametersValidationUtility.ValidateNotEmptyOrWhiteSpace(dayOfWeek, "dayOfWeek");

                    MSParametersValidationUtility.ValidateNotNullOrEmpty(dayOfMonth, "dayOfMonth");

                    if (!String.IsNullOrWhiteSpace(dayOfWeek))
                    {
                        jobSchedule.DayOfWeek = GetDayOfWeek(dayOfWeek, "dayOfWeek");

                        // With a weekday, dayOfMonth means which occurrence: "2" with "Monday" is
                        // the second Monday. Only 1 to 4 or "Last" are accepted, and "Last" leaves
                        // DayOfMonth unset.
                        if (!dayOfMonth.Equals("Last", StringComparison.InvariantCulture))
                        {
                            Int32 intDayOfMonth;
                            if (!Int32.TryParse(dayOfMonth, out intDayOfMonth) || intDayOfMonth < 1 || intDayOfMonth > 4)
                                throw new ArgumentException("Day of Month value invalid [1..4|Last=> e.g Mon Last]");

                            jobSchedule.DayOfMonth = intDayOfMonth;
                        }
                    }
                    else
                    {
                        // Without a weekday, dayOfMonth is a calendar day from 1 to 31, or "Last",
                        // which leaves DayOfMonth unset; "Last" is matched case-sensitively in
                        // both branches.
                        if (!dayOfMonth.Equals("Last", StringComparison.InvariantCulture))
                        {
                            Int32 intDayOfMonth;
                            if (!Int32.TryParse(dayOfMonth, out intDayOfMonth) || intDayOfMonth < 1 || intDayOfMonth > 31)
                                throw new ArgumentException("Day of Month value invalid [1..31|Last=> e.g 30.]");
                            jobSchedule.DayOfMonth = intDayOfMonth;
                        }
                    }

                    jobSchedule.Time = TimeSpan.ParseExact(time, "hh':'mm", CultureInfo.InvariantCulture);
                    break;

                case JobScheduleKind.None:
                default:
                    // None cannot be used to create a job, so it is rejected together with any
                    // other unexpected kind.
                    throw new ArgumentException("Scheduling not valid for creating job.");
            }

            return jobSchedule;
        }

        [ApiMethod("RunJobAsync")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void RunJobAsync(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] long id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Hands the job id to RunJob once it is positive; the job itself is run by the
            // service.
            service.RunJob(id);
        }

        [ApiMethod("DeleteJob")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void DeleteJob(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] long id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Deletes the job after the positive-id check.
            service.DeleteJob(id);
        }

        [ApiMethod("GetJobs")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetJobs(IRalviRioService service, ApiCallContext context)
        {
            // Returns only the Job part of each status entry, as a list of service objects.
            return service.GetJobStatusList().Select((status) => status.Job).ToList();
        }

        [ApiMethod("CancelJobAsync")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void CancelJobAsync(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] long id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Passes a positive id to CancelJob; the method does not wait for the job to stop.
            service.CancelJob(id);
        }

        /// <summary>
        /// Lists job results whose times fall in a range given in local time of the supplied zone,
        /// optionally for one job, with output times in that same zone.
        /// </summary>
        [ApiMethod("GetJobResults")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetJobResults(IRalviRioService service, ApiCallContext context, [ApiParameter("fromIncluding")] DateTime fromIncluding,
            [ApiParameter("toExcluding")] DateTime toExcluding, [ApiParameter("timeZoneId")] TimeZoneInfo timeZoneInfo,
            [ApiParameter("jobId", true)] Int64? jobId)
        {
            if (jobId != null)
                MSParametersValidationUtility.ValidateNotNegativeOrZero(jobId.Value, "jobId");

            // Both bounds are read as wall-clock times in the given zone and converted to UTC for
            // the service query.
            fromIncluding = TimeZoneInfo.ConvertTimeToUtc(fromIncluding, timeZoneInfo);

            toExcluding = TimeZoneInfo.ConvertTimeToUtc(toExcluding, timeZoneInfo);

            // Per the parameter names, fromIncluding is inclusive and toExcluding exclusive.
            var range = new MSDateTimeRange(fromIncluding, toExcluding);

            var outputArray = new JArray();

            var jobResults = service.GetJobResults(range, jobId);

            foreach (var result in jobResults)
            {
                var jobResult = new JObject();
                jobResult["jobResultId"] = result.JobResultID;
                jobResult["jobId"] = result.JobID;
                jobResult["action"] = result.JobAction;
                // Times are converted back into the caller's zone and written compactly as
                // yyyyMMddTHHmmss, with no offset included.
                jobResult["startDateTime"] = TimeZoneInfo.ConvertTimeFromUtc(result.StartDateTime, timeZoneInfo).ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);

                if (result.CompleteDateTime != null)
                    jobResult["completeDateTime"] = TimeZoneInfo.ConvertTimeFromUtc(result.CompleteDateTime.Value, timeZoneInfo).ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);

                // Each known result type maps to a display string, with CompletedWithErrors and
                // CompletedWithWarnings shown as "Succeeded With Errors" and "Succeeded With
                // Warnings"; an unlisted value leaves "result" out.
                switch (result.Result)
                {
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Succeeded:
                        jobResult["result"] = "Succeeded";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Failed:
                        jobResult["result"] = "Failed";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Cancelled:
                        jobResult["result"] = "Cancelled";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Disconnected:
                        jobResult["result"] = "Disconnected";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.ThreadAbort:
                        jobResult["result"] = "ThreadAbort";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.CompletedWithErrors:
                        jobResult["result"] = "Succeeded With Errors";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.CompletedWithWarnings:
                        jobResult["result"] = "Succeeded With Warnings";
                        break;
                }

                outputArray.Add(jobResult);
            }

            return outputArray;
        }

        [ApiMethod("SetJobEnabled")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object SetJobEnabled(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] long id,
            [ApiParameter("enabled")] bool enabled)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Read-modify-write: only the schedule's Enabled flag changes before the whole job is
            // saved again with SetJob.
            var job = service.GetJobByID(id);
            job.JobSchedule.Enabled = enabled;

            return service.SetJob(job);
        }

        /// <summary>
        /// Replaces a job's whole schedule using the same rules as CreateJob, leaving name, action
        /// and owner as they were.
        /// </summary>
        [ApiMethod("SetJobSchedule")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object SetJobSchedule(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] long id,
            [ApiParameter("timeZoneId")] TimeZoneInfo timeZoneInfo,
            [ApiParameter("date", true)] DateTime? date, [ApiParameter("interval", true)] Int32? interval,
            [ApiParameter("time", true)] String time, [ApiParameter("dayOfWeek", true)] String dayOfWeek,
            [ApiParameter("dayOfMonth", true)] String dayOfMonth)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            var job = service.GetJobByID(id);
            job.JobSchedule = CreateJobSchedule(date, interval, time, dayOfWeek, dayOfMonth, timeZoneInfo.Id);
            return service.SetJob(job);
        }


        /// <summary>
        /// Loads the job, changes only its name and saves it again; the id here is an Int32 while
        /// the other job methods use long.
        /// </summary>
        [ApiMethod("RenameJob")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object RenameJob(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] Int32 id, [ApiParameter("name")] String name)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");
            MSParametersValidationUtility.ValidateNotNullOrEmpty(name, "name");

            var job = service.GetJobByID(id);
            job.Name = name;
            return service.SetJob(job);
        }

        /// <summary>
        /// Lists worker results in a local-time range, optionally filtered by profile id and user
        /// name, using the same time-zone handling as GetJobResults.
        /// </summary>
        [ApiMethod("GetWorkerResults")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetWorkerResults(IRalviRioService service, ApiCallContext context, [ApiParameter("fromIncluding")] DateTime fromIncluding,
            [ApiParameter("toExcluding")] DateTime toExcluding, [ApiParameter("timeZoneID")] TimeZoneInfo timeZoneInfo,
            [ApiParameter("profileID", true)] Int64? profileID, [ApiParameter("userName", true)] String userName)
        {
            if (profileID != null)
                MSParametersValidationUtility.ValidateNotNegativeOrZero(profileID.Value, "profileID");

            // The user name filter may be absent; when given it must satisfy the user name rules.
            MSParametersValidationUtility.ValidateOptionalUserName(userName, "userName");

            fromIncluding = TimeZoneInfo.ConvertTimeToUtc(fromIncluding, timeZoneInfo);

            toExcluding = TimeZoneInfo.ConvertTimeToUtc(toExcluding, timeZoneInfo);

            var range = new MSDateTimeRange(fromIncluding, toExcluding);

            var outputArray = new JArray();

            var workerResults = service.GetWorkerResults(range, profileID, userName);

            foreach (var result in workerResults)
            {
                var workerResult = new JObject();
                workerResult["id"] = result.WorkerResultID;
                workerResult["userName"] = result.UserName;

                // Profile id and name appear only for results that belong to a profile.
                if (result.ProfileID.HasValue)
                {
                    workerResult["profileId"] = result.ProfileID.Value;
                    workerResult["profileName"] = result.ProfileName;
                }

                switch (result.Result)
                {
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Succeeded:
                        workerResult["result"] = "Succeeded";

                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Failed:
                        workerResult["result"] = "Failed";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Cancelled:
                        workerResult["result"] = "Cancelled";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Disconnected:
                        workerResult["result"] = "Disconnected";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.ThreadAbort:
                        workerResult["result"] = "ThreadAbort";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.CompletedWithErrors:
                        workerResult["result"] = "Succeeded With Errors";
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.CompletedWithWarnings:
                        workerResult["result"] = "Succeeded With Warnings";
                        break;
                }

                // Item count, start and completion times in the caller's zone, and the machine
                // name are added for every result.
                workerResult["itemsArchived"] = result.ItemsArchived;
                workerResult["startDateTime"] = TimeZoneInfo.ConvertTimeFromUtc(result.StartTime, timeZoneInfo).ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
                workerResult["completeDateTime"] = TimeZoneInfo.ConvertTimeFromUtc(result.CompleteTime, timeZoneInfo).ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
                workerResult["machineName"] = result.MachineName;

                outputArray.Add(workerResult);
            }

            return outputArray;
        }

        [ApiMethod("GetProfiles")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetProfiles(IRalviRioService service, ApiCallContext context, [ApiParameter("raw", ApiParameterType.Optional)] bool raw)
        {
            // Requires raw to be true; the profiles are returned as service objects, unfiltered
            // because both filter arguments are null.
            if (!raw)
                throw new ArgumentException("Value must be 'true'.");

            return service.GetProfiles(null, null).ToArray();
        }

        [ApiMethod("DeleteProfile")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void DeleteProfile(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] long id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Deletes a profile after the positive-id check.
            service.DeleteProfile(id);
        }

        [ApiMethod("RunProfile")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object RunProfile(IRalviRioService service, ApiCallContext context, [ApiParameter("id")] long id)
        {
            MSParametersValidationUtility.ValidateNotNegativeOrZero(id, "id");

            // Starts the saved profile and blocks in RunProfileInternal until the run completes,
            // returning its report.
            var ticket = service.StartProfile(id, false, false);

            return RunProfileInternal(service, context, ticket);
        }

        /// <summary>
        /// Runs a profile described entirely by the request body, without a stored profile record,
        /// and returns its report; raw must be true.
        /// </summary>
        [ApiMethod("RunTemporaryProfile")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object RunTemporaryProfile(IRalviRioService service, ApiCallContext context, [ApiParameter("properties", ApiParameterType.Json)] String properties, [ApiParameter("raw", ApiParameterType.Optional)] bool raw)
        {
            if (!raw)
                throw new ArgumentException("Value must be 'true'.");

            var profile = FastJsonSerializer.Deserialize<ProfileInfo>(properties);

            // A profile id or version marks an existing stored profile, so neither is allowed
            // here; the run is started from name, connector, type and properties only.
            if (profile.ProfileID != null)
                throw new Exception("Invalid profile.");

            if (profile.Version != null)
                throw new Exception("Profile must not contain a version number.");

            var ticket = service.StartProfile(profile.Name, profile.Connector, profile.Type, profile.Properties, false, false);

            return RunProfileInternal(service, context, ticket);
        }

        [ApiMethod("CreateProfile")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object CreateProfile(IRalviRioService service, ApiCallContext context, [ApiParameter("properties", ApiParameterType.Json)] String properties, [ApiParameter("raw", ApiParameterType.Optional)] bool raw)
        {
            // Requires raw to be true and, like RunTemporaryProfile, rejects bodies that carry a
            // profile id or version.
            if (!raw)
                throw new ArgumentException("Value must be 'true'.");

            var profile = FastJsonSerializer.Deserialize<ProfileInfo>(properties);

            if (profile.ProfileID != null)
                throw new Exception("Invalid profile.");

            if (profile.Version != null)
                throw new Exception("Profile must not contain a version number.");

            var name = profile.Name;

            // The name is passed by reference, so the service may adjust it; only the new id is
            // returned to the caller.
            var id = service.CreateProfile(profile.Owner, profile.Type, profile.Connector, ref name, profile.Properties, profile.ServerSideExecution);

            return new JObject()
            {
                { "id", id }
            };
        }

        /// <summary>
        /// Polls a started profile run until it reports Completed, copying progress, status text
        /// and log lines into the context on every round, then finishes the run and returns its
        /// report. FinishProfileRun is called only after completion has been seen.
        /// </summary>
        private static Object RunProfileInternal(IRalviRioService service, ApiCallContext context, MSBinaryString ticket)
        {
            ProfileRunStatus status = null;

            var wasCancelled = false;

            while (status == null || status.StatusType != ProfileRunStatusType.Completed)
            {
                // A cancellation request is forwarded once; the loop keeps polling afterwards
                // until the service itself reports Completed.
                if (!wasCancelled && context.CancellationPending)
                {
                    service.CancelProfileRun(ticket);
                    wasCancelled = true;
                }

                // The first call sends -1 as the known version, later calls the last
                // StatusVersion, with 500 as the third argument.
                status = service.GetProfileRunStatus(ticket, status != null ? status.StatusVersion : -1, 500);

                // Negative progress values are clamped to 0 before they reach the context.
                context.PercentProgress = Math.Max(0, status.ProgressPercentage);
                context.StatusText = status.StatusText;

                // Log output can hold several lines; each is appended separately so the context
                // receives it line by line.
                if (status.LogOutput != null)
                {
                    var reader = new StringReader(status.LogOutput);
                    String line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        context.AppendLineToOutput(line);
                    }
                }
            }

            service.FinishProfileRun(ticket);

            // Returns the report carried by the final Completed status.
            return status.Report;
        }

        /// <summary>
        /// Reads the selected directory service from the stored properties, creates the matching
        /// settings class, loads it for the active product type and fills defaults before returning
        /// it.
        /// </summary>
        [ApiMethod("GetDirectoryServicesConfiguration")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetDirectoryServicesConfiguration(IRalviRioService service, ApiCallContext context)
        {
            PropertySetBase properties = new MSServicePropertySetAdapter(service);

            // GetTypeOrDefault resolves the stored "selecteddirectoryservice" value, falling back
            // to a default type, and GetSettingsType maps that to the concrete settings class that
            // is instantiated.
            var settings = (MSDirectoryServicesSettings)Activator.CreateInstance(MSDirectoryServicesSettingsTypes.GetSettingsType(MSDirectoryServicesSettingsTypes.GetTypeOrDefault(properties.GetValue("selecteddirectoryservice"))));

            settings.Initialize(service.GetActiveProductSoftwareIdentification().ProductType, properties);
            settings.EnsureDefaultValuesAreSet();

            return settings;
        }

        /// <summary>
        /// Saves directory services settings from a JSON body whose "type" property picks the
        /// settings class; the object is validated for the active product type and then written to
        /// the stored properties.
        /// </summary>
        [ApiMethod("SetDirectoryServicesConfiguration")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetDirectoryServicesConfiguration(IRalviRioService service, ApiCallContext context, [ApiParameter("config", ApiParameterType.Json)] String config)
        {
            PropertySetBase properties = new MSServicePropertySetAdapter(service);

            var productType = service.GetActiveProductSoftwareIdentification().ProductType;

            // Sanity checks

            var obj = FastJsonSerializer.Deserialize<JObject>(config);

            var typeProperty = obj["type"];

            // A missing or non-string "type" property is rejected before any deserialization, with
            // the error naming "type".
            if (typeProperty == null || typeProperty.Type != JTokenType.String)
                throw new ArgumentOutOfRangeException("type");

            var type = MSDirectoryServicesSettingsTypes.GetSettingsType(ApiUtility.GetEnumValueFromString<MSDirectoryServicesSettingsType>((String)typeProperty));

            // MissingMemberHandling.Error makes Newtonsoft throw on JSON properties that the
            // chosen settings class does not have, so typos are rejected instead of ignored.
            var settings = (MSDirectoryServicesSettings)new JsonSerializer() { MissingMemberHandling = MissingMemberHandling.Error }.Deserialize(new JTokenReader(obj), type);

            settings.ValidateForSave(productType, "type");

            // Storing happens only after ValidateForSave has accepted the settings for this
            // product type.
            settings.StoreInProperties(productType, properties);
        }

        /// <summary>
        /// Synchronizes users with the directory service, or only reports the changes when dryRun
        /// is true; a null dryRun counts as false.
        /// </summary>
        [ApiMethod("SyncUsersWithDirectoryServices")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object SyncUsersWithDirectoryServices(IRalviRioService service, ApiCallContext context, [ApiParameter("dryRun")] bool? dryRun)
        {
            bool realDryRun = dryRun ?? false;

            var results = service.SynchronizeUsersWithDirectoryServices(realDryRun);
            var outputArray = new JArray();

            foreach (var result in results)
            {
                var jObject = new JObject();

                switch (result.State)
                {
                    case MSRepairDirectoryServiceMappingResultState.OK:
                        // Users that needed no change get an empty state string.
                        jObject["state"] = "";
                        break;
                    case MSRepairDirectoryServiceMappingResultState.Repaired:
                        jObject["state"] = "Repaired";
                        break;
                    case MSRepairDirectoryServiceMappingResultState.UserSetToDisabled:
                        jObject["state"] = "UserSetToDisabled";
                        break;
                    case MSRepairDirectoryServiceMappingResultState.UserSetToEnabled:
                        jObject["state"] = "UserSetToEnabled";
                        break;
                }

                jObject["userName"] = result.UserName;
                jObject["fullName"] = result.FullName;
                jObject["distinguishedName"] = result.DistinguishedName;

                // emailAddresses is added only when the directory returned at least one SMTP
                // address.
                if (result.SmtpAddresses != null && result.SmtpAddresses.Length > 0)
                {
                    var addrArray = new JArray();

                    foreach (var addr in result.SmtpAddresses)
                        addrArray.Add(addr);

                    jObject["emailAddresses"] = addrArray;
                }

                outputArray.Add(jObject);
            }

            return outputArray;
        }

        /// <summary>
        /// Loads the compliance settings for the active product type; the two Archive-only options
        /// are nulled for other product types.
        /// </summary>
        [ApiMethod("GetComplianceConfiguration")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetComplianceConfiguration(IRalviRioService service, ApiCallContext context)
        {
            var productType = service.GetActiveProductSoftwareIdentification().ProductType;
            PropertySetBase properties = new MSServicePropertySetAdapter(service);

            var result = new ComplianceConfiguration();

            result.Initialize(productType, properties);
            // For products other than Archive these options are reported as null rather than with
            // whatever Initialize loaded.
            if (productType != ProductType.Archive)
                result.AdminEmailPreviewEnabled = null;
            if (productType != ProductType.Archive)
                result.PasswordPolicyEnabled = null;

            return result;
        }

        /// <summary>
        /// Saves compliance settings after checking that the Archive-only options are present for
        /// Archive and absent for every other product type.
        /// </summary>
        [ApiMethod("SetComplianceConfiguration")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetComplianceConfiguration(IRalviRioService service, ApiCallContext context, [ApiParameter("config", ApiParameterType.Json)] String config)
        {
            var productType = service.GetActiveProductSoftwareIdentification().ProductType;
            PropertySetBase properties = new MSServicePropertySetAdapter(service);

            var compliance = FastJsonSerializer.Deserialize<ComplianceConfiguration>(config);

            // Archive requires AdminEmailPreviewEnabled and PasswordPolicyEnabled, other product
            // types forbid them; each check throws ArgumentException with a matching message.
            if (productType == ProductType.Archive)
            {
                if (compliance.AdminEmailPreviewEnabled == null)
                    throw new ArgumentException("Required property not specified for product type 'Archive'.");
            }
            if (productType != ProductType.Archive)
            {
                if (compliance.AdminEmailPreviewEnabled != null)
                    throw new ArgumentException("Specified property is not available for product type 'Compliance'.");
            }
            if (productType == ProductType.Archive)
            {
                if (compliance.PasswordPolicyEnabled == null)
                    throw new ArgumentException("Required property not specified for product type 'Archive'.");
            }
            if (productType != ProductType.Archive)
            {
                if (compliance.PasswordPolicyEnabled != null)
                    throw new ArgumentException("Specified property is not available for product type 'Compliance'.");
            }

            // Validation for the product type runs before the settings are written to the stored
            // properties.
            compliance.ValidateForSave(productType, "type");

            compliance.StoreInProperties(productType, properties);
        }

        [ApiMethod("GetSmtpSettings")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static Object GetSmtpSettings(IRalviRioService service, ApiCallContext context)
        {
            // Reads SMTP settings from the stored properties and calls PrepareForOutput before
            // returning them.
            PropertySetBase settings = new MSServicePropertySetAdapter(service);

            var smtpSettings = new SmtpSettings();
            smtpSettings.LoadFromProperties(settings);
            smtpSettings.PrepareForOutput();

            return smtpSettings;
        }

        [ApiMethod("SetSmtpSettings")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void SetSmtpSettings(IRalviRioService service, ApiCallContext context, [ApiParameter("settings", ApiParameterType.Json)] String settings)
        {
            // Deserializes the body, validates it with "smtpServer" passed to ValidateForSave, and
            // only then writes it to the stored properties.
            var settingsObject = FastJsonSerializer.Deserialize<SmtpSettings>(settings);

            settingsObject.ValidateForSave("smtpServer");

            PropertySetBase properties = new MSServicePropertySetAdapter(service);

            settingsObject.StoreInProperties(properties);
        }

        [ApiMethod("TestSmtpSettings")]
        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        public static void TestSmtpSettings(IRalviRioService service, ApiCallContext context)
        {
            // Sends a test e-mail using the subject and body from Strings, with null passed as the
            // first argument and the last three.
            service.SendEmail(null, Strings.SmtpSettingsToolTestSubject, Strings.SmtpSettingsToolTestBodyText, null, null, null);
        }

        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        [ApiMethod("GetRetentionPolicies")]
        public static RetentionPolicies GetRetentionPolicies(IRalviRioService service, ApiCallContext context)
        {
            // Returns the service's retention policy object directly.
            return service.GetRetentionPolicies();
        }

        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        [ApiMethod("SetRetentionPolicies")]
        public static void SetRetentionPolicies(IRalviRioService service, ApiCallContext context, [ApiParameter("config", ApiParameterType.Json)] String config)
        {
            // The JSON body is deserialized into RetentionPolicies and handed to the service
            // without further checks here.
            var policies = FastJsonSerializer.Deserialize<RetentionPolicies>(config);

            service.SetRetentionPolicies(policies);
        }

        [ApiMethodVisibility("TagVisibleForCloudArchiveAdmin")]
        [ApiMethod("ProcessRetentionPolicies")]
        public static void ProcessRetentionPolicies(IRalviRioService service, ApiCallContext context)
        {
            // Applies the retention policies in the background worker; no parameters are involved.
            ApiHelpers.RunBackgroundWorkerWithPercentProgress(service, context, (jobManager) => service.ProcessRetentionPolicies(jobManager));
        }
    }
}
