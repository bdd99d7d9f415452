/*
 * Keeps one connection pool per connection string in a process-wide singleton, creating pools on
 * demand and dropping them when they report themselves empty. GetPool looks a pool up with
 * FindPool and falls back to CreatePool, which repeats the lookup under the same lock so two
 * callers cannot both add a pool. Pools and Handlers are parallel tables keyed by connection
 * string, and the stored handler is what lets OnEmptyPool unsubscribe from the pool it removes.
 * CreatePool and the clear methods take SyncObject and then the Pools SyncRoot, while OnEmptyPool
 * takes only SyncRoot and then the pool's own lock.
 */
using System;
using System.Collections;

namespace FirebirdSql.Data.FirebirdClient
{
	//this is a singleton that manages all connection pools
	// ReSharper disable once InconsistentNaming
	internal sealed class FbPoolManager
	{
		#region Static instance

		/// <summary>
		/// Built once when the type is initialised, and the private constructor keeps it the only
		/// instance.
		/// </summary>
		private static readonly FbPoolManager instance = new FbPoolManager();

		public static FbPoolManager Instance
		{
			get { return instance; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Both tables use the connection string as key; Handlers holds the exact EmptyPool
		/// delegate added to the pool with the same key, so it can be removed again later.
		/// </summary>
		private Hashtable pools;
		private Hashtable handlers;
		private object syncObject;

		#endregion

		#region Properties

		public int PoolsCount
		{
			get { return Pools.Count; }
		}

		#endregion

		#region Private Properties

		private Hashtable Pools
		{
			get
			{
				if (pools == null)
				{
					pools = Hashtable.Synchronized(new Hashtable());
				}
				return pools;
			}
		}

		private Hashtable Handlers
		{
			get
			{
				if (handlers == null)
				{
					handlers = Hashtable.Synchronized(new Hashtable());
				}
				return handlers;
			}
		}

		private object SyncObject
		{
			get
			{
				if (syncObject == null)
				{
					// CompareExchange stores the new object only if the field is still null, so
					// racing threads all end up locking the same object.
					System.Threading.Interlocked.CompareExchange(ref syncObject, new object(), null);
				}
				return syncObject;
			}
		}

		#endregion

		#region Constructors

		private FbPoolManager()
		{
		}

		#endregion

		#region Methods

		//try to find a pool of connections and if one doesn't exist then create it
		public FbConnectionPool GetPool(string connectionString)
		{
			FbConnectionPool p = FindPool(connectionString);
			if (p == null)
			{
				//Create a pool
				p = CreatePool(connectionString);
			}

			return p;
		} //	end of GetPool

		public FbConnectionPool FindPool(string connectionString)
		{
			FbConnectionPool pool = null;

			lock (SyncObject)
			{
				if (Pools.ContainsKey(connectionString))
				{
					pool = (FbConnectionPool)Pools[connectionString];
				}
			}

			return pool;
		}

		public FbConnectionPool CreatePool(string connectionString)
		{
			lock (SyncObject)
			{
				// Repeating the lookup inside the lock covers a pool added by another thread after
				// this caller's FindPool returned null; the nested lock on SyncObject inside
				// FindPool is allowed because Monitor locks are re-entrant.
				FbConnectionPool pool = FindPool(connectionString);

				if (pool == null)
				{
					lock (Pools.SyncRoot)
					{
						// new EmptyPool eventhandler
						EmptyPoolEventHandler eepHandler = OnEmptyPool;
						// create pool
						pool = new FbConnectionPool(connectionString);
						// Add pool to control table
						Handlers.Add(connectionString, eepHandler);
						// Hashtable.Add throws on a duplicate key, so the recheck above is what
						// keeps this call and the Handlers.Add before it from failing and the two
						// tables in step.
						Pools.Add(connectionString, pool);
						// Hook up eventhandler
						pool.EmptyPool += eepHandler;
					}
				}

				return pool;
			}
		} // end of CreatePool

		public void ClearAllPools()
		{
			lock (SyncObject)
			{
				lock (Pools.SyncRoot)
				{
					FbConnectionPool[] array = new FbConnectionPool[Pools.Count];
					// Copying the values to an array first means the loop does not enumerate Pools
					// itself, so entries removed while a pool is cleared cannot break it.
					Pools.Values.CopyTo(array, 0);
					foreach (FbConnectionPool pool in array)
					{
						pool.Clear();
					}
					// Clean up the Pool Control Table
					Pools.Clear();
					Handlers.Clear();
				}
			}
		} // end of ClearAllPools

		public void ClearPool(string connectionString)
		{
			lock (SyncObject)
			{
				lock (Pools.SyncRoot)
				{
					if (Pools.ContainsKey(connectionString))
					{
						FbConnectionPool pool = (FbConnectionPool)Pools[connectionString];
						pool.Clear();
					}
				}
			}
		} // end of ClearPool

		public int GetPooledConnectionCount(string connectionString)
		{
			FbConnectionPool pool = FindPool(connectionString);
			if (pool == null)
			{
				return 0;
			}

			return pool.Count;
		}

		private void OnEmptyPool(object sender, EventArgs e)
		{
			//Get the pool in question out of the pool collection and delete it 
			lock (Pools.SyncRoot)
			{
				// The sender is the connection string key of the pool, not the pool object.
				string connectionString = (string)sender;
				if (Pools.ContainsKey(connectionString))
				{
					FbConnectionPool pool = (FbConnectionPool)Pools[connectionString];
					// lock pool
					lock (pool.SyncObject)
					{
						// finally find eph
						EmptyPoolEventHandler eephandler = (EmptyPoolEventHandler)Handlers[connectionString];
						// Unsubscribing with the exact stored delegate stops the removed pool from
						// calling back into the manager.
						pool.EmptyPool -= eephandler;
						Pools.Remove(connectionString);
						Handlers.Remove(connectionString);
						pool = null;
						eephandler = null;
					}
				}
			}
		} // end of OnEmptyPool

		#endregion
	}
}
