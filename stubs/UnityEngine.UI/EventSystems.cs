// Stand-in for UnityEngine.EventSystems (Unity UI package): the event system with its selection,
// the input modules (run by the event system each frame), event data and EventTrigger with real callbacks.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public GameObject pointerEnter { get; set; }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		/// <summary>Sends this frame's pointer and input events.</summary>
		public abstract void Process();
	}

	public abstract class PointerInputModule : BaseInputModule { }

	public class EventSystem : UIBehaviour
	{
		/// <summary>The last enabled event system, as in Unity.</summary>
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }

		public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

		private void Update()
		{
			BaseInputModule module = currentInputModule;
			if (module != null && module.isActiveAndEnabled)
				module.Process();
		}

		private void OnEnable() => current = this;

		private void OnDisable()
		{
			if (current == this)
				current = null;
		}
	}

	public enum EventTriggerType
	{
		PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
		Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
	}

	public class EventTrigger : UIBehaviour
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		/// <summary>Stand-in only: what the event system does on a pointer or selection event (runs the entries of that type).</summary>
		public void Execute(EventTriggerType id, BaseEventData eventData)
		{
			if (!isActiveAndEnabled)
				return;
			foreach (Entry entry in triggers.ToArray())
				if (entry.eventID == id)
					entry.callback.Invoke(eventData);
		}
	}
}
