/*
 * Base for a swipe-scroll gallery page whose media handling lives in subclasses. Refresh runs when
 * the item's position changes while it is active; otherwise it is deferred through refreshPreview
 * until OnEnable. A screen rotation moves the item to itemWidth × position, reapplies the aspect
 * ratio and snaps the scroll controller. Losing application focus pauses video.
 */
using Obdemex.Capture;
using Obdemex.General;
using Obdemex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Obdemex.Core;

namespace Obdemex.Gallery
{
	public abstract class GalleryItem : SwipeScrollItem
	{
		public string fileName { protected set; get; }
		protected OnDemandSwipeScrollController _swipeScrollController;
		protected bool refreshPreview = true;
		protected abstract bool IsCurrentVideo();
		protected abstract void SetAspectRatio();
		protected abstract void Refresh();
		protected abstract void PauseVideo();
		
		protected virtual void Awake()
		{
			_swipeScrollController = GetComponentInParent<OnDemandSwipeScrollController>();
			NotificationManager.Register(RotationObserver.ROTATION_CHANGED_LANDSCAPE, delegate()
			{
				rectTransform.anchoredPosition = new Vector2(_swipeScrollController.itemWidth * position, 0);
				SetAspectRatio();
				_swipeScrollController.SnapInstantly(-1);
			});
			NotificationManager.Register(RotationObserver.ROTATION_CHANGED_PORTRAIT, delegate()
			{
				rectTransform.anchoredPosition = new Vector2(_swipeScrollController.itemWidth * position, 0);
				SetAspectRatio();
				_swipeScrollController.SnapInstantly(-1);
			});
			NotificationManager.Register(Bootstrapper.APPLICATION_LOSE_FOCUS, PauseVideo);
		}

		public override void OnPositionUpdate()
		{
			if (gameObject.activeInHierarchy)
				Refresh();
			else
				refreshPreview = true;
		}

		protected void OnEnable()
		{
			if (refreshPreview)
				Refresh();
			else
			{
				// Without a pending refresh the loaded content is kept, but a video is paused
				// again and the scaling is reapplied.
				if (IsCurrentVideo())
					PauseVideo();
				SetAspectRatio();
			}
		}
	}
}
