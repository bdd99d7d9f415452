/*
 * Pairs the UIDs of copied messages with the UIDs they received in the target folder, turning each
 * number into a unique-ID string together with its folder's validity value. The constructor fills
 * two lookup dictionaries and two ordered lists in one pass, and every accessor only reads them,
 * so nothing changes after construction.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	[ComVisible(false)]
	public class ImapCopyResult
	{
		/// <summary>
		/// source and target are parallel arrays in which source[i] became target[i]; for example,
		/// source {5, 6} with target {10, 11} yields two pairs. Arrays of different lengths cannot
		/// be paired and are reported as a ParsingError.
		/// </summary>
		internal ImapCopyResult(uint sourceValidity, uint targetValidity, uint[] source, uint[] target)
		{
			if (source.Length != target.Length)
			{
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			}

			_targetToSource = new Dictionary<string, string>();
			_sourceToTarget = new Dictionary<string, string>();

			_sourceUids = new List<string>();
			_targetUids = new List<string>();

			for (int i = 0; i < source.Length; i++)
			{
				string sourceUid = ImapMessageSet.BuildUniqueId(sourceValidity, source[i]);
				string targetUid = ImapMessageSet.BuildUniqueId(targetValidity, target[i]);

				// A repeated UID overwrites its earlier dictionary entry while the lists keep
				// every occurrence, so MessageCount can exceed the number of distinct mappings.
				_targetToSource[targetUid] = sourceUid;
				_sourceToTarget[sourceUid] = targetUid;

				_sourceUids.Add(sourceUid);
				_targetUids.Add(targetUid);
			}
		}

		public string[] GetTargetUniqueIds()
		{
			return _targetUids.ToArray();
		}

		public string[] GetSourceUniqueIds()
		{
			return _sourceUids.ToArray();
		}

		public ImapMessageSet GetTargetMessageSet()
		{
			ImapMessageSet s = new ImapMessageSet();
			foreach (string u in _targetUids)
			{
				s.Add(u);
			}
			return s;
		}

		public ImapMessageSet GetSourceMessageSet()
		{
			ImapMessageSet s = new ImapMessageSet();
			foreach (string u in _sourceUids)
			{
				s.Add(u);
			}
			return s;
		}

		public string MapTargetToSource(string targetUniqueId)
		{
			string s;
			// TryGetValue leaves s null when the ID is absent, so an unknown ID maps to null
			// instead of throwing.
			_targetToSource.TryGetValue(targetUniqueId, out s);
			return s;
		}

		public string MapSourceToTarget(string sourceUniqueId)
		{
			string s;
			_sourceToTarget.TryGetValue(sourceUniqueId, out s);
			return s;
		}

		public int MessageCount => _targetUids.Count;

		private readonly Dictionary<string, string> _targetToSource;
		private readonly Dictionary<string, string> _sourceToTarget;
		private readonly List<string> _sourceUids; 
		private readonly List<string> _targetUids;
	}
}
