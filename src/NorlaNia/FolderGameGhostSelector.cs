/*
 * Holds serialized references to a FolderGameRoot and a FolderGameGallery.
 */
using UnityEngine;

namespace NorlaNia
{
    public class FolderGameGhostSelector : MonoBehaviour
    {
        [SerializeField] FolderGameRoot root;
        [SerializeField] FolderGameGallery gallery;

        void OnEnable()
        {
        }
    }
}
