using UnityEngine;
using UnityEngine.UI;

namespace ZalnoFen.UI {

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
[RequireComponent(typeof(AspectRatioFitter))]
public class ImageAspectEnvelop : MonoBehaviour {
  
  [SerializeField]
  private AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
  
  private Image image;
  private AspectRatioFitter aspectRatioFitter;
  private float aspect;

  protected virtual void Start() {
    image = GetComponent<Image>();
    aspectRatioFitter = GetComponent<AspectRatioFitter>();
  }

  protected virtual void Update() {
    var sprite = image.sprite;
    // Without a sprite or texture, the fitter keeps its last mode and ratio.
    if (!sprite) { return; }
    var texture = sprite.texture;
    if (!texture) { return; }
    var height = sprite.rect.height;
    var width = sprite.rect.width;
    // The sprite's rect, not its texture, which may hold a whole sheet or atlas. For example, a
    // 1920×1080 sprite gives 1.777….
    aspect = width / height;
    // This is reapplied every frame, in edit mode too, so a sprite swap or a change in the
    // inspector is picked up at once.
    aspectRatioFitter.aspectMode = aspectMode;
    aspectRatioFitter.aspectRatio = aspect;
  }

}
} // namespace ZalnoFen.UI
