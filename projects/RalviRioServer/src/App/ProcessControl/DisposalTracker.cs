/*
 * Keeps a per-thread list of disposables; DisposeAll disposes them from the last index to the
 * first, then clears the list, doing nothing when null or empty.
 */
using System;
using System.Collections.Generic;

namespace App.ProcessControl {
    public static class DisposalTracker {
        [ThreadStatic]
        internal static List<IDisposable> Disposables;

        public static void DisposeAll() {
            if (Disposables != null && Disposables.Count > 0) {
                for (int i = Disposables.Count - 1; i >= 0; i--) {
                    Disposables[i].Dispose();
                }
                Disposables.Clear();
            }
        }
    }
}
