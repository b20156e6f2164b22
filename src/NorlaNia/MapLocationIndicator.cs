/*
 * A map hotspot whose CanvasGroup alpha controls its visibility and whose pointer events are
 * forwarded to the parent MapBehaviour. IsLocationScene checks whether the scene holding the
 * current NorlaNiaGameScene appears in locationSceneNames. It returns false when there is no game
 * scene.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorlaNia
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MapLocationIndicator : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private string[] locationSceneNames = new string[] {};
        [SerializeField] private string targetSceneName;
        
        /// <summary>
        /// Looked up on every access, not cached.
        /// </summary>
        private CanvasGroup CanvasGroup => GetComponent<CanvasGroup>();
        private Image Image => GetComponent<Image>();
        public string TargetSceneName => targetSceneName;
        public bool IsLocationScene
        {
            get
            {
                if (!NorlaNiaGameScene.Instance)
                    return false;
            
                var sceneName = NorlaNiaGameScene.Instance.gameObject.scene.name;
                // Exact, case-sensitive name match. An empty list always gives false.
                return Array.IndexOf(locationSceneNames, sceneName) != -1;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log("Click: " + name);
            // GetComponentInParent checks this GameObject first and then walks up through its
            // parents.
            GetComponentInParent<MapBehaviour>().Click(this);
        }

        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            Debug.Log("Hover: " + name);
            GetComponentInParent<MapBehaviour>().Hover(this);
        }

        public void Show()
        {
            CanvasGroup.alpha = 1;
        }

        public void Hide()
        {
            // Only alpha is zeroed and raycasting is unchanged, so a hidden indicator still
            // receives hover and click and can reveal itself.
            CanvasGroup.alpha = 0;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
