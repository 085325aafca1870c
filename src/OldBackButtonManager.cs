/*
 * Keeps a static stack of named back actions and runs the newest one when Escape, the Android back
 * key, is pressed. Callers push with AddToBackStack and pop by name prefix with
 * ClearFromBackStack; both do nothing until an instance has run Awake. On Escape the top entry's
 * name is cleared first, and then its action runs, so entries the action pushes are not removed.
 */
using System;
using System.Collections.Generic;
using EVDELIA.Android;
using UnityEngine;

public class OldBackButtonManager : MonoBehaviour
{
    private static OldBackButtonManager instance;
    private readonly List<Tuple<string, Action>> backStack = new List<Tuple<string, Action>>();

    protected void Awake()
    {
        instance = this;
    }

    protected void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(backStack.Count > 0)
            {
                int backStackCount = backStack.Count;

                int lastIndex = backStackCount - 1;
                string actionClass = backStack[lastIndex].first;
                Action action = backStack[lastIndex].second;

                ClearFromBackStack(actionClass);
                action();
            }
        }
    }

    public static void AddToBackStack(string actionClass, Action action)
    {
        if(instance == null)
        {
            return;
        }

        Tuple<string, Action> tuple = new Tuple<string, Action>
        {
            first = actionClass,
            second = action
        };
        instance.backStack.Add(tuple);
    }

    public static void ClearFromBackStack(string actionClass)
    {
        if (instance == null)
        {
            return;
        }

        int stackCount = instance.backStack.Count;
        for(int i = stackCount - 1; i >= 0; --i)
        {
            string cls = instance.backStack[i].first;
            // Matches by prefix and stops at the first non-matching entry from the top, so
            // matching entries further down stay.
            if(cls.StartsWith(actionClass))
            {
                instance.backStack.RemoveAt(i);
            }
            else
            {
                break;
            }
        }
    }
}
