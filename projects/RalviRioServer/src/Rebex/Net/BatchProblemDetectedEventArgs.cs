/*
 * Carries one problem found during a batch transfer to the event handler and takes back the
 * handler's choice. The paths and problem type of the failing item are read from the
 * IBatchException, while lengths and timestamps come from the constructor. Action starts at the
 * default action. The setters for Action and NewName check each reply, so only accepted values are
 * ever stored.
 */
using System;
using System.IO;
using Rebex.IO;

namespace Rebex.Net
{
	/// <summary>
	/// Contains problem information for <see cref="T:Rebex.Net.BatchProblemDetectedEventHandler" />. 
	/// </summary>
	[Serializable]
	public class BatchProblemDetectedEventArgs : EventArgs
	{
		private BatchOperation _operation;
		private IBatchException _exception;
		/// <summary>
		/// _possibleActions is a flag combination fixed at construction. After construction,
		/// _action changes only through the validated setter.
		/// </summary>
		private BatchAction _possibleActions, _action;
		private long _remoteFileLength, _localFileLength;
		private DateTime _remoteFileModified, _localFileModified;
		private string _newName;
		/// <summary>
		/// The caller's array is stored itself rather than a copy, so later changes to it change
		/// what NewName accepts.
		/// </summary>
		private char[] _invalidNameChars;

		/// <summary>
		///  Gets the operation that triggered the <see cref="T:Rebex.Net.BatchProblemDetectedEventHandler" />. 
		/// </summary>
		public BatchOperation Operation { get { return _operation; } }

		/// <summary>
		/// Gets the <see cref="T:Rebex.Net.IBatchException" /> that caused the problem.
		/// </summary>
		public IBatchException Exception { get { return _exception; } }

		/// <summary>
		///  Gets the remote file path involved in the problem. 
		/// </summary>
		public string RemotePath { get { return _exception.RemotePath; } }

		/// <summary>
		///  Gets the remote file length involved in the problem (in bytes). 
		/// </summary>
		public long RemoteFileLength { get { return _remoteFileLength; } }

		/// <summary>
		/// Gets the remote file last modified timestamp involved in the problem. 
		/// </summary>
		public DateTime RemoteFileModified { get { return _remoteFileModified; } }

		/// <summary>
		///  Gets the local file path involved in the problem. 
		/// </summary>
		public string LocalPath { get { return _exception.LocalPath; } }

		/// <summary>
		///  Gets the local file length involved in the problem (in bytes). 
		/// </summary>
		public long LocalFileLength { get { return _localFileLength; } }

		/// <summary>
		///  Gets the local file last modified timestamp involved in the problem. 
		/// </summary>
		public DateTime LocalFileModified { get { return _localFileModified; } }

		/// <summary>
		///  Gets the type of a problem during a batch operation. 
		/// </summary>
		public BatchProblemType ProblemType { get { return _exception.ProblemType; } }

		/// <summary>
		/// Gets the collection of possible actions in response to the problem. 
		/// </summary>
		public BatchAction PossibleActions { get { return _possibleActions; } }

		/// <summary>
		/// Represents the action done in response to the problem. 
		/// </summary>
		public BatchAction Action
		{
			get { return _action; }
			set
			{
				// Two checks must pass. The value must be a defined BatchAction, with Rename let
				// through explicitly, and every flag in it must be among PossibleActions. A
				// rejected value leaves the previous action in place.
				if (value != BatchAction.Rename && !Enum.IsDefined(typeof(BatchAction), value))
					throw new ArgumentException(String.Format("The specified value ({0}) is not a valid action {1}.", value, typeof(BatchAction).Name), "value");
				if (!IsActionPossible(value))
					throw new InvalidOperationException(String.Format("The specified action ({0}) cannot be selected in the current state. Use PossibleActions property or IsActionPossible method to determine whether an action is possible.", value));
				_action = value;
			}
		}

		/// <summary>
		/// <para>Represents the new name. </para>
		/// </summary>
		/// <remarks>
		/// <para>This value only applies when <see cref="Action"/> is set to <see cref="BatchAction.Rename"/>. </para>
		/// <para>In the <see cref="T:Rebex.Net.BatchProblemDetectedEventHandler" /> event handler you may change the destination name for the file. You may also obtain the information about the original destination name using the <see cref="Exception"/> property. </para>
		/// </remarks>
		public string NewName
		{
			get { return _newName; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value", "Path cannot be null.");

				if (value.Length == 0)
					throw new ArgumentException("Path cannot be empty.", "value");

				// The forbidden characters are the set passed to the constructor, so they follow
				// whatever rules the caller supplied. A rejected name leaves the old value in
				// place.
				if (value.IndexOfAny(_invalidNameChars) >= 0)
					throw new ArgumentException(String.Format("NewName '{0}' contains one or more invalid characters.", value), "value");

				_newName = value;
			}
		}

		/// <summary>
		/// Constructs instance of the BatchProblemDetectedEventArgs class.
		/// </summary>
		public BatchProblemDetectedEventArgs(IBatchException exception, BatchOperation operation, BatchAction defaultAction, BatchAction possibleActions, long remoteFileLength, DateTime remoteFileModified, long localFileLength, DateTime localFileModified, char[] invalidNameChars)
		{
			_operation = operation;
			_exception = exception;
			// The default action becomes the initial Action without the checks that the setter
			// applies.
			_action = defaultAction;
			_possibleActions = possibleActions;
			_remoteFileLength = remoteFileLength;
			_remoteFileModified = remoteFileModified;
			_localFileLength = localFileLength;
			_localFileModified = localFileModified;
			_invalidNameChars = invalidNameChars;
		}

		/// <summary>
		/// Determines whether a specified action is available.
		/// </summary>
		public bool IsActionPossible(BatchAction action)
		{
			// This is a subset test on flags. With PossibleActions A|B, asking for A gives (A &
			// (A|B)) == A, which is true, while A|C loses C and fails. A zero value always passes,
			// because 0 & anything is 0.
			return ((action & _possibleActions) == action);
		}
	}
}
