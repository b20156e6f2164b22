/*
 * Caps a 2D rigidbody's speed in FixedUpdate and, if enabled, tilts the object in Update according
 * to its vertical velocity. The Rigidbody2D is looked up lazily and cached on first use.
 */
using UnityEngine;

namespace NorlaNia
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class VelocityClamper2D : MonoBehaviour
    {
        /// <summary>
        /// A value of 0 turns the speed cap off.
        /// </summary>
        [SerializeField]
        [Range(0, 100)]
        private float maxVelocity;

        [SerializeField]
        private bool doRotation = true;

        /// <summary>
        /// Degrees of tilt per unit of vertical speed.
        /// </summary>
        [SerializeField]
        private float rotationScale = 9f;

        private Rigidbody2D rb2d;
        private Rigidbody2D Rigidbody2D
        {
            get
            {
                if (!rb2d)
                {
                    return (rb2d = GetComponent<Rigidbody2D>());
                }
                else
                {
                    return rb2d;
                }
            }
        }

        public Vector2 Velocity
        {
            get { return Rigidbody2D.velocity; }
            private set { Rigidbody2D.velocity = value; }
        }

        protected virtual void Awake()
        {

        }

        protected virtual void FixedUpdate()
        {
            // Scaling the normalised vector keeps the direction and only shortens its length. For
            // example, (6, 8) has magnitude 10, and with a cap of 5 it becomes (3, 4).
            if(maxVelocity > 0)
            {
                var vel = Velocity;

                // Clamp velocity to maxVelocity
                if(vel.magnitude > maxVelocity)
                {
                    Velocity = vel.normalized * maxVelocity;
                }
            }
        }

        protected virtual void Update()
        {
            // This overwrites the whole local rotation every frame. With scale 9, a vertical speed
            // of 3 gives 27 degrees, while 6 would give 54 and is clamped to 45.
            if (doRotation)
            {
                // Pitch the game object (ball/hazard) according to its current speed
                transform.localEulerAngles = new Vector3(
                    0, 0, Mathf.Clamp(Velocity.y * rotationScale,
                    -45f, 45f));
            }
        }
    }
}
