/*
 * Pages through a virtual list of maximumItems entries while keeping only maximumChildren item
 * clones alive, keyed by slot from 1 (key = item position + 1). Start, or a coroutine that waits
 * for targetPrefab, runs Init, which clones the pool and lays it out one item width apart. Each
 * drag end compares the selected index before and after the base class handles it, and
 * VerifyChildren then moves one clone from the far end of the loaded window to the slot just past
 * the near end. ReloadChildren re-maps the whole pool when the list length changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OnDemandSwipeScrollController : SwipeScrollController {

	public SwipeScrollItem targetPrefab;
	public Text positionText;

	int scrollDirection = 0; //-1 is left, 1 is right

	internal int maximumItems = 20;//adjust this value on system initialization
	private int maximumChildren = 10; //adjust this to use more resources at once versus fewer resources at once

	private Dictionary<int, SwipeScrollItem> children = new Dictionary<int, SwipeScrollItem>(); //contains all loaded items in the scrollview

	protected void Start() {
		if(targetPrefab != null) {
			Init();
		} else {
			StartCoroutine(_WaitForTarget());
		}
	}

	/// <summary>
	/// Polls every second frame until targetPrefab is assigned, then runs Init once.
	/// </summary>
	IEnumerator _WaitForTarget() {
		while(targetPrefab == null) {
			yield return null;
			yield return null;
		}
		Init();
	}

	void Init() {
		// The DragPassThrough targets are set on the prefab before any clone is made, so each
		// clone carries the same target.
		DragPassThrough[] dragPassThroughs = targetPrefab.GetComponentsInChildren<DragPassThrough>(true);
		foreach(DragPassThrough pass in dragPassThroughs) {
			pass.target = gameObject;
		}

		while(children.Count < maximumChildren) {
			AddChild();
		}

		transition = TransitionType.GALLERY_STYLE;

		// Reads this rect's width into itemWidth, which the layout and transition math below use.
		OnRectTransformDimensionsChange();

		VerifyChildren();
		UpdateMembers();
	}

	void OnRectTransformDimensionsChange() {
		itemWidth = (int)rectTransform.rect.width;
	}

	public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		base.OnBeginDrag(eventData);
		// Replaces the base maxWidth, which comes from the furthest loaded clone, with the width
		// of the whole virtual list so drags can reach unloaded items; e.g. 20 items of width 300
		// give 5700.
		maxWidth = (maximumItems - 1) * itemWidth;
	}

	public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		int oldSelectedItem = selectedItem;
		base.OnEndDrag(eventData);

		// VerifyChildren acts only when this is -1 or 1; 0 leaves the pool unchanged.
		scrollDirection = selectedItem - oldSelectedItem;

		VerifyChildren();
	}

	/// <summary>
	/// Recycles at most one clone per call, only while the list bounds allow it and more than two
	/// loaded keys remain on the side being given up. For example, with keys 1..10 and selectedItem
	/// 5 moving right, safeLeft is 4, so key 1 becomes key 11 at position 10.
	/// </summary>
	void VerifyChildren() {
		int maxKey = children.Keys.Max();
		int minKey = children.Keys.Min();

		int safeLeft = selectedItem - minKey;
		int safeRight = maxKey - selectedItem;

		if(scrollDirection == -1) {
			//scrolling left
			if(minKey - 1 >= 1 && safeRight > 2) {
				UpdateChild(maxKey, minKey - 1);
			}
		} else if(scrollDirection == 1) {
			//scrolling right
			if(maxKey + 1 <= maximumItems && safeLeft > 2) {
				UpdateChild(minKey, maxKey + 1);
			}
		}

		UpdateMembers();
	}

	internal override void UpdateMembers() {
		base.UpdateMembers();

		if(positionText != null) {
			// Shows the selection counting from 1, e.g. selectedItem 5 of 20 reads "6/20".
			positionText.text = (selectedItem + 1) + "/" + maximumItems;
		}
	}

	/// <summary>
	/// Each new clone gets x = count * itemWidth, position count and key count + 1, so keys run
	/// densely from 1 while positions start at 0.
	/// </summary>
	void AddChild() {
		SwipeScrollItem clone = Instantiate(targetPrefab);
		RectTransform cloneRectTransform = clone.GetComponent<RectTransform>();

		cloneRectTransform.SetParent(transform);
		cloneRectTransform.anchoredPosition = new Vector2(itemWidth * children.Count, 0);
		cloneRectTransform.sizeDelta = new Vector2(0, 0);
		cloneRectTransform.localScale = Vector3.one;

		clone.gameObject.SetActive(true);

		clone.position = children.Count;

		// If the key is already taken, the clone is destroyed and children.Count does not grow.
		if(children.ContainsKey(children.Count + 1)) {
			Destroy(clone.gameObject);
			return;
		}

		int key = children.Count + 1;
		children.Add(key, clone);
		clone.name = key + string.Empty;
		clone.OnPositionUpdate();
	}

	/// <summary>
	/// If the target key already holds a clone, nothing moves, and forceUpdate only refreshes the
	/// clone that was asked to move. Otherwise the clone is re-keyed, given position newPosition -
	/// 1, placed at that slot's x and told to refresh its content.
	/// </summary>
	void UpdateChild(int oldPosition, int newPosition, bool forceUpdate = false) {
		SwipeScrollItem child = children[oldPosition];

		if(children.ContainsKey(newPosition) && children[newPosition] != null) {
			if(forceUpdate) {
				child.OnPositionUpdate();
			}
			return;
		}

		children.Remove(oldPosition);

		child.position = newPosition - 1;

		child.GetComponent<RectTransform>().anchoredPosition = new Vector2(itemWidth * child.position, 0);

		children.Add(newPosition, child);
		child.OnPositionUpdate();
	}

	public void ReloadChildren(int items, bool moveToStart = true) {
		maximumItems = items;

		List<int> keys = children.Keys.ToList();

		List<int> recycledObjects = new List<int>();

		// The new window starts half a pool before the selection, but never below key 1; e.g.
		// selectedItem 12 with 10 children gives keys 7 to 16, with 17 as the exclusive bound.
		int currentPosition = Mathf.Max(1, selectedItem - maximumChildren / 2);
		if(moveToStart) {
			currentPosition = 1;
		}

		int maximumBounds = currentPosition + maximumChildren;

		foreach(int key in keys) {
			if(currentPosition <= key && key < maximumBounds) {
				// Clones already inside the window keep their key and only refresh.
				recycledObjects.Add(key);//a key that fits the new range also fits the range for the current range
				children[key].OnPositionUpdate();
			}
		}

		while(recycledObjects.Contains(currentPosition)) {
			currentPosition++;
		}
		// Each remaining clone takes the next free key in the window, skipping kept keys. With
		// keys arriving as 1..10 and the window 7..16, keys 7..10 stay and 1..6 become 11..16.
		foreach(int key in keys) {
			if(recycledObjects.Contains(key)) {
				//we pass on these, this means the child CAN fit and update within the current position.
			} else {
				//We transfer the object to the current newPosition and update it.
				UpdateChild(key, currentPosition);
				//we need to skip any child that is in the recycled objects.
				do {
					currentPosition++;
				} while(recycledObjects.Contains(currentPosition));

				if(currentPosition > maximumBounds) {
					break;
				}
			}
		}

		if(moveToStart) {
			SnapInstantly(0);
		} else {
			// Keeps the selection inside the new, possibly shorter, list before snapping to it.
			while(selectedItem >= maximumItems) {
				selectedItem--;
			}
			SnapInstantly(selectedItem);
		}
	}

	public SwipeScrollItem GetCurrentItem() {
		// Keys are one above positions; returns null when the selected item's clone isn't loaded.
		return children.ContainsKey(selectedItem + 1) ? children[selectedItem + 1] : null;
	}
}
