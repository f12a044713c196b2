// Stand-in for UnityEngine.EventSystems (Unity is not here): the pointer handler interfaces, PointerEventData and UIBehaviour; nothing dispatches events by itself (the start program and tests call the handlers).
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public class PointerEventData
	{
		public GameObject pointerEnter { get; set; }
		public Vector2 position { get; set; }
	}

	public abstract class UIBehaviour : MonoBehaviour { }
}
