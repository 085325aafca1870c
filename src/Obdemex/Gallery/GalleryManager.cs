/*
 * Runs the gallery screen. It waits for a GalleryProvider module, then keeps the swipe scroll and
 * the open-gallery button in step with the provider's file count, reacting to new-content, async
 * video saving and recording notifications. Opening and closing push or clear one back-stack key
 * and broadcast GALLERY_OPENED or GALLERY_CLOSED. Sharing and deleting act on the scroll's current
 * item through the provider. _nextDeleteClosesGallery is set only after a video save succeeds and
 * is cleared by every open and close, so deleting the first item right after a save closes the
 * gallery.
 */
using Obdemex.Android;
using Obdemex.Capture;
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.General;
using Obdemex.UI;
using EVDELIA.Android;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obdemex.Gallery
{

	public class GalleryManager : IModule
	{
		// #### Assets ####
		public RectTransform asyncVideoLoadingOverlay;

		// #### Objects ####
		public CanvasGroupAnimator galleryUiRoot;
		public OnDemandSwipeScrollController galleryScroll;
		public CanvasGroupAnimator openGalleryButton;

		// #### Events ####
		public UnityEvent onGalleryItemAdded;

		// #### Notifications ####
		public readonly static Notification GALLERY_OPENED = NotificationManager.Key();
		public readonly static Notification GALLERY_CLOSED = NotificationManager.Key();

		// #### Private ####
		protected GalleryProvider _provider;

		/// <summary>
		/// Set only when new content is detected; until then IsGalleryOpen reports true.
		/// </summary>
		protected CanvasGroup _galleryCanvasGroup;
		protected bool _nextDeleteClosesGallery;
		/// <summary>
		/// Realtime timestamp of the last async save start, read by _HideAsyncVideoOverlay.
		/// </summary>
		protected float _videoSavingStarted;

		protected void Start()
		{
			// Hidden until the provider reports whether any files exist.
			openGalleryButton.SetActiveNow(false);

			// Setup gallery interactions.
			NotificationManager.Register(GalleryProvider.ON_NEW_GALLERY_CONTENT_DETECTED, delegate ()
			{
				onGalleryItemAdded.Invoke();

				// New content can be announced before the provider module arrives; the event above
				// still fires.
				if (_provider == null)
				{
					return;
				}

				if (_provider.GetFileCount() > 0)
				{
					// Forces the hidden state immediately before SetActive(true).
					openGalleryButton.SetActiveNow(false);
					openGalleryButton.SetActive(true);
				}
				else {
					openGalleryButton.SetActiveNow(false);
				}

				galleryScroll.ReloadChildren(_provider.GetFileCount());
				_galleryCanvasGroup = galleryScroll.GetComponentInParent<CanvasGroup>();
			});

			NotificationManager.Register(Capture.CaptureManager.VIDEO_ASYNC_SAVING_STARTED, delegate ()
			{
				// The timestamp must be stored before the overlay is shown so the hide delay can
				// be measured from it.
				_videoSavingStarted = Time.realtimeSinceStartup;
				OpenGallery();
				_ShowAsyncLoadingOverlay();
			});

			NotificationManager.Register(Capture.CaptureManager.VIDEO_ASYNC_SAVING_SUCCEEDED, delegate ()
			{
				HideAsyncVideoOverlay();
				galleryScroll.ReloadChildren(_provider.GetFileCount());

				_nextDeleteClosesGallery = true;
			});

			NotificationManager.Register(Capture.CaptureManager.VIDEO_ASYNC_SAVING_FAILED, delegate ()
			{
				// On failure the native loader is hidden at once, without the minimum delay used
				// on success.
				CloseGallery();
				_HideAsyncLoadingOverlay();
			});

			NotificationManager.Register(Capture.CaptureManager.RECORDING_STARTED, delegate ()
		   {
			   this.openGalleryButton.gameObject.SetActive(false);
		   });
			NotificationManager.Register(Capture.CaptureManager.RECORDING_STOPPED, delegate ()
		   {
			   this.openGalleryButton.gameObject.SetActive(true);
		   });

			// Fire initial info gathering.
			ModuleManager.instance.GetModule(delegate (GalleryProvider x)
			{
				_provider = x;
				// Scroll items are built from the provider's prefab, so this must be set before
				// the first reload.
				galleryScroll.targetPrefab = _provider.galleryItem;
				galleryScroll.ReloadChildren(_provider.GetFileCount());
				if (_provider.GetFileCount() > 0)
				{
					openGalleryButton.SetActive(true);
					openGalleryButton.BroadcastMessage("Refresh");
				}
				else {
					openGalleryButton.SetActiveNow(false);
					openGalleryButton.BroadcastMessage("Refresh");
				}

			});
		}

		public bool IsGalleryOpen()
		{
			if (_galleryCanvasGroup == null)
			{
				return true;
			}
			// A gallery still fading out, with alpha above zero, counts as open.
			return _galleryCanvasGroup.alpha > 0;
		}

		public void OpenGallery()
		{
			// CloseGallery clears this same key, so open and close must use matching strings.
			BackButtonManager.AddToBackStack("GalleryManager.CloseGallery", CloseGallery);
			_nextDeleteClosesGallery = false;

			// Broadcast that we're opening the gallery.
			NotificationManager.Invoke(GALLERY_OPENED);

			galleryUiRoot.SetActive(true);
			galleryScroll.ReloadChildren(_provider.GetFileCount());
		}

		public void HideAsyncVideoOverlay()
		{
			StartCoroutine(_HideAsyncVideoOverlay());
		}

		protected IEnumerator _HideAsyncVideoOverlay()
		{
			// Example: a save that took 0.3 s waits 0.7 s then 1 s, so the loader stays up 2 s
			// from the start; one that took 1.5 s clamps to 0 and waits only 1 s.
			float processingTime = Time.realtimeSinceStartup - _videoSavingStarted;
			float waitingTime = Mathf.Clamp01(1.0f - processingTime);
			yield return new WaitForSeconds(waitingTime);
			yield return new WaitForSeconds(1.0f);

			_HideAsyncLoadingOverlay();
		}

		protected void _HideAsyncLoadingOverlay()
		{
			// Calls a Java method by name on the current Android activity.
			AndroidUtils.GetCurrentActivity().Call("hideAsyncLoader");
		}

		protected void _ShowAsyncLoadingOverlay()
		{
			AndroidUtils.GetCurrentActivity().Call("showAsyncLoader");
		}

		public void CloseGallery()
		{
			BackButtonManager.ClearFromBackStack("GalleryManager.CloseGallery");
			_nextDeleteClosesGallery = false;

			// Broadcast that we're closing the gallery.
			NotificationManager.Invoke(GALLERY_CLOSED);

			galleryUiRoot.SetActive(false);
		}

		public void ShareCurrent()
		{
			SwipeScrollItem target = galleryScroll.GetCurrentItem();
			// Items that are not GalleryItem are ignored.
			GalleryItem targetItem = target as GalleryItem;
			if (targetItem == null)
			{
				return;
			}
			_provider.ShareFile(targetItem.fileName);
		}

		public void DeleteCurrent()
		{
			SwipeScrollItem target = galleryScroll.GetCurrentItem();
			GalleryItem targetItem = target as GalleryItem;
			if (targetItem == null)
			{
				return;
			}

			// Snag these because they might become corrupted later
			int deletedIndex = galleryScroll.selectedItem;
			string fileName = targetItem.fileName;

			// Example: with 1 file newFileCount is 0 and the gallery closes; with 3 files it
			// closes only if a save just succeeded and index 0 is deleted.
			int newFileCount = _provider.GetFileCount() - 1;
			bool closeGallery = _nextDeleteClosesGallery && (deletedIndex == 0);
			if ((newFileCount == 0) || closeGallery)
			{
				CloseGallery();
			}

			// After an undo, a gallery that stayed open snaps back to the deleted index and
			// reloads with the provider's restored count.
			Action onUndoCompleted = delegate ()
			{	
				// Reload children.
				if ((newFileCount > 0) && (!closeGallery))
				{
					galleryScroll.SnapInstantly(deletedIndex);
					galleryScroll.ReloadChildren(_provider.GetFileCount(), false);
				}
			};

			Action onDeleteStarted = delegate ()
			{
				// Shows the reduced count as soon as deletion begins.
				galleryScroll.ReloadChildren(newFileCount, false);
			};

			_provider.DeleteFile(fileName, onUndoCompleted, onDeleteStarted);
		}

		public int GetGalleryItems()
		{
			if (_provider == null)
			{
				return 0;
			}
			return _provider.GetFileCount();
		}
	}

}
