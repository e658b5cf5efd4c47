// Stand-in for UnityToolbag's Dispatcher: runs actions queued from any thread on the main thread,
// in the Update of the most recently awakened Dispatcher.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityToolbag
{
    public class Dispatcher : MonoBehaviour
    {
        private static readonly object gate = new object();
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static Dispatcher current;

        public static void InvokeAsync(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (gate) queue.Enqueue(action);
        }

        // The newest Dispatcher takes the queue over; what was queued for an earlier one (a
        // previous engine) is dropped.
        private void Awake()
        {
            lock (gate)
            {
                current = this;
                queue.Clear();
            }
        }

        private void Update()
        {
            Action[] actions;
            lock (gate)
            {
                if (current != this) return;
                actions = queue.ToArray();
                queue.Clear();
            }
            // Run outside the lock: actions queued while running run next frame.
            foreach (var action in actions)
            {
                try { action(); }
                catch (Exception e) { Debug.LogError(e.ToString()); }
            }
        }
    }
}
