/*
 * Creates toasts by cloning an inactive template beside it and stacks them at offsets that depend
 * on orientation, drawer and gallery state tracked from notifications. usedToasts keeps toasts in
 * creation order; destroyed or hidden ones are pruned before each layout. Each toast's dismissal
 * or button callback runs the caller's action and then lays the stack out again.
 */
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.Gallery;
using Obdemex.Hologram;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obdemex.General
{
    public class ToastManager : IModule
    {
        public Toast toastPrefab;

        private bool isDrawerOpen;
        private bool isPortrait;
        private bool isGalleryOpen;
        readonly List<Toast> usedToasts = new List<Toast>();

        protected void Start()
        {
            // The template stays hidden; only its clones are shown.
            this.toastPrefab.gameObject.SetActive(false);
            // Starting orientation, since rotation notifications only report changes.
            if ((Screen.orientation == ScreenOrientation.LandscapeLeft) ||
                (Screen.orientation == ScreenOrientation.LandscapeRight))
            {
                this.isPortrait = false;
            }
            else
            {
                this.isPortrait = true;
            }

            NotificationManager.Register(RotationObserver.ROTATION_CHANGED_LANDSCAPE, delegate ()
            {
                this.isPortrait = false;
                this.UpdateToastPositions();
            });

            NotificationManager.Register(RotationObserver.ROTATION_CHANGED_PORTRAIT, delegate ()
            {
                this.isPortrait = true;
                this.UpdateToastPositions();
            });

            NotificationManager.Register(HologramMenuManager.DRAWER_OPENED, delegate ()
            {
                this.isDrawerOpen = true;
                this.UpdateToastPositions();
            });

            NotificationManager.Register(HologramMenuManager.DRAWER_CLOSED, delegate ()
            {
                this.isDrawerOpen = false;
                this.UpdateToastPositions();
            });

            NotificationManager.Register(GalleryManager.GALLERY_OPENED, delegate ()
            {
                this.isGalleryOpen = true;
                this.UpdateToastPositions();
            });

            NotificationManager.Register(GalleryManager.GALLERY_CLOSED, delegate ()
            {
                this.isGalleryOpen = false;
                this.UpdateToastPositions();
            });

            NotificationManager.Register(GalleryManager.GALLERY_CLOSED, delegate ()
            {
                this.isGalleryOpen = false;
                this.UpdateToastPositions();
            });
        }

        public void DisplayToast(string title, string button, Action onDismissWithoutClick, Action onButtonClicked)
        {
            this.RemoveDeadToasts();
            Toast toast = Instantiate(toastPrefab);
            // Clones share the template's parent and start at its position.
            toast.transform.SetParent(toastPrefab.transform.parent);
            toast.transform.localPosition = toastPrefab.transform.localPosition;
            toast.transform.localScale = Vector3.one;
            toast.onTitleSet.Invoke(title);
            toast.onButtonSet.Invoke(button);
            // The stack is laid out again after each dismissal so the remaining toasts close the
            // gap.
            toast.onDismissedWithoutClick = () =>
            {
                onDismissWithoutClick.Invoke();
                this.UpdateToastPositions();
            };
            toast.onButtonClickDelegate = () =>
            {
                onButtonClicked.Invoke();
                this.UpdateToastPositions();
            };
            toast.gameObject.SetActive(true);
            toast.Show();

            // Added last, so the newest toast sits highest in the stack.
            this.usedToasts.Add(toast);
            this.UpdateToastPositions();
        }

        protected void UpdateToastPositions()
        {
            Vector2 offset = new Vector2(0.0f, 40.0f);
            // Example: portrait or gallery open gives a base of 160; drawer open in landscape with
            // the gallery closed gives 140; otherwise 40. Each later toast is 50 higher, so three
            // portrait toasts sit at 160, 210 and 260.
            if (this.isPortrait || this.isGalleryOpen)
            {
                offset = new Vector2(0.0f, 160.0f);
            }
            else if (this.isDrawerOpen)
            {
                offset = new Vector2(0.0f, 140.0f);
            }

            this.RemoveDeadToasts();
            foreach (Toast toast in this.usedToasts)
            {
                toast.animator.UpdateTargetPosition(offset);
                offset.y += 50.0f;
            }
        }

        void RemoveDeadToasts()
        {
            // The index advances only when an item is kept, because RemoveAt shifts later items
            // down.
            for (int i = 0; i < this.usedToasts.Count;)
            {
                if (IsToastDestroyed(this.usedToasts[i]))
                {
                    this.usedToasts.RemoveAt(i);
                    continue;
                }
                if (this.usedToasts[i].isHidden)
                {
                    this.usedToasts.RemoveAt(i);
                    continue;
                }
                ++i;
            }
        }

        /// <summary>
        /// Acts as a button press on each live toast. It goes over a copy, because each press lays
        /// the stack out again, which prunes usedToasts.
        /// </summary>
        public void CommitAllToasts()
        {
            this.RemoveDeadToasts();
            foreach (Toast toast in this.usedToasts.ToArray())
            {
                toast.ButtonClicked();
            }
        }

        /// <summary>
        /// Dismisses each live toast as if no button was clicked, going over a copy as above.
        /// </summary>
        public void TimeoutAllToasts()
        {
            this.RemoveDeadToasts();
            foreach (Toast toast in this.usedToasts.ToArray())
            {
                toast.DismissedWithoutClick();
            }
        }

        private static bool IsToastDestroyed(Toast toast)
        {
            // Unity's == also treats destroyed objects as null; ReferenceEquals catches true null
            // references.
            return toast == null || ReferenceEquals(toast, null) || toast.gameObject == null || ReferenceEquals(toast.gameObject, null);
        }
    }

}
