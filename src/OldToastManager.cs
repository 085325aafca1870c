/*
 * Shows toasts by cloning every prefab in toastPrefabs next to its template and keeping each clone
 * in usedToasts. CommitAllToasts and TimeoutAllToasts later drive the button path or the dismiss
 * path on all clones still alive. The templates are hidden in Start and serve only as sources. The
 * static instance is also set in Start, so callers before then see null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OldToastManager : MonoBehaviour {
    public static OldToastManager instance { get; private set; }

    /// <summary>
    /// Each DisplayToast call makes one clone per entry, so two entries give two toasts that share
    /// the same callbacks.
    /// </summary>
    public Toast[] toastPrefabs;

    readonly List<Toast> usedToasts = new List<Toast>();

    void Start()
    {
        OldToastManager.instance = this;

        foreach (Toast toast in toastPrefabs)
        {
            toast.gameObject.SetActive(false);
        }
    }

    public void DisplayToast(string title, string button, System.Action onDismissWithoutClick, System.Action onButtonClicked)
    {
        RemoveDeadToasts();

        foreach (Toast toast in toastPrefabs)
        {
            Toast ui = Instantiate(toast);
            // The clone goes under the template's parent at the template's local position, with
            // its scale reset to one.
            ui.transform.SetParent(toast.transform.parent);
            ui.transform.localPosition = toast.transform.localPosition;
            ui.transform.localScale = Vector3.one;
            ui.onTitleSet.Invoke(title);
            ui.onButtonSet.Invoke(button);
            ui.onDismissedWithoutClick = () =>
            {
                onDismissWithoutClick();
            };
            ui.onButtonClickDelegate = onButtonClicked;
            ui.gameObject.SetActive(true);
            ui.SendMessage("InitRotation");
            ui.Show();
            usedToasts.Add(ui);
        }
    }

    void RemoveDeadToasts()
    {
        // The index advances only when nothing is removed, so the element shifted into slot i is
        // still checked.
        for (int i = 0; i < usedToasts.Count;)
        {
            if (IsToastDestroyed(usedToasts[i]))
            {
                usedToasts.RemoveAt(i);
            }
            else
                ++i;
        }
    }

    public void CommitAllToasts()
    {
        RemoveDeadToasts();
        foreach (Toast toast in usedToasts)
        {
            toast.ButtonClicked();
        }
    }

    public void TimeoutAllToasts()
    {
        RemoveDeadToasts();
        foreach (Toast toast in usedToasts)
        {
            toast.DismissedWithoutClick();
        }
    }

    static bool IsToastDestroyed(Toast toast)
    {
        // Unity's overloaded == reports a destroyed object as null, so toasts destroyed elsewhere
        // are caught here.
        return
            toast == null ||
            object.ReferenceEquals(toast, null) ||
            toast.gameObject == null ||
            object.ReferenceEquals(toast.gameObject, null);
    }
}
