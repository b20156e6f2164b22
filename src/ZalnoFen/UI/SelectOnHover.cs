/*
 * Turns pointer hover into UI selection. PointerResponder supplies empty virtual handlers for
 * pointer enter, exit and select. SelectOnHover overrides enter to select its required Selectable
 * and, when alsoDeselect is set, exit to clear the selection. Both act only while the component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZalnoFen.UI
{
    public class PointerResponder : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
    {
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }
    }

    [RequireComponent(typeof(Selectable))]
    public class SelectOnHover : PointerResponder
    {
        public bool alsoDeselect;

        protected virtual void Update()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (enabled)
            {
                GetComponent<Selectable>().Select();
            }
        }
        

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (enabled
                && alsoDeselect)
            {
                // Clearing with null drops whatever is selected at that moment, even if it is not
                // this object.
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
