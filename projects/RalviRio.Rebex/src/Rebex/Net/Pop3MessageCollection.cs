/*
 * Keeps the server's message list in insertion order and indexes it two more ways, by unique ID
 * and by sequence number, so lookups by either key avoid a scan. The list is the only serialized
 * state; the two hashtables are rebuilt after deserialization. Every mutating path updates the
 * list and both tables together under a lock on the list, which is also exposed as SyncRoot.
 * Entries with a null unique ID or a sequence number of 0 stay in the list but are left out of the
 * matching table, so they cannot be found or removed through that key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Rebex.Utils;

namespace Rebex.Net
{
	/// <summary>
	/// Represents collection of <see cref="Pop3MessageInfo"/> objects.
	/// </summary>
	[ComVisible(false), Serializable()]
	public sealed class Pop3MessageCollection : IEnumerable<Pop3MessageInfo>, IList<Pop3MessageInfo>, IDeserializationCallback
	{
		/// <summary>
		/// Maps unique ID to message. It is non-serialized because OnDeserialization rebuilds it
		/// from the list.
		/// </summary>
		[NonSerialized()]
		private Hashtable _uidTable;

		/// <summary>
		/// Maps sequence number to message, rebuilt the same way after deserialization.
		/// </summary>
		[NonSerialized()]
		private Hashtable _numTable;

		/// <summary>
		/// The ordered store and the lock object for all mutations. It is readonly, so the lock
		/// target never changes.
		/// </summary>
		private readonly ArrayList _list;

		/// <summary>
		/// Default sequence-number comparer, created on the first sort that needs it and not
		/// serialized.
		/// </summary>
		[NonSerialized()]
		private Pop3MessageInfoComparer _comparer;


		//--- constructors ---------------------------------------------------------------------

		/// <summary>Initializes a new instance of the <see cref="Pop3MessageCollection"/> class.</summary>
		public Pop3MessageCollection()
			: this(new ArrayList(), new Hashtable(), new Hashtable())
		{
		}


		/// <summary>
		/// Takes the given list and tables as they are, without copying. Clone passes in shallow
		/// copies, so the new collection shares message objects but not containers.
		/// </summary>
		private	Pop3MessageCollection(ArrayList itemList, Hashtable uidTable, Hashtable numTable)
		{
			_uidTable = uidTable;
			_numTable = numTable;
			_list = itemList;
		}


		/// <summary>
		/// Creates a copy of <see cref="Pop3MessageCollection"/> object.
		/// </summary>
		public Pop3MessageCollection Clone()
		{
			// Shallow copy: the list and tables are new containers but hold the same
			// Pop3MessageInfo instances as the original.
			return new Pop3MessageCollection((ArrayList)_list.Clone(), (Hashtable)_uidTable.Clone(), (Hashtable)_numTable.Clone());
		}


		//--- IEnumerator / IEnumerable --------------------------------------------------------------

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}


		/// <summary>Returns an enumerator that iterates through a collection.</summary>
		/// <param name="index">Index of the first element.</param>
		/// <param name="count">The number of elements to return.</param>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public IEnumerator GetEnumerator(int index, int count)
		{
			// Uses ArrayList's range enumerator; index and count must describe a range inside the
			// list, or ArrayList throws.
			return _list.GetEnumerator(index, count);
		}


		public IEnumerator<Pop3MessageInfo> GetEnumerator()
		{
			// Wraps the untyped list with the SafeCast extension to produce a typed enumerator.
			return _list.SafeCast<Pop3MessageInfo>().GetEnumerator();
		}


		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		public object SyncRoot {
			get {
				return _list;
			}
		}

		//--- public methods -------------------------------------------------------------------

		// internal add method used by Pop3.ListMessages (fills hashtables and checks for collisions)
		internal void AddInternal(Pop3MessageInfo item, bool allowDuplicateUniqueIds)
		{
			// Builds the list the server reports. A repeated unique ID is rejected with
			// ServerProtocolViolation unless allowDuplicateUniqueIds is true. In that case the
			// later message still goes into the list while the table keeps the first, so Find by
			// that ID returns the earlier message. A repeated nonzero sequence number is always
			// rejected. Each error also puts an error code, the unique ID and the sequence number
			// into Data.
			lock (_list) {
				if (item.UniqueId != null) {
					if (_uidTable.ContainsKey(item.UniqueId)) {
						if (allowDuplicateUniqueIds == false) {
							throw new Pop3Exception(
								StringUtil.Format("POP3 message list contains more than one message with an identical unique ID '{0}'.", item.UniqueId),
								Pop3ExceptionStatus.ServerProtocolViolation) {Data = { { "errorCode", 30011 }, { "uniqueId", item.UniqueId }, { "sequenceNumber", item.SequenceNumber } }};
						}
					}
					else {
						_uidTable.Add(item.UniqueId, item);
					}
				}
				if (item.SequenceNumber != 0) {
					if (_numTable.ContainsKey(item.SequenceNumber)) {
						throw new Pop3Exception(
							StringUtil.Format("POP3 message list contains more than one message with an identical sequence number '{0}'.", item.SequenceNumber),
								Pop3ExceptionStatus.ServerProtocolViolation){Data = { { "errorCode", 30010 }, { "uniqueId", item.UniqueId }, { "sequenceNumber", item.SequenceNumber } }};
					}
					_numTable.Add(item.SequenceNumber, item);
				}
				_list.Add(item);
			}
		}

		/// <summary>
		/// Shared by Insert and Add; a negative index means append. Unlike AddInternal, any
		/// repeated key throws ArgumentException, keeping each table one-to-one with the indexed
		/// messages.
		/// </summary>
		private void InsertInternal(int index, Pop3MessageInfo item)
		{
			lock (_list) {
				// Checked first so the caller gets ArgumentNullException rather than a
				// NullReferenceException from reading item.UniqueId.
				if (item == null) {
					throw new ArgumentNullException("item");
				}

				if (item.UniqueId != null) {
					if (_uidTable.ContainsKey(item.UniqueId)) {
						throw new ArgumentException(
							StringUtil.Format("Pop3MessageCollection already contains message with unique ID '{0}'.", item.UniqueId), "item");
					}
				}
				if (item.SequenceNumber != 0) {
					if (_numTable.ContainsKey(item.SequenceNumber)) {
						throw new ArgumentException(
							StringUtil.Format("Pop3MessageCollection already contains message with sequence number '{0}'.", item.SequenceNumber), "item");
					}
					_numTable.Add(item.SequenceNumber, item);
				}
				if (item.UniqueId != null)
					_uidTable.Add(item.UniqueId, item);
				// Example: Insert(0, m) puts m at the front, while Add passes -1, so m is appended
				// at the end.
				if (index >= 0)
					_list.Insert(index, item);
				else
					_list.Add(item);
			}
		}


		/// <summary>
		/// Inserts <see cref="Pop3MessageInfo"/> object the collection.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="item">The item.</param>
		/// <remarks>
		/// It is the caller's responsibility to keep in the collection only <see cref="Pop3MessageInfo"/> 
		/// objects with different unique IDs ordered by their sequence numbers.
		/// </remarks>
		/// <exception cref="ArgumentNullException">Message is a null reference.</exception>
		/// <exception cref="ArgumentException">Message is incompatible with the collection items (has unparsable header or duplicate UID).</exception>
		public void Insert(int index, Pop3MessageInfo item)
		{
			InsertInternal(index, item);
		}


		/// <summary>
		/// Adds the specified <see cref="Pop3MessageInfo"/> object to the end of the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <remarks>
		/// It is the caller's responsibility to keep in the collection only <see cref="Pop3MessageInfo"/> 
		/// objects with different unique IDs ordered by their sequence numbers.
		/// </remarks>
		/// <exception cref="ArgumentNullException">Message is a null reference.</exception>
		/// <exception cref="ArgumentException">Message is incompatible with the collection items (has unparsable header or duplicate UID).</exception>
		public void Add(Pop3MessageInfo item)
		{
			InsertInternal(-1, item);
		}


		/// <summary>
		/// Explicit interface version that returns a bool. A message absent from the list yields
		/// false without touching the tables. Keys of null or 0 were never indexed, so they are
		/// skipped when removing from the tables.
		/// </summary>
		bool ICollection<Pop3MessageInfo>.Remove(Pop3MessageInfo item)
		{
			lock (_list) {
				if (item == null) {
					throw new ArgumentNullException("item");
				}
				// Pop3MessageInfo does not override Equals, so membership here is by reference: a
				// separate object with the same values is not found.
				if (!_list.Contains(item))
					return false;

				_list.Remove(item);
				if (item.UniqueId != null && _uidTable[item.UniqueId] == item)
					_uidTable.Remove(item.UniqueId);
				if (item.SequenceNumber != 0)
					_numTable.Remove(item.SequenceNumber);
				return true;
			}
		}


		/// <summary>
		/// Removes the specified <see cref="Pop3MessageInfo"/> object from the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <exception cref="ArgumentNullException">Message is a null reference.</exception>
		/// <exception cref="ArgumentException">The <see cref="Pop3MessageCollection"/> does not contain specified <see cref="Pop3MessageInfo"/>.</exception>
		public void Remove(Pop3MessageInfo item)
		{
			// Turns the false result of the interface method into an ArgumentException, so this
			// public overload throws on an absent message.
			if (!((ICollection<Pop3MessageInfo>) this).Remove(item))
				throw new ArgumentException("Pop3MessageCollection does not contain the message.", "item");
		}


		/// <summary>
		/// Removes the <see cref="Pop3MessageInfo"/> object with specified UID from the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		/// <param name="uniqueId">The unique id.</param>
		/// <exception cref="ArgumentException">The <see cref="Pop3MessageCollection"/> does not contain specified <see cref="Pop3MessageInfo"/>.</exception>
		public void Remove(string uniqueId)
		{
			lock (_list) {
				// The key lookup finds the message, and the call below removes it from the list
				// and both tables. Monitor locks are re-entrant, so the nested lock in that call
				// does not deadlock.
				Pop3MessageInfo message = (Pop3MessageInfo)_uidTable[uniqueId];
				if (message == null)
					throw new ArgumentException("Pop3MessageCollection does not contain the message.", "item");
				Remove(message);
			}
		}


		/// <summary>
		/// Removes the <see cref="Pop3MessageInfo"/> object with specified sequence number from the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		/// <param name="sequenceNumber">The sequence number.</param>
		/// <exception cref="ArgumentException">The <see cref="Pop3MessageCollection"/> does not contain specified <see cref="Pop3MessageInfo"/>.</exception>
		public void Remove(int sequenceNumber)
		{
			lock (_list) {
				// Same pattern as the UID overload. A message stored with sequence number 0 was
				// never indexed and so cannot be removed this way.
				Pop3MessageInfo message = (Pop3MessageInfo)_numTable[sequenceNumber];
				if (message == null)
					throw new ArgumentException("Pop3MessageCollection does not contain the message.", "item");
				Remove(message);
			}
		}


		/// <summary>
		/// Removes the <see cref="Pop3MessageInfo"/> object at the specified index.
		/// </summary>
		/// <param name="index">The index within <see cref="Pop3MessageCollection"/>.</param>
		/// <exception cref="ArgumentOutOfRangeException"><i>index</i> is not a valid index (<i>index</i> &lt; 0 or <i>index</i> &gt;= <see cref="Count"/>).</exception>
		public void RemoveAt(int index)
		{
			lock (_list) {
				// Bounds are checked before the element is read, so a bad index gets the
				// out-of-range error built here rather than ArrayList's.
				if (index < 0 || index >= _list.Count) {
					throw Messages.CreateArgumentOutOfRangeException("index", index, "Index is out of the bounds of an array.");
				}
				Pop3MessageInfo message = (Pop3MessageInfo) _list[index];
				_list.RemoveAt(index);
				if (message.UniqueId != null && _uidTable[message.UniqueId] == message)
					_uidTable.Remove(message.UniqueId);
				if (message.SequenceNumber != 0)
					_numTable.Remove(message.SequenceNumber);
			}
		}


		/// <summary>
		/// Gets the number of elements contained in the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		public int Count {
			get {
				return _list.Count;
			}
		}


		/// <summary>
		/// Gets or sets the <see cref="Pop3MessageInfo"/> object at the specified index.
		/// </summary>
		/// <value>The <see cref="Pop3MessageInfo"/> object at the index.</value>
		public Pop3MessageInfo this[int index] {
			get {
				return (Pop3MessageInfo) _list[index];
			}
			set {
				lock (_list) {
					// Both keys are validated against the tables before anything changes, so a
					// rejected value leaves the collection as it was. A key already held by the
					// message being replaced counts as free. The old keys are then removed before
					// the new ones are added; in the reverse order, a value reusing the old
					// message's key would make Hashtable.Add throw on the duplicate.
					Pop3MessageInfo old = (Pop3MessageInfo)_list[index];

					// step 1 - check UID
					if (value.UniqueId != null) {
						Pop3MessageInfo storedMessage = (Pop3MessageInfo)_uidTable[value.UniqueId];
						if (storedMessage != null && storedMessage != old) {
							throw new ArgumentException(
								StringUtil.Format("Pop3MessageCollection already contains message with unique ID '{0}'.", value.UniqueId), "item");
						}
					}
					// step 2 - check sequence number
					if (value.SequenceNumber != 0) {
						Pop3MessageInfo storedMessage = (Pop3MessageInfo)_numTable[value.SequenceNumber];
						if (storedMessage != null && storedMessage != old) {
							throw new ArgumentException(
								StringUtil.Format("Pop3MessageCollection already contains message with sequence number '{0}'.", value.SequenceNumber), "item");
						}
					}

					// step 3 - remove
					if (old.UniqueId != null)
						_uidTable.Remove(old.UniqueId);
					if (old.SequenceNumber != 0)
						_numTable.Remove(old.SequenceNumber);

					// step 4 - set new
					_list[index] = value;

					// step 5 - add hash records
					if (value.UniqueId != null)
						_uidTable.Add(value.UniqueId, value);
					// Example: replacing a message numbered 3 with another object numbered 3
					// passes the checks, because the stored entry is the old message. The table
					// then ends up pointing at the new object.
					if (value.SequenceNumber != 0)
						_numTable.Add(value.SequenceNumber, value);
				}
			}
		}


		/// <summary>
		/// Returns <see cref="Pop3MessageInfo"/> object with specified UID.
		/// </summary>
		/// <param name="uniqueId">The message unique ID.</param>
		/// <returns><see cref="Pop3MessageInfo"/> object with specified UID of <b>null</b> if message was not found.</returns>
		public Pop3MessageInfo Find(string uniqueId)
		{
			// Hashtable returns null for a missing key, which gives the null result, and throws
			// ArgumentNullException for a null uniqueId. When duplicate UIDs were allowed at
			// listing, this returns the first listed message.
			return (Pop3MessageInfo)_uidTable[uniqueId];
		}


		/// <summary>
		/// Returns <see cref="Pop3MessageInfo"/> object with specified sequence number.
		/// </summary>
		/// <param name="sequenceNumber">The message sequence number.</param>
		/// <returns><see cref="Pop3MessageInfo"/> object with specified sequence number or <b>null</b> if message was not found.</returns>
		public Pop3MessageInfo Find(int sequenceNumber)
		{
			// The int is boxed as the key. 0 never finds anything because unnumbered messages are
			// not indexed.
			return (Pop3MessageInfo)_numTable[sequenceNumber];
		}


		/// <summary>
		/// Sorts the messages in the <see cref="Pop3MessageCollection"/> by sequence numbers.
		/// </summary>
		public void Sort()
		{
			lock (_list) {
				// Sorting reorders only the list; the tables are keyed by value, not position, so
				// they stay valid.
				if(_comparer == null)
					_comparer = new Pop3MessageInfoComparer();
				this._list.Sort(_comparer);
			}
		}


		/// <summary>
		/// Sorts the messages in the entire <see cref="Pop3MessageCollection"/> using the specified <see cref="T:System.Collections.IComparer"/> interface implementation.
		/// </summary>
		/// <param name="comparer">The <see cref="T:System.Collections.IComparer"/> implementation to use when comparing messages.-or- 
		/// A null reference (Nothing in Visual Basic) to use the <see cref="T:Rebex.Net.Pop3MessageInfoComparer"/>.</param>
		public void Sort(IComparer comparer)
		{
			// A null comparer falls back to the shared sequence-number comparer, the same one
			// Sort() uses.
			if (comparer == null) {
				if (_comparer == null)
					_comparer = new Pop3MessageInfoComparer();
				comparer = _comparer;
			}
			lock (_list) {
				this._list.Sort(comparer);
			}
		}


		/// <summary>
		/// Sorts the messages in a range of elements in the <see cref="Pop3MessageCollection"/> using the specified <see cref="T:System.Collections.IComparer"/> interface implementation.
		/// </summary>
		/// <param name="index">The starting index of the range to sort.</param>
		/// <param name="count">The length of the range to sort.</param>
		/// <param name="comparer">
		/// The <see cref="T:System.Collections.IComparer"/> implementation to use when comparing messages, 
		/// or a null reference (Nothing in Visual Basic) to use the <see cref="T:Rebex.Net.Pop3MessageInfoComparer"/>.</param>
		public void Sort(int index, int count, IComparer comparer)
		{
			if (comparer == null) {
				if (_comparer == null)
					_comparer = new Pop3MessageInfoComparer();
				comparer = _comparer;
			}
			lock (_list) {
				// Only the count items starting at index are reordered; ArrayList throws if that
				// range runs past the list.
				this._list.Sort(index, count, comparer);
			}
		}

		bool ICollection<Pop3MessageInfo>.IsReadOnly {
			get {
				return false;
			}
		}


		/// <summary>
		/// Removes all messages from <see cref="Pop3MessageCollection"/>.
		/// </summary>
		public void Clear()
		{
			lock (_list) {
				_list.Clear();
				// Clearing all three together keeps the tables consistent with the empty list.
				_uidTable.Clear();
				_numTable.Clear();
			}
		}


		/// <summary>
		/// Copies the <see cref="Pop3MessageInfo"/> objects from the entire <see cref="Pop3MessageCollection"/> to a one-dimensional array.
		/// </summary>
		/// <param name="array">The one-dimensional array that is the destination of the elements copied from <see cref="Pop3MessageCollection"/>. The array must have zero-based indexing.</param>
		/// <param name="arrayIndex">The index in array at which copying begins.</param>
		public void CopyTo(Pop3MessageInfo[] array, int arrayIndex)
		{
			lock (_list) {
				// ArrayList.CopyTo throws if the array has too little room from arrayIndex on.
				_list.CopyTo(array, arrayIndex);
			}
		}

		/// <summary>
		/// Determines the index of the specified <see cref="Pop3MessageInfo"/> in the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>The index of specified message in collection or -1 if collection does not contain it.</returns>
		public int IndexOf(Pop3MessageInfo item)
		{
			lock (_list) {
				return _list.IndexOf(item);
			}
		}


		/// <summary>
		/// Determines whether an element is in the <see cref="Pop3MessageCollection"/>.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>True if the value is found in the collection.</returns>
		public bool Contains(Pop3MessageInfo item) {
			lock (_list) {
				return _list.Contains(item);
			}
		}


		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// Runs after the list has been deserialized, since the tables were not saved. Keys
			// already present are skipped, so a list holding duplicate UIDs rebuilds with the
			// first occurrence indexed, as AddInternal did.
			_uidTable = new Hashtable();
			_numTable = new Hashtable();

			for (int i = 0; i < _list.Count; i++) {
				Pop3MessageInfo info = (Pop3MessageInfo)_list[i];
				if (info.UniqueId != null && !_uidTable.ContainsKey(info.UniqueId))
					_uidTable.Add(info.UniqueId, info);
				if (info.SequenceNumber != 0 && !_numTable.ContainsKey(info.SequenceNumber)) 
					_numTable.Add(info.SequenceNumber, info);
			}
		}
	}
}
