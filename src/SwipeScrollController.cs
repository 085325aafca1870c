/*
 * Turns horizontal drags on this RectTransform into page-by-page selection over its
 * SwipeScrollItem children. A drag shifts the content and tracks a fractional selectedPosition.
 * Releasing picks the previous or next item by weighing drag distance against drag time, clamps
 * the choice, and starts _SnapToNearest, which eases the content to that item and ends in
 * SnapInstantly. UpdateMembers runs after every move: it shows only the selected item and its two
 * neighbours and passes each to the active transition, which sets alpha, scale, slot and draw
 * order from the item's offset to selectedPosition.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SwipeScrollController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

	public int itemWidth;
	public IntEvent onSelectedItemChanged;
	internal TransitionType transition;

	RectTransform _rectTransform;
	internal RectTransform rectTransform {
		get{
			if(_rectTransform == null) {
				_rectTransform = GetComponent<RectTransform>();
			}
			return _rectTransform;
		}
	}

	internal SwipeScrollItem[] swipeScrollItems;

	internal int maxWidth;
	internal float selectedPosition;
	internal int selectedItem;
	/// <summary>
	/// Starts at -1 so the first UpdateMembers with a non-negative selection fires
	/// onSelectedItemChanged.
	/// </summary>
	internal int lastSelectedItem = -1;
	/// <summary>
	/// Drag distance accumulated since the drag began or since the selection last changed; its sign
	/// picks the direction on release and its size sets the snap speed.
	/// </summary>
	internal float selectionDirection;

	internal float scrollTime;
	public bool isAnimating;

	void OnEnable() {
		swipeScrollItems = GetComponentsInChildren<SwipeScrollItem>(true);
		UpdateMembers();
	}

	internal enum TransitionType {
		SIMPLE_FADE, GALLERY_STYLE
	}

	public virtual void OnBeginDrag(PointerEventData eventData) {
		_OnBeginDrag();
	}

	internal void _OnBeginDrag() {
		// Stops a running snap so the drag takes over the content position.
		StopAllCoroutines();

		isAnimating = true;

		swipeScrollItems = GetComponentsInChildren<SwipeScrollItem>(true);
		int counter = 0;
		// Renumbers items flagged autoSetPosition from 0 in hierarchy order; unflagged items keep
		// their own position.
		foreach(SwipeScrollItem item in swipeScrollItems) {
			if(item.autoSetPosition) {
				item.position = counter;
				counter++;
			}
		}

		//finds swipeScrollItem with the highest position attribute
		int maxPosition = swipeScrollItems.Max(x => x.position);
		SwipeScrollItem highest = swipeScrollItems.First(x => x.position == maxPosition);

		// maxWidth becomes the x of the item with the highest position, which is the furthest the
		// content may scroll left.
		maxWidth = (int)highest.rectTransform.anchoredPosition.x;

		selectionDirection = 0;
		// Start time of the drag, turned into a duration in _OnEndDrag.
		scrollTime = Time.unscaledTime;
	}

	public void OnDrag(PointerEventData eventData) {
		rectTransform.anchoredPosition += new Vector2(eventData.delta.x / ObdemexConsts.SCREENSIZE_DIVISOR, 0);
        selectionDirection += eventData.delta.x / ObdemexConsts.SCREENSIZE_DIVISOR;

		// Allows overscroll of a quarter item on each side, e.g. 75 for width 300; with maxWidth
		// 900, x stays between 75 and -975.
		float cutOff = itemWidth / 4f;

		if(rectTransform.anchoredPosition.x >= cutOff) {
			rectTransform.anchoredPosition = new Vector2(cutOff, 0);
		}

		if(rectTransform.anchoredPosition.x <= (cutOff + maxWidth) * -1) {
			rectTransform.anchoredPosition = new Vector2((cutOff + maxWidth) * -1, 0);
		}

		// e.g. x of -450 with width 300 gives 1.5, halfway between items 1 and 2.
		selectedPosition = rectTransform.anchoredPosition.x / -itemWidth;

		UpdateMembers();
	}

	public virtual void OnEndDrag(PointerEventData eventData) {
		_OnEndDrag();
	}

	internal void _OnEndDrag() {
		scrollTime = Time.unscaledTime - scrollTime;

		// The distance needed grows with drag time at 125 units per second: a 0.4 s drag must move
		// more than 50 right to go back one item or more than 50 left to go forward; shorter moves
		// keep the selection.
		if(selectionDirection > 125f * scrollTime) {
			selectedItem--;
		} else if(selectionDirection < -125f * scrollTime) {
			selectedItem++;
		}

		// Clamps the choice to the range of item positions, with a floor of 0.
		int min = swipeScrollItems.Min(x => x.position);
		int max = swipeScrollItems.Max(x => x.position);

		if(min < 0) {
			min = 0;
		}

		UpdateSelectedItem(Mathf.Clamp(selectedItem, min, max));

		StartCoroutine(_SnapToNearest());
	}

	internal virtual void UpdateMembers() {
		// When the selection sits exactly on an item, shifting selectedPosition by 0.001 makes the
		// selected item's transition value 0.4995 rather than exactly 0.5, which puts it in the
		// below-half branch.
		if(selectedItem - selectedPosition == 0) {
			selectedPosition += 0.001f;
		}

		if(swipeScrollItems == null) {
			swipeScrollItems = GetComponentsInChildren<SwipeScrollItem>(true);
		}

		if(swipeScrollItems.Length < 1) {
			return;
		}

		System.Action<SwipeScrollItem> action = Transition_SimpleFade;

		if(transition == TransitionType.GALLERY_STYLE) {
			action = Transition_GalleryStyle;
		}

		SwipeScrollItem selfItem = null;
		SwipeScrollItem leftItem = null;
        SwipeScrollItem rightItem = null;

		foreach(SwipeScrollItem swipeScrollItem in swipeScrollItems) {
			int diff = swipeScrollItem.position - selectedItem;

			// Only the selected item and the items one position either side stay active; every
			// other item is switched off.
			if(-1 <= diff && diff <= 1) {
				swipeScrollItem.SetActive(true);

				switch(diff) {
					case -1:
						leftItem = swipeScrollItem;
						break;
					case 0:
						selfItem = swipeScrollItem;
						break;
					case 1:
						rightItem = swipeScrollItem;
						break;
				}
			} else {
				swipeScrollItem.SetActive(false);
			}
		}

		// The left, self, right order matters in gallery style, because each call moves its item
		// to the front or back of the sibling list.
		if(leftItem != null) {
			action(leftItem);
		}

		if(selfItem != null) {
			action(selfItem);
		}

		if(rightItem != null) {
			action(rightItem);
		}
		
		// Resetting selectionDirection here makes the release threshold count only the drag made
		// since the latest change.
		if(lastSelectedItem != selectedItem) {
			lastSelectedItem = selectedItem;
			onSelectedItemChanged.Invoke(selectedItem);
            selectionDirection = 0;
		}
	}

	public void SnapTo(int newSelection) {
		StopAllCoroutines();

		UpdateSelectedItem(newSelection);

		StartCoroutine(_SnapToNearest());
	}

	public void UpdateSelectedItem(int newSelection) {
		selectedItem = newSelection;
		onSelectedItemChanged.Invoke(selectedItem);

		foreach(SwipeScrollItem childItem in swipeScrollItems) {
			childItem.ControllerPositionUpdated();
		}
	}

	internal IEnumerator _SnapToNearest() {
		// Pulls selectedItem back until the slot before it lies inside maxWidth; e.g. width 300
		// and maxWidth 900 reduce 5 to 3.
		while((selectedItem - 1) * itemWidth >= maxWidth) {
			selectedItem--;
		}

		int nearest = selectedItem * itemWidth;

		nearest = Mathf.Min(nearest, maxWidth);


		// Read once, before the first frame of the snap, so a longer swipe adds a fixed-rate
		// approach on top of the Lerp; with zero drag, only the Lerp moves the content.
		float multiplier = 3.0f * Mathf.Abs(selectionDirection);
		
		// Loops until the content is within one unit of the target, then SnapInstantly sets the
		// exact position.
		while(Mathf.Abs(rectTransform.anchoredPosition.x + nearest) > 1) {
			rectTransform.anchoredPosition = Vector2.Lerp(rectTransform.anchoredPosition, new Vector2(-nearest, 0), Time.deltaTime / 0.2f);
			rectTransform.anchoredPosition = Vector2.MoveTowards(rectTransform.anchoredPosition, new Vector2(-nearest, 0), Time.deltaTime * multiplier);

			selectedPosition = rectTransform.anchoredPosition.x / -itemWidth;

			UpdateMembers();

			yield return null;
		}

		SnapInstantly();

		yield return null;
	}

	internal void SnapInstantly(int selected = -1) {
		// -1 means keep the current selection.
		if(selected == -1) {
			selected = selectedItem;
		}

		selectedItem = selected;
		selectedPosition = selectedItem;

		int nearest = selectedItem * itemWidth;

		rectTransform.anchoredPosition = new Vector2(-nearest, 0);

		isAnimating = false;

		UpdateMembers();
	}

	internal void Transition_SimpleFade(SwipeScrollItem swipeScrollItem) {
        // Maps the item's offset from selectedPosition, -1 to 1, onto 0 to 1 with 0.5 at the
        // centre; e.g. offset 0.5 gives 0.75 and alpha 0.5, and offset -0.5 gives 0.25 and also
        // alpha 0.5.
        float alpha = swipeScrollItem.position - selectedPosition;

        alpha++;
        alpha /= 2;

        if (alpha > 0.5f) {
            swipeScrollItem.GetComponent<CanvasGroup>().alpha = 1f - ((alpha - 0.5f) * 2.0f);
        } else if (alpha < 0.5f) {
			swipeScrollItem.GetComponent<CanvasGroup>().alpha = alpha * 2;
        } else {
            swipeScrollItem.GetComponent<CanvasGroup>().alpha = 1;
        }
    }

    internal void Transition_GalleryStyle(SwipeScrollItem swipeScrollItem) {
        float alpha = swipeScrollItem.position - selectedPosition;

        alpha++;
        alpha /= 2;

        // An item right of centre stays where the centred item would be, drawn behind and growing
        // from half to full size as it nears; e.g. offset 0.5 gives scale 0.75 and alpha 0.5. An
        // item at position 0 keeps whatever alpha it had.
        if(alpha > 0.5f) {
			float newAlpha = 1 - ((alpha - 0.5f) * 2.0f);
			swipeScrollItem.rectTransform.anchoredPosition = new Vector2(selectedPosition * itemWidth, 0);
			swipeScrollItem.rectTransform.localScale = Vector3.one * (0.5f + (0.5f * newAlpha));
			swipeScrollItem.rectTransform.SetAsFirstSibling(); //make sure its the lowest in the in sorting order
			if(swipeScrollItem.rectTransform.anchoredPosition.x > maxWidth) {
				swipeScrollItem.GetComponent<CanvasGroup>().alpha = 0f; //hides unnecessary item when nobody else is in the middle
			} else if(swipeScrollItem.position > 0)
            {
				swipeScrollItem.GetComponent<CanvasGroup>().alpha = newAlpha;
			}
        } else {
			// An item at or left of centre sits in its own slot at full size and on top, so it
			// slides away over the item underneath.
			swipeScrollItem.GetComponent<CanvasGroup>().alpha = 1;
			swipeScrollItem.rectTransform.anchoredPosition = new Vector2(swipeScrollItem.position * itemWidth, 0);
			swipeScrollItem.rectTransform.localScale = Vector3.one;
			swipeScrollItem.rectTransform.SetAsLastSibling(); //make sure its the highest in the in sorting order
        }
    }
    
	
}
