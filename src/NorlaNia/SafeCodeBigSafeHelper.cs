/*
 * Plays the big safe's sounds in step with its diced sprite animation. OpenSafe sets the
 * animator's SafeOpened bool. Each LateUpdate reads the name of the frame now shown, and when it
 * differs from the last name seen, plays the clip tied to that frame. The one-shot clips and the
 * looping goop sound all share goopLoopSource.
 */
using SpriteDicing;
using UnityEngine;
using VideoSprite;

namespace NorlaNia
{
    public class SafeCodeBigSafeHelper : MonoBehaviour
    {
        /// <summary>
        /// SafeOpenedParameter is a constant, so it already holds its value here even though it is
        /// declared below.
        /// </summary>
        public static readonly int SafeOpenedHash = Animator.StringToHash(SafeOpenedParameter);

        public const string SafeOpenedParameter = "SafeOpened";

        [SerializeField]
        private AudioSource goopLoopSource = null;
        [SerializeField]
        private AudioClip latchClip = null;
        [SerializeField]
        private AudioClip wheelClip = null;
        [SerializeField]
        private AudioClip barsClip = null;
        [SerializeField]
        private AudioClip openClip = null;
        [SerializeField]
        private AudioClip closeImpactClip = null;
        private Animator animator = null;
        private DicedSpriteRenderer renderer = null;
        private string lastFrameName = null;

        private Animator Animator
        {
            get
            {
                return animator ? animator : animator = GetComponent<Animator>();
            }
        }
        private DicedSpriteRenderer Renderer
        {
            get
            {
                return renderer ? renderer : renderer = GetComponent<DicedSpriteRenderer>();
            }
        }
        private string FrameName
        {
            get
            {
                return Renderer.DicedSprite.Name;
            }
        }

        public void OpenSafe()
        {
            Animator.SetBool(SafeOpenedHash, true);
        }

        private void Start()
        {
        }
		
        private void Update()
        {

        }

        private void LateUpdate()
        {
            string frameName = FrameName;
            if(frameName != lastFrameName)
            {
                // The opening sequence ends by starting the loop with Play, which uses the
                // source's own assigned clip. The closing sequence stops that loop before the
                // impact and then replays the bar, wheel and latch clips in reverse order.
                if (frameName == "Safe-OpensGoops-00001")
                    goopLoopSource.PlayOneShot(latchClip);
                if (frameName == "Safe-OpensGoops-00016")
                    goopLoopSource.PlayOneShot(wheelClip);
                else if (frameName == "Safe-OpensGoops-00040")
                    goopLoopSource.PlayOneShot(barsClip);
                else if(frameName == "Safe-OpensGoops-00060")
                    goopLoopSource.PlayOneShot(openClip);
                else if(frameName == "Safe-OpensGoops-00063")
                    goopLoopSource.Play();
                else if(frameName == "SAFE-Closes-00009")
                    goopLoopSource.Stop();
                else if(frameName == "SAFE-Closes-00014")
                    goopLoopSource.PlayOneShot(closeImpactClip);
                else if(frameName == "SAFE-Closes-00019")
                    goopLoopSource.PlayOneShot(barsClip);
                else if(frameName == "SAFE-Closes-00021")
                    goopLoopSource.PlayOneShot(wheelClip);
                else if(frameName == "SAFE-Closes-00041")
                    goopLoopSource.PlayOneShot(latchClip);

                // Updated only when the name changes, so a frame held across several updates plays
                // its clip once.
                lastFrameName = frameName;
            }
        }
    }
}
