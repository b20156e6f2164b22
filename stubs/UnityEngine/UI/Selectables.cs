// Stand-in for UnityEngine.UI's selectables (Selectable, Button, Slider, InputField) and ScrollRect.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f,
                };
            }
        }
    }

    [System.Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string selectedTrigger { get; set; } = "Selected";
        public string disabledTrigger { get; set; } = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        bool interact = true;
        [System.NonSerialized] bool pointerInside, pointerDown, hasSelection;

        Navigation m_Navigation = Navigation.defaultNavigation;
        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        Transition m_Transition = Transition.ColorTint;
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }
        Graphic m_TargetGraphic;
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }

        public bool interactable
        {
            get { return interact; }
            set
            {
                if (interact == value) return;
                interact = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                Refresh(false);
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (pointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (pointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        // Interactable, and no CanvasGroup above forbids it.
        public virtual bool IsInteractable()
        {
            return interact && UIUtil.GroupsAllow(transform, false);
        }

        protected bool IsPressed()
        {
            return IsActive() && pointerDown;
        }

        protected override void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            var es = EventSystem.current;
            hasSelection = es != null && es.currentSelectedGameObject == gameObject;
            pointerDown = false;
            Refresh(true);
        }

        protected override void OnDisable()
        {
            pointerInside = pointerDown = hasSelection = false;
            // On disable this stub tints to normalColor times colorMultiplier (or sets the normal
            // trigger); Unity instead tints the graphic straight back to white.
            DoStateTransition(SelectionState.Normal, true);
        }

        void Refresh(bool instant)
        {
            if (IsActive()) DoStateTransition(currentSelectionState, instant);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // SpriteSwap reaches neither branch, so it changes nothing in this stub, unlike Unity,
            // which swaps the target Image's sprite for each state.
            if (transition == Transition.ColorTint && targetGraphic != null)
            {
                var c = colors;
                var tint = state == SelectionState.Highlighted ? c.highlightedColor : state == SelectionState.Pressed ? c.pressedColor
                    : state == SelectionState.Selected ? c.selectedColor : state == SelectionState.Disabled ? c.disabledColor : c.normalColor;
                targetGraphic.CrossFadeColor(tint * c.colorMultiplier, instant ? 0f : c.fadeDuration, true, true);
            }
            else if (transition == Transition.Animation)
            {
                var a = animator;
                var t = animationTriggers;
                if (a == null || !a.isActiveAndEnabled || a.runtimeAnimatorController == null) return;
                string trigger = state == SelectionState.Highlighted ? t.highlightedTrigger : state == SelectionState.Pressed ? t.pressedTrigger
                    : state == SelectionState.Selected ? t.selectedTrigger : state == SelectionState.Disabled ? t.disabledTrigger : t.normalTrigger;
                // Only this state's trigger is set here, and an empty trigger name is not checked
                // for; Unity first resets all five triggers before setting the new one, so in this
                // stub a trigger set earlier can still be pending.
                a.SetTrigger(trigger);
            }
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            pointerDown = true;
            Refresh(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            pointerDown = false;
            Refresh(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            pointerInside = true;
            Refresh(false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            pointerInside = false;
            Refresh(false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            Refresh(false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            Refresh(false);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Submit here only invokes onClick; Unity also shows the Pressed state and fades back
            // to the current state afterwards.
            Press();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float val, min, max = 1f;
        bool whole;

        SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual float value { get { return val; } set { Set(value, true); } }

        // Clamped to the range (rounded for whole numbers); listeners hear of a change.
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(min, max), Mathf.Max(min, max));
            if (whole) v = Mathf.Round(v);
            if (val == v) return;
            val = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable, ISubmitHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        string txt = "";
        int limit;

        OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        Text m_TextComponent;
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        Graphic m_Placeholder;
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public bool isFocused { get; private set; }

        public string text
        {
            get { return txt; }
            set
            {
                value = value ?? "";
                if (limit > 0 && value.Length > limit) value = value.Substring(0, limit);
                if (txt == value) return;
                txt = value;
                if (textComponent != null) textComponent.text = value;
                if (placeholder != null) placeholder.enabled = value.Length == 0;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField()
        {
            // Focus is taken at once in this stub and needs no text component; Unity only sets a
            // flag so focus comes on the next update, and returns early when textComponent or its
            // font is missing.
            if (IsActive() && IsInteractable()) isFocused = true;
        }

        // Leaving the field ends the edit.
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(txt);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        RectTransform m_Content;
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        RectTransform m_Viewport;
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        RectTransform View { get { return viewport != null ? viewport : UIUtil.Rect(this); } }

        // 0 when the content's bottom edge meets the view's, 1 when the top edges meet.
        float Get(int axis)
        {
            if (content == null) return 0f;
            Rect view = View.rect, c = Bounds();
            float vMin = axis == 0 ? view.xMin : view.yMin, vSize = axis == 0 ? view.width : view.height;
            float cMin = axis == 0 ? c.xMin : c.yMin, cSize = axis == 0 ? c.width : c.height;
            if (cSize <= vSize) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        void Set(float value, int axis)
        {
            if (content == null) return;
            Rect view = View.rect, c = Bounds();
            float vMin = axis == 0 ? view.xMin : view.yMin, vSize = axis == 0 ? view.width : view.height;
            float cMin = axis == 0 ? c.xMin : c.yMin, cSize = axis == 0 ? c.width : c.height;
            float offset = vMin - value * (cSize - vSize) - cMin;
            var lp = content.localPosition;
            if (axis == 0) lp.x += offset; else lp.y += offset;
            if (Mathf.Abs(offset) > 0.0001f)
            {
                content.localPosition = lp;
                onValueChanged.Invoke(new Vector2(Get(0), Get(1)));
            }
        }

        // The content's rect in the view's local space.
        Rect Bounds()
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            var view = View;
            Vector3 a = view.InverseTransformPoint(corners[0]), b = view.InverseTransformPoint(corners[2]);
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        public float verticalNormalizedPosition { get { return Get(1); } set { Set(value, 1); } }
    }
}
