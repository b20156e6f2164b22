/*
 * Each time it is enabled, its Image restarts from transparent white and fades to full over 20
 * seconds. Disabling cancels the fade.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class FolderGameGhostImage : MonoBehaviour
    {
        void OnEnable()
        {
            GetComponent<Image>().color = new Color(1, 1, 1, 0);
            LeanTween.alpha(GetComponent<RectTransform>(), 1, 20);
        }

        void OnDisable()
        {
            LeanTween.cancel(gameObject);
        }
    }
}
