/*
 * Runs in both the editor and play mode. It gives each child SpriteRenderer a private copy of the
 * material, on the named sorting layer, ordered by child index, and drives the copy's alpha. Alpha
 * also switches the BoxCollider2D on or off. FadeTo shows the global buttons when fading to zero
 * and hides them otherwise. OnEnable also makes sure a fixed-size BoxCollider2D and an
 * EnvironmentSBGBlocker exist, and removes any Rigidbody2D.
 */
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia
{
    [ExecuteInEditMode]
    public class SpecialBGBehaviour : MonoBehaviour
    {
        [ReadOnly]
        [SerializeField]
        private Material specialBGMaterial;

        /// <summary>
        /// A copy of specialBGMaterial made on first access and not saved with the scene. OnDisable
        /// destroys it, and the next access rebuilds it.
        /// </summary>
        private Material materialInstance;
        private Material MaterialInstance
        {
            get
            {
                if(!materialInstance)
                {
                    materialInstance = new Material(specialBGMaterial);
                    materialInstance.name = specialBGMaterial.name + " (Instance)";
                    materialInstance.hideFlags = HideFlags.DontSave;
                    // materialInstance is assigned before this call, so the MaterialInstance reads
                    // inside ApplyAlpha find it set and do not recurse.
                    ApplyAlpha();
                }

                return materialInstance;
            }
        }

        [ReadOnly]
        [SerializeField]
        private string layerName = "GameUI";

        [SerializeField]
        [Range(0f, 1f)]
        [OnValueChanged("ApplyAlpha")]
        private float alpha = 1f;

        public float Alpha
        {
            get
            {
                return MaterialInstance.color.a;
            }

            set
            {
                // Applies only when the new value differs by more than Mathf.Approximately's
                // tolerance.
                if(!Mathf.Approximately(value, alpha))
                {
                    alpha = value;
                    ApplyAlpha();
                }
            }
        }

        private void Reset()
        {
        }

        public void FadeTo(float value, float time = 0.5f, LeanTweenType ease = LeanTweenType.easeInOutQuad)
        {
            // Nothing happens, not even the button sync, when the stored alpha already equals the
            // target.
            if(Mathf.Approximately(alpha, value))
            {
                return;
            }

            // A zero or negative time sets the alpha at once and uses the immediate button calls.
            if(time <= 0f)
            {
                SyncGlobalButtons(value, false);
                Alpha = value;
                return;
            }

            // StartCoroutine drives the tween enumerator on this component, so the fade stops if
            // the object is deactivated.
            StartCoroutine(FadeToAsync(value, time, ease));
        }

        public IEnumerator FadeToAsync(float value, float time = 0.5f, LeanTweenType ease = LeanTweenType.easeInOutQuad)
        {
            // The buttons switch at the start of the fade, before any alpha change.
            SyncGlobalButtons(value, true);

            return LeanTween.value(Alpha, value, time).setEase(ease).setOnUpdate((float f) =>
            {
                Alpha = f;
            }).GetEnumerator();
        }

        private void SyncGlobalButtons(float targetOpacity, bool animate)
        {
            // Example: fading to 0 shows the global buttons; fading to 0.3 or to 1 hides them.
            if(animate)
            {
                if(targetOpacity <= 0f)
                {
                    GlobalButtons.Instance.Show();
                }
                else
                {
                    GlobalButtons.Instance.Hide();
                }
            }
            else
            {
                if(targetOpacity <= 0f)
                {
                    GlobalButtons.Instance.ShowImmediate();
                }
                else
                {
                    GlobalButtons.Instance.HideImmediate();
                }   
            }
        }

        [Button]
        private void ApplyAlpha()
        {
            Color newColor = MaterialInstance.color;
            newColor.a = alpha;
            MaterialInstance.color = newColor;

            BoxCollider2D collider = GetComponent<BoxCollider2D>();
            if(collider)
            {
                // The collider is off only at exactly 0 alpha, so a fully faded background takes
                // no 2D hits.
                collider.enabled = alpha > 0f;
            }
        }

        [Button]
        private void ApplyHierarchy()
        {
            // Children get sortingOrder 0, 1, 2 and so on in transform order. Children without a
            // SpriteRenderer are skipped and use no number. Example: sprite, empty, sprite gives
            // orders 0 and 1.
            int sortingOrder = 0;

            foreach(Transform child in transform)
            {
                SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
                if(spriteRenderer)
                {
                    spriteRenderer.sharedMaterial = MaterialInstance;
                    spriteRenderer.sortingLayerName = layerName;
                    spriteRenderer.sortingOrder = sortingOrder;
                    ++sortingOrder;
                }
            }
        }

        private void OnEnable()
        {
            ApplyHierarchy();
            ApplyAlpha();

            // Any Rigidbody2D is removed, using Destroy in play mode and DestroyImmediate in the
            // editor, where deferred Destroy is not allowed.
            if(GetComponent<Rigidbody2D>())
            {
                if(Application.isPlaying)
                {
                    Destroy(GetComponent<Rigidbody2D>());
                }
                else
                {
                    DestroyImmediate(GetComponent<Rigidbody2D>());
                }
            }

            BoxCollider2D box = GetComponent<BoxCollider2D>();
            if(box == null)
            {
                box = gameObject.AddComponent<BoxCollider2D>();
            }

            // Only the height is checked: a box already 10 high keeps its width, and any other box
            // is set to 17.75 by 10.
            if(!Mathf.Approximately(box.size.y, 10f))
            {
                box.size = new Vector2(17.75f, 10f);
            }

            if(GetComponent<EnvironmentSBGBlocker>() == null)
            {
                gameObject.AddComponent<EnvironmentSBGBlocker>();
            }
        }

        private void OnDisable()
        {
            // The copy is made again on enable, so it is released here rather than leaked.
            if(materialInstance)
            {
                DestroyImmediate(materialInstance);
            }
        }

        private void OnHierarchyChanged()
        {
            ApplyHierarchy();
        }

        private void OnValidate()
        {
            ApplyHierarchy();
            ApplyAlpha();
        }

        private void Awake()
        {

        }
    }
}
