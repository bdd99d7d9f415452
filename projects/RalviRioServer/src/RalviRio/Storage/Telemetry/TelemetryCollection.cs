/*
 * Gathers named telemetry sources into one JSON report whose data section is stamped with a salted
 * hash, and provides a source that counts users by rights and login type. Sources are registered
 * with Add. Prepare then serializes them once, with a given timestamp, into preparedJson, which
 * SaveToFile and WriteToOutput emit unchanged; neither runs before Prepare. Serialization calls
 * each source's GetObject, requires one GeneralTelemetry under a fixed key, and wraps the values
 * together with the constant 4 and the hash. UsersTelemetry builds its counts from
 * Store.GetUserInfo in CollectData.
 */
using RalviRio.Common;
using RalviRio.Common.Types;
using Newtonsoft.Json;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace RalviRio.Storage.Telemetry
{
    public sealed class TelemetryCollection
    {
        public TelemetryCollection(Dictionary<string, ITelemetry> telemetries = null)
        {
            this.Add(telemetries);
        }

        /// <summary>
        /// The salt is fixed: a table string followed by the lowercase hex digits of 0 to 15,
        /// written twice, so 32 digits joined by the 2790 separator. Every call returns the same
        /// text.
        /// </summary>
        private static string GetSalt()
        {
            return StringTable.Get(228064) + string.Join(StringTable.Get(2790), from x in Enumerable.Range(0, 32)
            select Convert.ToString(x % 16, 16));
        }

        /// <summary>
        /// Hashes the given text with the salt and the digit 4 appended, encoded as UTF-8.
        /// </summary>
        public static string ComputeHash(string data)
        {
            data += TelemetryCollection.GetSalt() + 4.ToString();
            return Hashing.SecureHashString(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Hashes an object's compact JSON after the 228089 regex replacement. ASCII encoding turns
        /// each non-ASCII character into a question mark, so changing the encoding, the settings or
        /// the regex changes every hash.
        /// </summary>
        private static string ComputeObjectHash(object o)
        {
            string text = JsonConvert.SerializeObject(o, Formatting.None, TelemetryCollection.jsonSettings);
            text = Regex.Replace(text, StringTable.Get(228089), StringTable.Get(2790)) + TelemetryCollection.GetSalt() + 4.ToString();
            return Hashing.SecureHashString(Encoding.ASCII.GetBytes(text));
        }

        public void Add(Dictionary<string, ITelemetry> telemetries)
        {
            if (telemetries != null)
            {
                foreach (KeyValuePair<string, ITelemetry> keyValuePair in telemetries)
                {
                    this.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// Duplicate keys are rejected, and so is the 7961 key, because Serialize uses that key for
        /// the timestamp and an entry under it would overwrite the timestamp.
        /// </summary>
        public void Add(string key, ITelemetry telemetry)
        {
            if (this.telemetries.ContainsKey(key) || key == StringTable.Get(7961))
            {
                throw new ArgumentException(StringTable.Get(228106), StringTable.Get(39399));
            }
            this.telemetries.Add(key, telemetry);
        }

        /// <summary>
        /// Builds the data map with the timestamp entry first, followed by the sources in
        /// dictionary order. The order matters because it fixes the JSON text that gets hashed.
        /// </summary>
        private string Serialize(DateTime timestamp, bool indented)
        {
            Dictionary<string, object> collectionValues = new Dictionary<string, object>();
            collectionValues[StringTable.Get(7961)] = timestamp;
            bool flag = false;
            foreach (KeyValuePair<string, ITelemetry> keyValuePair in this.telemetries)
            {
                if (keyValuePair.Value is GeneralTelemetry && keyValuePair.Key == StringTable.Get(220709))
                {
                    flag = true;
                }
                // GetObject is called for every source before the GeneralTelemetry check below, so
                // all sources are collected even when serialization then fails.
                collectionValues[keyValuePair.Key] = keyValuePair.Value.GetObject();
            }
            // Serialization fails unless some entry under key 220709 is a GeneralTelemetry.
            if (!flag)
            {
                throw new Exception(StringTable.Get(228147));
            }
            // The hash covers only the data map and always uses compact JSON, so the indented flag
            // changes the layout of the output but not how the hash is computed.
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {
                    StringTable.Get(5867),
                    4
                },
                {
                    StringTable.Get(228256),
                    TelemetryCollection.ComputeObjectHash(collectionValues)
                },
                {
                    StringTable.Get(28822),
                    collectionValues
                }
            }, indented ? Formatting.Indented : Formatting.None, TelemetryCollection.jsonSettings);
        }

        /// <summary>
        /// Serializes with the current UTC time in indented form for display. It does not touch
        /// preparedJson.
        /// </summary>
        public string Serialize()
        {
            return this.Serialize(DateTime.UtcNow, true);
        }

        /// <summary>
        /// Captures a compact snapshot. A later Prepare replaces it, and both outputs below write
        /// exactly this text.
        /// </summary>
        public void Prepare(DateTime timestamp)
        {
            this.preparedJson = this.Serialize(timestamp, false);
        }

        public void SaveToFile(string path)
        {
            if (this.preparedJson == null)
            {
                throw new Exception(StringTable.Get(228269));
            }
            File.WriteAllText(path, this.preparedJson);
        }

        public void WriteToOutput()
        {
            if (this.preparedJson == null)
            {
                throw new Exception(StringTable.Get(228269));
            }
            ConsoleOutput.Write(this.preparedJson);
        }

        /// <summary>
        /// Shared by hashing and output: null values are left out and dates use ISO format.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatHandling = DateFormatHandling.IsoDateFormat
        };

        private string preparedJson;

        private Dictionary<string, ITelemetry> telemetries = new Dictionary<string, ITelemetry>();
    }

        /// <summary>
        /// Counts users by rights, authentication type and folder access for the telemetry report.
        /// </summary>
        public sealed class UsersTelemetry : TelemetryBase
        {
            public UsersTelemetry(RalviRio_ ralvirio) : base(ralvirio)
            {
            }

            protected override object CollectData()
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                UserInfoList userInfo = this.Store.GetUserInfo(true, false);
                // All users returned by GetUserInfo(true, false) are counted here.
                dictionary[StringTable.Get(6485)] = userInfo.Count;
                int num = 0;
                Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
                dictionary[StringTable.Get(228294)] = dictionary2;
                // Every counter starts at 0. This makes each key appear in the output even with no
                // users, and it lets the increments below read the current value without a
                // missing-key error.
                dictionary2[StringTable.Get(2752)] = 0;
                dictionary2[StringTable.Get(9354)] = 0;
                dictionary2[StringTable.Get(228303)] = 0;
                dictionary2[StringTable.Get(228328)] = 0;
                dictionary2[StringTable.Get(228353)] = 0;
                dictionary2[StringTable.Get(228374)] = 0;
                dictionary2[StringTable.Get(228399)] = 0;
                dictionary2[StringTable.Get(228420)] = 0;
                dictionary2[StringTable.Get(9464)] = 0;
                Dictionary<string, int> dictionary3 = new Dictionary<string, int>();
                dictionary[StringTable.Get(145543)] = dictionary3;
                dictionary3[StringTable.Get(57082)] = 0;
                dictionary3[StringTable.Get(228441)] = 0;
                foreach (UserInfo userInfo2 in userInfo)
                {
                    // Admin, login and delete rights are counted independently, so one user can
                    // raise several counters.
                    if (userInfo2.IsAdmin)
                    {
                        int num2 = dictionary2[StringTable.Get(2752)];
                        dictionary2[StringTable.Get(2752)] = num2 + 1;
                    }
                    if (EnumHelper.HasFlag(userInfo2.Rights, UserRights.Login))
                    {
                        int num3 = dictionary2[StringTable.Get(9354)];
                        dictionary2[StringTable.Get(9354)] = num3 + 1;
                    }
                    // Only the two import bits are examined, and each user lands in at most one of
                    // three counters. A user with both bits counts only under 228303, not under
                    // 228328 or 228353; a user with neither is not counted.
                    switch (userInfo2.Rights & (UserRights.Import | UserRights.ModifyImportProfiles))
                    {
                        case UserRights.Import:
                            {
                                int num4 = dictionary2[StringTable.Get(228328)];
                                dictionary2[StringTable.Get(228328)] = num4 + 1;
                                break;
                            }
                        case UserRights.ModifyImportProfiles:
                            {
                                int num5 = dictionary2[StringTable.Get(228353)];
                                dictionary2[StringTable.Get(228353)] = num5 + 1;
                                break;
                            }
                        case UserRights.Import | UserRights.ModifyImportProfiles:
                            {
                                int num6 = dictionary2[StringTable.Get(228303)];
                                dictionary2[StringTable.Get(228303)] = num6 + 1;
                                break;
                            }
                    }
                    // The export bits follow the same rule: both bits go to 228374, one bit alone
                    // goes to its own counter, and neither bit goes nowhere.
                    switch (userInfo2.Rights & (UserRights.Export | UserRights.ModifyExportProfiles))
                    {
                        case UserRights.Export:
                            {
                                int num7 = dictionary2[StringTable.Get(228399)];
                                dictionary2[StringTable.Get(228399)] = num7 + 1;
                                break;
                            }
                        case UserRights.ModifyExportProfiles:
                            {
                                int num8 = dictionary2[StringTable.Get(228420)];
                                dictionary2[StringTable.Get(228420)] = num8 + 1;
                                break;
                            }
                        case UserRights.Export | UserRights.ModifyExportProfiles:
                            {
                                int num9 = dictionary2[StringTable.Get(228374)];
                                dictionary2[StringTable.Get(228374)] = num9 + 1;
                                break;
                            }
                    }
                    if (EnumHelper.HasFlag(userInfo2.Rights, UserRights.Delete))
                    {
                        int num10 = dictionary2[StringTable.Get(9464)];
                        dictionary2[StringTable.Get(9464)] = num10 + 1;
                    }
                    // Users with an authentication type other than DirectoryServices or Internal
                    // fall into neither counter.
                    if (userInfo2.Auth == UserAuth.DirectoryServices)
                    {
                        int num11 = dictionary3[StringTable.Get(228441)];
                        dictionary3[StringTable.Get(228441)] = num11 + 1;
                    }
                    if (userInfo2.Auth == UserAuth.Internal)
                    {
                        int num12 = dictionary3[StringTable.Get(57082)];
                        dictionary3[StringTable.Get(57082)] = num12 + 1;
                    }
                    // A user counts only when more than one folder entry has access other than
                    // None. For example, two such entries count, while one such entry plus any
                    // number of None entries does not.
                    if (userInfo2.FolderAccessList.Count((KeyValuePair<string, FolderAccess> kvp) => kvp.Value != FolderAccess.None) > 1)
                    {
                        num++;
                    }
                }
                dictionary[StringTable.Get(228454)] = num;
                return dictionary;
            }
        }
}
