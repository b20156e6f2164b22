/*
 * An image bubble: the AttachAndRun overload for a Sprite sets the image, parents the bubble,
 * tweens its preferred height from 0 to a fixed 256 over 0.5 s, and fades it in over about 0.133 s
 * after about 0.333 s. Like the text version it runs its setup at the call and returns a composite
 * of its tweens for the caller to yield on.
 */
using System.Collections;
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
  [RequireComponent(typeof(VerticalLayoutGroup))]
  [RequireComponent(typeof(LayoutElement))]
  [RequireComponent(typeof(CanvasGroup))]
  public class PhoneTextMessageImage : PhoneTextMessageTyping
  {
    /// <summary>
    /// Fixed target height; the bubble's own layout size is not measured.
    /// </summary>
    private const float SIZE = 256.0f;

    [SerializeField]
    private Image image = null;

    public virtual IEnumerator AttachAndRun(Sprite sprite, RectTransform targetTransform)
    {
      CanvasGroup.alpha = 0.0f;
      // Only preferredHeight is tweened afterwards; minHeight stays at 0.
      Layout.preferredHeight = 0.0f;
      Layout.minHeight = 0.0f;
      image.sprite = sprite;
      transform.SetParent(targetTransform, false);

      var heightTween = LeanTween.value(0.0f, SIZE, 0.5f)
                                 .setOnUpdate((f) =>
                                              {
                                                Layout.preferredHeight = f;
                                              })
                                 .setEase(LeanTweenType.easeOutQuad)
                                 .setIgnoreTimeScale(true);
      var canvasFade = LeanTween.value(0.0f, 1.0f, 2.0f / 15)
                                    .setOnUpdate((f) =>
                                                 {
                                                   CanvasGroup.alpha = f;
                                                 })
                                    .setEase(LeanTweenType.easeOutQuad)
                                    .setDelay(5.0f / 15)
                                    .setIgnoreTimeScale(true);

      return new CompositeTerminableInstruction(
        new LeanTweenYieldInstruction(heightTween, true),
        new LeanTweenYieldInstruction(canvasFade, true));
    }

  }
}
