/*
 * A marker type: with no override set, CursorManager sets no cursor flag for colliders carrying
 * it.
 */
using UnityEngine;

namespace NorlaNia
{
    [DisallowMultipleComponent]
    public class EnvironmentSBGBlocker: EnvironmentAction
    {
    }
}
