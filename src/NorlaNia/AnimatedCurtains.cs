/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace NorlaNia {
    public class AnimatedCurtains : MonoBehaviour {}
}
