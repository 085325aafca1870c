/*
 * Handles the Android back key (Escape) through a stack of labelled callbacks. The static methods
 * do nothing until Awake has set the instance. On back, the top entry's callback runs after its
 * label's entries are popped. With an empty stack, the app task moves to the background.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVDELIA.Android;
using Obdemex.Core.Modules;

namespace Obdemex.Android
{
    public class BackButtonManager : IModule
    {
        private static BackButtonManager instance;
        private readonly List<Tuple<string, Action>> backStack = new List<Tuple<string, Action>>();

        protected void Awake()
        {
            instance = this;
        }

        protected void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape))
                return;

            int idx = backStack.Count - 1;
            if(idx < 0)
            {
                AndroidUtils.GetCurrentActivity().Call<bool>("moveTaskToBack", true);
                return;
            }

            string cls = backStack[idx].first;
            Action action = backStack[idx].second;

            // Clearing happens before the callback runs, so any entries the callback pushes stay
            // on the stack.
            ClearFromBackStack(cls);
            action();
        }

        public static void AddToBackStack(string actionClass, Action action)
        {
            if (instance == null)
                return;

            Tuple<string, Action> t = new Tuple<string, Action>();
            t.first = actionClass;
            t.second = action;

            instance.backStack.Add(t);
        }

        public static void ClearFromBackStack(string actionClass)
        {
            if (instance == null)
                return;

            int idx = instance.backStack.Count - 1;
            // Pops from the top only while labels start with the given prefix. With the stack [A,
            // B.x, B], the label "B" removes both B entries and leaves A. With [B, A], it removes
            // nothing, because the top entry is A.
            for (int i = idx; i >= 0; i--)
            {
                string cls = instance.backStack[i].first;
                if(cls.StartsWith(actionClass))
                    instance.backStack.RemoveAt(i);
                else
                    break;
            }
        }
    }
}
