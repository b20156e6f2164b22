/*
 * Exposes an inspector-set cursor type that subclasses may compute instead.
 */
using UnityEngine;

namespace NorlaNia
{
    public class CursorHint : MonoBehaviour
    {
        [SerializeField] private CursorTypes cursor;
        public virtual CursorTypes Cursor => cursor;
    }
}
