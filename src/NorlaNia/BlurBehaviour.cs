/*
 * Base for components that drive a blur shader's size, tint and vibrancy through a material
 * supplied by each subclass. Property ids are resolved once as statics. Each property reads or
 * writes the material directly, and Blur/BlurAsync tween BlurAmount from its current value to a
 * target.
 */
using System;
using System.Collections;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia {
    public abstract class BlurBehaviour : MonoBehaviour {
        public static readonly int SizePropertyId = Shader.PropertyToID("_Size");
        public static readonly int TintColorId = Shader.PropertyToID("_TintColor");
        public static readonly int VibrancyId = Shader.PropertyToID("_Vibrancy");

        public abstract Material BlurMaterial { get; }

        public virtual float BlurAmount {
            get { return BlurMaterial.GetFloat(SizePropertyId); }
            set { BlurMaterial.SetFloat(SizePropertyId, value); }
        }

        /// <summary>
        /// Read-modify-write on the tint, so only alpha changes and the other channels keep their
        /// material values.
        /// </summary>
        public virtual float TintAlpha {
            get { return Tint.a; }
            set {
                var c = Tint;
                c.a = value;
                Tint = c;
            }
        }

        public virtual Color Tint {
            get { return BlurMaterial.GetColor(TintColorId); }
            set { BlurMaterial.SetColor(TintColorId, value); }
        }

        public virtual float Vibrancy {
            get { return BlurMaterial.GetFloat(VibrancyId); }
            set { BlurMaterial.SetFloat(VibrancyId, value); }
        }

        protected virtual void OnValidate() {
        }

        public virtual void Blur(float target, float time, Action onComplete = null, Action<float, float> onTick = null, LeanTweenType ease = LeanTweenType.linear) {
            StartCoroutine(BlurAsync(target, time, onComplete, onTick, ease));
        }

        /// <summary>
        /// A zero or negative time, or a target that is already approximately reached, applies the
        /// target at once, reports one tick with progress 1, and completes. Otherwise the tween
        /// runs from 0 to 1 and each tick lerps from the value captured at the start: start 2,
        /// target 10 and v 0.25 give 4. The completion callback writes the exact target, so easing
        /// cannot leave the value short.
        /// </summary>
        public virtual IEnumerator BlurAsync(float target, float time, Action onComplete = null, Action<float, float> onTick = null, LeanTweenType ease = LeanTweenType.linear) {
            if (time <= 0 || Mathf.Approximately(target, BlurAmount)) {
                BlurAmount = target;
                onTick?.Invoke(1, target);
                onComplete?.Invoke();
                yield break;
            }

            float startingBlur = BlurAmount;
            yield return LeanTween.value(0f, 1f, time)
                .setEase(ease)
                .setOnUpdate((float v) => {
                    float blur = Mathf.Lerp(startingBlur, target, v);
                    BlurAmount = blur;
                    onTick?.Invoke(v, blur);
                })
                .setOnComplete(() => {
                    BlurAmount = target;
                    onComplete?.Invoke();
                })
                .GetEnumerator();
        }
    }
}
