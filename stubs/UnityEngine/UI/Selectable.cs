// Stand-in for the engine's selectable UI controls (UnityEngine.UI): Selectable, Button (pressed through OnPointerClick) and InputField.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        private Graphic target;

        public bool interactable { get; set; } = true;

        // Without one set, the Graphic on the same GameObject.
        public Graphic targetGraphic
        {
            get => target != null ? target : GetComponent<Graphic>();
            set => target = value;
        }

        public Image image
        {
            get => targetGraphic as Image;
            set => target = value;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A click runs onClick when the button is active and interactable, as from the left pointer button.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsActive() && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }
}
