// Stand-ins for UnityEngine.UI.Image, RawImage, Text and Button (Unity UI): plain graphics that keep what they are given; a Button invokes onClick on a left click while active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        private Texture _texture;

        public Texture texture
        {
            get => _texture;
            set
            {
                if (_texture == value)
                {
                    return;
                }

                _texture = value;
                SetVerticesDirty();
            }
        }
    }

    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public string text
        {
            get => _text;
            set
            {
                value ??= string.Empty;
                if (_text == value)
                {
                    return;
                }

                _text = value;
                SetVerticesDirty();
            }
        }
    }

    // Unity's Button derives from Selectable; interactable and IsInteractable live here instead.
    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;

        // Interactable and no enclosing CanvasGroup forbids interaction.
        public bool IsInteractable() => interactable && CanvasGroup.Allow(transform, false);

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }
}
