// Stand-in for UnityEngine.EventSystems (Unity UI package): the event system, input modules and event data.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public GameObject pointerEnter { get; set; }
	}

	public abstract class BaseInputModule : UIBehaviour { }

	public abstract class PointerInputModule : BaseInputModule { }

	public class EventSystem : UIBehaviour
	{
		public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();
	}
}
