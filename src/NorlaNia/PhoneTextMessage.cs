/*
 * One chat bubble that, once parented into the message list, grows from zero height and fades in.
 * AttachAndRun sets the text, parents the bubble and forces a canvas update to measure its natural
 * height. It then collapses the LayoutElement heights and tweens them back while first the bubble
 * and then the text fade in. It returns a composite of the three tweens for the caller to yield
 * on. PhoneTextMessageTyping overrides TextCanvasGroup so the same fade applies to its dots.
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
  public class PhoneTextMessage : MonoBehaviour
  {
    [SerializeField]
    protected Image backingContent;

    [SerializeField]
    protected Text textContent;

    [SerializeField]
    protected HorizontalLayoutGroup contentGroup;

    // Cached refs for certain components to minimize lookup.
    protected CanvasGroup canvasGroup;
    protected LayoutElement layout;

    protected CanvasGroup CanvasGroup
    {
      get
      {
        if (canvasGroup != null)
          return canvasGroup;
        return canvasGroup = GetComponent<CanvasGroup>();
      }
    }

    protected LayoutElement Layout
    {
      get
      {
        if (layout != null)
          return layout;
        return layout = GetComponent<LayoutElement>();
      }
    }

    /// <summary>
    /// Unlike Layout and CanvasGroup, these look the component up on every access.
    /// </summary>
    protected VerticalLayoutGroup MyGroup
    {
      get { return GetComponent<VerticalLayoutGroup>(); }
    }

    protected LayoutElement TextLayout
    {
      get { return textContent.GetComponent<LayoutElement>(); }
    }

    protected virtual CanvasGroup TextCanvasGroup
    {
      get { return textContent.GetComponent<CanvasGroup>(); }
    }

    protected virtual void Awake()
    {
      layout = GetComponent<LayoutElement>();
      canvasGroup = GetComponent<CanvasGroup>();
    }

    protected virtual void OnEnable()
    {
    }

    /// <summary>
    /// This is not an iterator, so its whole body runs at the call and only the returned
    /// instruction is driven by StartCoroutine.
    /// </summary>
    public virtual IEnumerator AttachAndRun(string contentString,
                                            RectTransform targetTransform)
    {
      // Saved before zeroing so the tween can put the minimum back once it is passed.
      var startingMinHeight = Layout.minHeight;
      TextCanvasGroup.alpha = 0.0f;
      CanvasGroup.alpha = 0.0f;
      textContent.text = contentString;
      transform.SetParent(targetTransform, false);
      // Forces layout to run with the new text and parent, so the rect height read next is the
      // bubble's full size.
      Canvas.ForceUpdateCanvases();
      var totalHeight = GetComponent<RectTransform>().rect.height;
      Layout.preferredHeight = 0.0f;
      Layout.minHeight = 0.0f;

      var heightTween = LeanTween.value(0.0f, totalHeight, 0.5f)
                                 .setOnUpdate((f) =>
                                              {
                                                // Example: with startingMinHeight 40 and totalHeight
                                                // 100, at f = 25 both heights are 25; at f = 60
                                                // preferred is 60 and min goes back to 40.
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
                                 .setEase(LeanTweenType.easeOutQuad)
                                 .setIgnoreTimeScale(true);
      // Height grows over 0.5 s; the bubble fades in over 0.25 s after 0.25 s, and the text over
      // about 0.133 s after about 0.333 s. Ignoring time scale keeps them running while the game's
      // time scale is 0.
      var canvasFade = LeanTween.value(0.0f, 1.0f, 2.0f / 8)
                                .setOnUpdate((f) => { CanvasGroup.alpha = f; })
                                .setEase(LeanTweenType.easeOutQuad)
                                .setDelay(2.0f / 8)
                                .setIgnoreTimeScale(true);
      var textCanvasFade = LeanTween.value(0.0f, 1.0f, 2.0f / 15)
                                    .setOnUpdate((f) =>
                                                 {
                                                   TextCanvasGroup.alpha = f;
                                                 })
                                    .setEase(LeanTweenType.easeOutQuad)
                                    .setDelay(0.3333f)
                                    .setIgnoreTimeScale(true);
      return new CompositeTerminableInstruction(
        new LeanTweenYieldInstruction(heightTween, true),
        new LeanTweenYieldInstruction(canvasFade, true),
        new LeanTweenYieldInstruction(textCanvasFade, true));
    }


  }
}
