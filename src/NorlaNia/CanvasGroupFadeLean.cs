/*
 * Fungus command that tweens a CanvasGroup's alpha with LeanTween, from its current value to
 * _toAlpha, or by _toAlpha in additive mode.
 */
using UnityEngine;

namespace NorlaNia
{
    // Adds a new Command to the Fungus menu called "Canvas Group Fade" under the "LeanTween" subgroup
    [Fungus.CommandInfo("LeanTween",
                 "Canvas Group Fade",
                 "Fades a canvas group over time.")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class CanvasGroupFadeLean : Fungus.BaseLeanTweenCommand
    {
        [Tooltip("Target alpha the canvas group will fade to")]
        [SerializeField]
        protected Fungus.FloatData _toAlpha;

        public override LTDescr ExecuteTween()
        {
            var canvasGroup = _targetObject.Value.GetComponent<CanvasGroup>();
            float fromFloat = canvasGroup.alpha;
            // In additive mode the target is an offset: an alpha of 0.4 with _toAlpha 0.3 fades to
            // 0.7.
            float toFloat = IsInAddativeMode ? fromFloat + _toAlpha.Value : _toAlpha.Value;

            return LeanTween.value(fromFloat, toFloat, _duration).setOnUpdate(
                (float value) => { canvasGroup.alpha = value; }
            );
        }

        public override void OnEnter()
        {
            // Without a target object or a CanvasGroup on it, the command is skipped by calling
            // Continue instead of starting the tween.
            if (_targetObject.Value == null || _targetObject.Value.GetComponent<CanvasGroup>() == null)
            {
                Continue();
            }
            else
            {
                base.OnEnter();
            }
        }

        public override string GetSummary()
        {
            if (_targetObject.Value == null)
            {
                return "Error: No target object selected";
            }
            return _targetObject.Value.name + " over " + _duration.Value + " seconds to " + _toAlpha.Value;
        }
    }
}
