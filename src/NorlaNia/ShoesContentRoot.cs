/*
 * Base for content under a shoes drawer whose named children are shown one at a time. Drawer finds
 * the ShoesDrawerBehaviour in a parent the first time it is read.
 */
using UnityEngine;
using NaughtyAttributes;

namespace NorlaNia
{
    [ExecuteInEditMode]
    public abstract class ShoesContentRoot : MonoBehaviour
    {
        private ShoesDrawerBehaviour drawer = null;

        protected ShoesDrawerBehaviour Drawer
        {
            get
            {
                return drawer ? drawer : drawer = GetComponentInParent<ShoesDrawerBehaviour>();
            }
        }

        protected virtual void Awake()
        {
            // This also runs in edit mode, so the children start active in play mode and hidden in
            // the editor.
            foreach(Transform child in transform)
                child.gameObject.SetActive(Application.isPlaying);
        }

        public GameObject GetChild(string name)
        {
            return transform.Find(name)?.gameObject;
        }
        public GameObject GetScare(string name)
        {
            return transform.Find(name)?.gameObject;
        }

        /// <summary>
        /// Every child is hidden first, so a name with no matching child leaves them all hidden.
        /// </summary>
        public virtual void Show(string name)
        {
            HideAll();
            GetChild(name)?.SetActive(true);
        }
        [Button("Hide All")]
        public virtual void HideAll()
        {
            foreach (Transform child in transform)
                child.gameObject.SetActive(false);
        }
    }
}
