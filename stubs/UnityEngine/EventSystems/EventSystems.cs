// Stand-in for the Unity UI event system's pointer interfaces.
namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    /// <summary>
    /// Empty here, while Unity's carries position, button and more.
    /// </summary>
    public class PointerEventData : BaseEventData { }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}
