// Unity stand-in: Selectable, Button, Toggle, ToggleGroup and InputField, whose events fire on clicks and changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool _interactable = true;

        public bool interactable { get => _interactable; set => _interactable = value; }

        /// <summary>Interactable, and no CanvasGroup above forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Unity's Button also fires onClick on a submit event; this stub fires it only on a left
    /// click.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                _onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        [SerializeField] private ToggleGroup _group;
        [SerializeField] private bool _isOn;

        public ToggleGroup group
        {
            get => _group;
            set
            {
                if (_group != null)
                {
                    _group.UnregisterToggle(this);
                }
                _group = value;
                if (value != null && IsActive())
                {
                    value.RegisterToggle(this);
                    if (_isOn)
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        public bool isOn { get => _isOn; set => Set(value, true); }

        /// <summary>In a group that does not allow all off, the last toggle on stays on.</summary>
        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }
            _isOn = value;
            // Unity also requires the group itself to be active and enabled here; this stub only
            // checks that a group is set.
            if (_group != null && IsActive() && (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff)))
            {
                _isOn = true;
                _group.NotifyToggleOn(this);
            }
            if (graphic != null)
            {
                // Unity fades the graphic according to its toggle transition; this stub sets the
                // alpha at once.
                graphic.canvasRenderer.SetAlpha(_isOn ? 1f : 0f);
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(_isOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_group != null)
            {
                _group.RegisterToggle(this);
                if (_isOn)
                {
                    _group.NotifyToggleOn(this);
                }
            }
        }

        protected override void OnDisable()
        {
            if (_group != null)
            {
                _group.UnregisterToggle(this);
            }
            base.OnDisable();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        public void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);

        /// <summary>Turns every other toggle of the group off (their callbacks fire).</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in _toggles.ToArray())
            {
                if (other != toggle && other != null)
                {
                    other.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn() => _toggles.Exists(t => t != null && t.isOn);
    }

    /// <summary>Setting text shows it in textComponent; a click focuses the field.</summary>
    public class InputField : Selectable, IPointerClickHandler
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private SubmitEvent _onEndEdit = new SubmitEvent();

        public SubmitEvent onEndEdit { get => _onEndEdit; set => _onEndEdit = value; }
        public Text textComponent { get; set; }
        public bool isFocused { get; private set; }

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
                if (textComponent != null)
                {
                    textComponent.text = value;
                }
            }
        }

        /// <summary>
        /// Unity also requires a text component and gives focus on the next update; this stub sets
        /// focus at once.
        /// </summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                isFocused = true;
            }
        }

        /// <summary>
        /// Unity ignores clicks with any button but the left one; this stub focuses on any button,
        /// and nothing in this stub ever invokes onEndEdit.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }
}
