/*
 * Starts the door's video sprite and its opening sound together when OpenTheDoor is called.
 */
using UnityEngine;
using VideoSprite;

namespace NorlaNia
{
    public class SafeCodePatDoor : MonoBehaviour
    {
        [SerializeField]
        private VideoSpriteBehaviour videoSprite = null;
        [SerializeField]
        private AudioSource openSource = null;

        public void OpenTheDoor()
        {
            videoSprite.Play();
            openSource.Play();
        }
    }
}
