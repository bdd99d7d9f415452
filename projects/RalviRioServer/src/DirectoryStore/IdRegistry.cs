/*
 * Gives each distinct string key a process-wide integer id by handing out the next value of a
 * counter under a lock, and records once a count of whole seconds since a fixed UTC date.
 */
namespace DirectoryStore {
    using System;
    using System.Collections.Generic;

    public static class IdRegistry {
        public static readonly int SecondsSince2000;
        private static int nextId;
        private static readonly object syncRoot;
        private static Dictionary<string, int> ids;

        static IdRegistry() {
            nextId = 0x186a0;
            syncRoot = new object();
            ids = new Dictionary<string, int>();
            // This runs once in the static constructor, so the value reflects when the class was
            // first used, and the cast drops any fractional second.
            SecondsSince2000 = (int)(DateTime.UtcNow - new DateTime(0x7d0, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static int GetId(string key) {
            lock (syncRoot) {
                int id;
                if (ids.TryGetValue(key, out id)) {
                    return id;
                }
                // A new key takes the current counter value and bumps it, so ids are unique and
                // follow the order keys first arrive.
                id = nextId;
                nextId++;
                ids[key] = id;
                return id;
            }
        }
    }
}
