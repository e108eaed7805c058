/*
 * Moves EventSystem selection through an ordered list of selectables when Tab is pressed, going
 * backwards if Shift is held and skipping entries that are inactive in the hierarchy; Return or
 * keypad Enter fires OnSubmit. InitTabbing or InitTabbingInspectorAssigned builds the list by
 * flattening nested SelectableTabbers in place, and each nested one that has entries is disabled
 * so its own Update stops handling keys. Multi-line input fields in the list that have the
 * Standard content type get a custom validator. Selecting the tabber itself passes selection on to
 * the first entry one frame later, and an optional ScrollRect is scrolled to each newly tabbed
 * entry.
 */
using System.Collections;
using System.Collections.Generic;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components {
public class SelectableTabber : Selectable {
	/// <summary>
	/// Flat tab order, cleared and rebuilt by InitTabbing.
	/// </summary>
	readonly List<Selectable> _tabbingQueue = new List<Selectable>();

	[Header("Fixes scroll position to make sure selected object is in view (can be null)")]
	[SerializeField] ScrollRect _scrollRect;
	[Header("Needs to be initialized with InitTabbingInspectorAssigned()")]
	[SerializeField] Selectable[] _selectableQueue;

	/// <summary>
	/// Tabbing and the OnSelect redirect both need at least two entries.
	/// </summary>
	public bool CanTab => _tabbingQueue.HasContent() && _tabbingQueue.Count > 1;
	EventSystem EventSystem => EventSystem.current;
	bool ShiftPressed => UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);
	public bool AnySelected => _tabbingQueue.HasAny((s) => {
		return EventSystem.current.currentSelectedGameObject == s.gameObject;
	});
	public System.Action OnSubmit;

	[UsedImplicitly]
	void Update() {
		// Keys are polled each frame only while this component is enabled.
		if (UnityEngine.Input.GetKeyDown(KeyCode.Tab)) {
			Tab();
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.Return) || UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter)) {
			TrySubmit();
		}
	}

	/// <summary>
	/// A non-null scrollRect replaces the serialized one, and a null one keeps it.
	/// </summary>
	public void InitTabbingInspectorAssigned(ScrollRect scrollRect = null) {
		if (scrollRect != null) {
			_scrollRect = scrollRect;
		}
		InitTabbing(_selectableQueue);
	}

	/// <summary>
	/// Nested tabbers are expanded in place, so [A, T, B] where T holds [C, D] becomes [A, C, D,
	/// B].
	/// </summary>
	public void InitTabbing(Selectable[] queue) {
		_tabbingQueue.Clear();
		foreach (var s in queue) {
			if (s is SelectableTabber selectableTabber) {
				selectableTabber.AddToTabQueue(_tabbingQueue);
			} else {
				_tabbingQueue.Add(s);
			}
		}
		
		foreach (var s in _tabbingQueue) {
			// Single-line fields and fields with a non-Standard content type are left unchanged.
			if (s is TMP_InputField inputField && inputField.lineType != TMP_InputField.LineType.SingleLine && inputField.contentType == TMP_InputField.ContentType.Standard) {
				inputField.contentType = TMP_InputField.ContentType.Custom;
				inputField.onValidateInput = InputValidation.IgnoreTab;
			}
		}
	}

	void Tab() {

		if (!CanTab) {
			return;
		}
		
		// Nothing happens if nothing is selected or if the selection is not in the list.
		if (!TryGetCurrentIndex(out int index)) {
			return;
		}

		var newSelectable = ShiftPressed ? GetPrevious(index) : GetNext(index);
		if (newSelectable != null) {
			newSelectable.Select();
		}

		if (newSelectable is TMP_InputField inputField && inputField.lineType != TMP_InputField.LineType.SingleLine) {
			// On multi-line fields the caret moves to the end of the existing text.
			inputField.caretPosition = inputField.text.Length;
		}
		
		if(_scrollRect && newSelectable) {
			_scrollRect.ScrollTo(newSelectable.RectTr());
		}
	}

	/// <summary>
	/// Walks forward from index+1 and wraps to 0, stopping when it comes back to index. Example:
	/// with Count 4, index 2, and entries 3 and 0 inactive, it checks 3, then 0, then returns entry
	/// 1. If every other entry is inactive, it returns the current entry.
	/// </summary>
	Selectable GetNext(int index) {
		var newI = index + 1;
		if (newI >= _tabbingQueue.Count) {
			newI = 0;
		}
		for (int i = newI; i < _tabbingQueue.Count; i++) {
			if (i == index) {
				break;
			}
			var s = _tabbingQueue[i];
			if (s.gameObject.activeInHierarchy) {
				return s;
			}
			if (i == _tabbingQueue.Count - 1) {
				// Setting i to -1 makes the loop increment continue at 0.
				i = -1;
			}
		}
		return _tabbingQueue[index];
	}

	/// <summary>
	/// Mirror of GetNext that walks backwards and wraps from 0 to the last entry.
	/// </summary>
	Selectable GetPrevious(int index) {
		var newI = index - 1;
		if (newI < 0) {
			newI = _tabbingQueue.Count - 1;
		}
		for (int i = newI; i >= 0; i--) {
			if (i == index) {
				break;
			}
			var s = _tabbingQueue[i];
			if (s.gameObject.activeInHierarchy) {
				return s;
			}
			if (i == 0) {
				// Setting i to Count makes the decrement continue at Count-1.
				i = _tabbingQueue.Count;
			}
		}
		return _tabbingQueue[index];
	}

	void TrySubmit() {
		// Any selected object allows the submit, even one outside this list.
		if (EventSystem.current.currentSelectedGameObject) {
			OnSubmit?.Invoke();
		}
	}

	public override void OnSelect(BaseEventData eventData) {
		
		if (!CanTab) {
			return;
		}
		
		var o = _tabbingQueue.GetFirst().gameObject;
		if (EventSystem.current.currentSelectedGameObject != o) {
			// The change waits a frame because the EventSystem refuses SetSelectedGameObject while
			// it is still dispatching a selection.
			StartCoroutine(SelectNextFrame(o));
		}
	}

	IEnumerator SelectNextFrame(GameObject go) {
		yield return null;
		EventSystem.current.SetSelectedGameObject(go);
	}

	/// <summary>
	/// Linear search by game object; index stays -1 when nothing matches.
	/// </summary>
	bool TryGetCurrentIndex(out int index) {
		index = -1;
		var cur = EventSystem.current.currentSelectedGameObject;
		if (!cur) {
			return false;
		}
		for (int i = 0; i < _tabbingQueue.Count; i++) {
			var selectable = _tabbingQueue[i];
			if (selectable.gameObject != cur) {
				continue;
			}

			index = i;
			return true;
		}

		return false;
	}

	/// <summary>
	/// A nested tabber with no serialized entries adds nothing and stays enabled. Otherwise its
	/// serialized entries, not its built list, are appended recursively.
	/// </summary>
	internal void AddToTabQueue(List<Selectable> queue) {
		if (!_selectableQueue.HasContent()) {
			return;
		}
		enabled = false;
		foreach (var s in _selectableQueue) {
			if (s is SelectableTabber selectableTabber) {
				selectableTabber.AddToTabQueue(queue);
			} else {
				queue.Add(s);
			}
		}
	}
}
}
