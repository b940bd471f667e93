// Stand-in for Unity's UI and event system: texts, buttons, toggles, scroll views and the
// selected object. A submit or press only calls the button's listeners.
using System;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; } = new EventSystem();

        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public bool IsActive() => isActiveAndEnabled;
        public bool IsInteractable() => interactable;

        /// <summary>The pointer moved over this control.</summary>
        public virtual void OnPointerEnter(PointerEventData eventData) => EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public class Slider : Selectable
    {
        public float value;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Button : Selectable
    {
        /// <summary>What a press does: the game's listeners.</summary>
        public event Action onClick;

        public virtual void OnSubmit(BaseEventData eventData) => Press();

        private void Press()
        {
            if (IsActive() && IsInteractable()) onClick?.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn;

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
}
