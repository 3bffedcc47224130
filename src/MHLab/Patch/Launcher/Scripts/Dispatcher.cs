/*
 * Queues actions from any thread and runs them on Unity's main thread in Update. Invoke and Update
 * lock the same queue, so a thread that enqueues while the queue is being drained waits until the
 * drain finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MHLab.Patch.Launcher.Scripts
{
    public sealed class Dispatcher : MonoBehaviour
    {
        private readonly Queue<Action> _actions = new Queue<Action>();

        public void Invoke(Action action)
        {
            lock (_actions)
            {
                _actions.Enqueue(action);
            }
        }

        private void Update()
        {
            lock (_actions)
            {
                // Drains everything queued, first in first out, within one frame; an action that
                // calls Invoke on the main thread re-enters the lock and runs in the same drain.
                while (_actions.Count > 0)
                {
                    var action = _actions.Dequeue();
                    // If an action throws, Update exits with the lock released, and the remaining
                    // actions wait for the next frame.
                    action();
                }
            }
        }
    }
}
