/*
 * Names a cursor for CursorManager to show over this collider outside location, intro, ending and
 * trolly scenes, and invokes clickAsPointer on a completed click.
 */
using UnityEngine;
using UnityEngine.Events;

namespace NorlaNia
{
    [RequireComponent(typeof(Collider2D))]
    public class GameCursorTrigger : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField]
        protected CursorTypes cursor;

        public UnityEvent clickAsPointer;

        #endregion

        public virtual CursorTypes Cursor => cursor;

        #region Unity Lifecycle Methods
        protected void OnMouseUpAsButton()
        {
            // The null check covers an event left unassigned.
            clickAsPointer?.Invoke();
        }

        #endregion
    }
}
