/*
 * A typing indicator bubble that appears, holds, then removes itself. TextCanvasGroup returns
 * dotsGroup, so the inherited fade drives the dots. Unlike PhoneTextMessage, its AttachAndRun is
 * an iterator. It grows and fades in as the base does, waits waitTime seconds, then fades dots and
 * bubble while shrinking to zero and destroys its GameObject. None of its tweens ignore time
 * scale, and WaitForSeconds uses scaled time, so all of it slows or stops with Time.timeScale.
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
  public class PhoneTextMessageTyping : PhoneTextMessage
  {
    [SerializeField]
    protected CanvasGroup dotsGroup;

    protected override CanvasGroup TextCanvasGroup
    {
      get { return dotsGroup; }
    }

    public virtual IEnumerator AttachAndRun(float waitTime, RectTransform targetTransform)
    {
      var startingMinHeight = Layout.minHeight;
      TextCanvasGroup.alpha = 0.0f;
      CanvasGroup.alpha = 0.0f;
      transform.SetParent(targetTransform, false);
      Canvas.ForceUpdateCanvases();
      var totalHeight = GetComponent<RectTransform>().rect.height;
      Layout.preferredHeight = 0.0f;
      Layout.minHeight = 0.0f;

      var heightTween = LeanTween.value(0.0f, totalHeight, 0.5f)
                                 .setOnUpdate((f) =>
                                              {
                                                if (f < startingMinHeight)
                                                  Layout.preferredHeight =
                                                    Layout.minHeight = f;
                                                else
                                                {
                                                  Layout.preferredHeight = f;
                                                  Layout.minHeight =
                                                    startingMinHeight;
                                                }
                                              })
                                 .setOnComplete(() => { })
                                 .setEase(LeanTweenType.easeOutQuad);
      var canvasFade = LeanTween.value(0.0f, 1.0f, 2.0f / 8)
                                .setOnUpdate((f) => { CanvasGroup.alpha = f; })
                                .setEase(LeanTweenType.easeOutQuad)
                                .setDelay(2.0f / 8);
      var dotsFade = LeanTween.value(0.0f, 1.0f, 2.0f / 15)
                                    .setOnUpdate((f) =>
                                                 {
                                                   TextCanvasGroup.alpha = f;
                                                 })
                                    .setEase(LeanTweenType.easeOutQuad)
                                    .setDelay(0.3333f);
      // Waits until the grow, the bubble fade and the dots fade have all ended.
      yield return new CompositeTerminableInstruction(
        new LeanTweenYieldInstruction(heightTween, true),
        new LeanTweenYieldInstruction(canvasFade, true),
        new LeanTweenYieldInstruction(dotsFade, true));

      yield return new WaitForSeconds(waitTime);

      // The outgoing tweens start together: dots fade over about 0.067 s, the bubble over 0.125 s,
      // and height shrinks over 0.25 s.
      dotsFade = LeanTween.value(1.0f, 0.0f, 1.0f / 15)
                                    .setOnUpdate((f) =>
                                                 {
                                                   TextCanvasGroup.alpha = f;
                                                 })
                                    .setEase(LeanTweenType.easeOutQuad);
      canvasFade = LeanTween.value(1.0f, 0.0f, 2.0f / 16)
                                .setOnUpdate((f) => { CanvasGroup.alpha = f; })
                                .setEase(LeanTweenType.easeOutQuad);

      // On the way down, with startingMinHeight 40: above 40 min stays 40, below it both follow f,
      // so the bubble reaches zero height.
      heightTween = LeanTween.value(totalHeight, 0.0f, 0.25f)
                                 .setOnUpdate((f) =>
                                              {
                                                if (f < startingMinHeight)
                                                  Layout.preferredHeight =
                                                    Layout.minHeight = f;
                                                else
                                                {
                                                  Layout.preferredHeight = f;
                                                  Layout.minHeight =
                                                    startingMinHeight;
                                                }
                                              })
                                 .setOnComplete(() => { });
      yield return new CompositeTerminableInstruction(
        new LeanTweenYieldInstruction(heightTween, true),
        new LeanTweenYieldInstruction(canvasFade, true),
        new LeanTweenYieldInstruction(dotsFade, true));
      yield return null;
      // The coroutine runs on the PhoneTextMessageState that started it, so destroying this object
      // does not cut it short.
      Destroy(gameObject);
    }


  }
}
