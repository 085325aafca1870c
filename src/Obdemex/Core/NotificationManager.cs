/*
 * Dispatches callbacks with no parameters by Notification key. The static methods forward to the
 * most recently awoken instance. Register adds a callback that runs on every Invoke, and
 * RegisterSingle adds one that runs on the next Invoke only. Invoke runs persistent callbacks
 * first, then single ones, each group in registration order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obdemex.Core {
    public class NotificationManager : MonoBehaviour
    {
        private Dictionary<Notification, List<Action>> _actionMap;
        private Dictionary<Notification, List<Action>> _actionMapSingle;

        /// <summary>
        /// Set in Awake; a static call made before any Awake has run throws NullReferenceException.
        /// </summary>
        private static NotificationManager instance;

        public static Notification Key() {
            return new Notification ();
        }

        protected void Awake() {
            this._actionMap = new Dictionary<Notification, List<Action>>();
            this._actionMapSingle = new Dictionary<Notification, List<Action>>();
            instance = this;
        }

        public static void Register(Notification key, Action action) {
            instance._Register (key, action);
        }

        protected void _Register(Notification key, Action action) {
            if (!this._actionMap.ContainsKey(key))
            {
                this._actionMap[key] = new List<Action>();
            }

            // Duplicates are kept, so a callback registered twice runs twice on each Invoke.
            this._actionMap[key].Add(action);
        }

        public static void RegisterSingle(Notification key, Action action) {
            instance._RegisterSingle(key, action);
        }

        protected void _RegisterSingle(Notification key, Action action) {
            if (!this._actionMapSingle.ContainsKey(key))
            {
                this._actionMapSingle[key] = new List<Action>();
            }

            this._actionMapSingle[key].Add(action);
        }

        public static void Deregister(Notification key, Action action) {
            instance._Deregister(key, action);
        }

        /// <summary>
        /// Affects only the persistent map. List.Remove drops one occurrence, and an unknown key
        /// just gains an empty list.
        /// </summary>
        protected void _Deregister(Notification key, Action action) {
            if (!this._actionMap.ContainsKey(key))
            {
                this._actionMap[key] = new List<Action>();
            }

            this._actionMap[key].Remove(action);
        }
       
        public static void Invoke(Notification key) {
            instance._Invoke(key);
        }

        protected void _Invoke(Notification key) {
            if (!this._actionMap.ContainsKey(key))
            {
                this._actionMap[key] = new List<Action>();
            }

            if (!this._actionMapSingle.ContainsKey(key))
            {
                this._actionMapSingle[key] = new List<Action>();
            }

            // Running from a copy lets callbacks register or deregister while the loop runs; such
            // changes take effect from the next Invoke.
            List<Action> actionListCopy = new List<Action>();

            foreach (Action action in this._actionMap[key])
            {
                actionListCopy.Add(action);
            }

            foreach (Action action in this._actionMapSingle[key])
            {
                actionListCopy.Add(action);
            }

            // Cleared before any callback runs, so a single callback that registers itself again
            // waits for the next Invoke.
            this._actionMapSingle[key].Clear();

            foreach (Action action in actionListCopy)
            {
                // A callback that throws is logged, and the rest still run.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex, this);
                }
            }
        }
    }
}
