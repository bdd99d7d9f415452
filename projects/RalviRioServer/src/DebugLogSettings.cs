/*
 * Maps the JSON debugLog block: an enabled flag and a path, left at false or null when their keys
 * are missing.
 */
using Newtonsoft.Json;

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	sealed class DebugLogSettings
	{
		[JsonProperty("enabled")]
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		[JsonProperty("path")]
		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		bool _enabled;
		string _path;
	}
