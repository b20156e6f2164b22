/*
 * Moves one ghost toward a target each frame and tracks its health, stun and reveal state. The
 * master of ceremonies pushes the current reveal color and effect in through NotifyOfRevealColor
 * and NotifyOfEffect. A ghost is hurt only while it is revealed and hit by the effect it is weak
 * against. When health runs out, or it touches a Target-tagged collider, Die starts the death
 * animation. Update later deactivates the object and reports back to the master as either a death
 * or a hit on the baby.
 */
using UnityEngine;

namespace NorlaNia.BabyMon
{
    public class BabyMonGhostMovement : MonoBehaviour
    {
        [SerializeField]
        private GameObject target;

        [SerializeField]
        private string effectWeakAgainst;

        [SerializeField]
        private Color revealColor;

        [SerializeField]
        private float baseHealth;

        [SerializeField]
        public float minSpeed;
        [SerializeField]
        public float maxSpeed;
        [SerializeField]
        public float stunTime;

        [SerializeField]
        private AudioClip deathNoise;

        [SerializeField]
        private BabyMonMC masterOfCeremonies;

        private float health;
        private float speed;

        private bool signaledDie;
        private Animator m_animator;
        private bool stunned;
        private bool hitBaby;
        private float timeStunned;

        private float speedBoost = 1;

        public void SpeedBoost(float f)
        {
            speedBoost = f;
        }

        private bool beingHurt;
        private bool beingHelped;

        private PolygonCollider2D m_collider;

        private PolygonCollider2D GetCollider()
        {
            if (m_collider == null)
            {
                m_collider = this.gameObject.GetComponent<PolygonCollider2D>();
            }
            return m_collider;
        }

        /// <summary>
        /// Only a matching effect while revealed hurts and stuns the ghost, and each such call
        /// restarts the stun from zero. Any other effect, including an empty one, clears the hurt
        /// state and the damage animation.
        /// </summary>
        public void NotifyOfEffect(string effect)
        {
            if (revealed && effectWeakAgainst.Equals(effect))
            {
                stunned = true;
                timeStunned = 0;
                beingHurt = true;
                this.gameObject.GetComponent<Animator>().SetBool("TakingDamage", true);
                return;
            }

            beingHurt = false;
            this.gameObject.GetComponent<Animator>().SetBool("TakingDamage", false);
        }

        [SerializeField]
        private float autoRevealDist2;

        private bool revealed;

        /// <summary>
        /// Colors are compared by their text form, so colors that print the same count as equal. A
        /// match also restarts the stun timer.
        /// </summary>
        public void NotifyOfRevealColor(Color c)
        {
            if (revealColor.ToString().Equals(c.ToString()))
            {
                revealed = true;
                timeStunned = 0;
                return;
            }

            revealed = false;
        }

        private void Start()
        {
            health = baseHealth;
            speed = Random.Range(minSpeed, maxSpeed);
            m_animator = gameObject.GetComponent<Animator>();
            UpdateAppearance();
        }

        /// <summary>
        /// Turning the collider off keeps later trigger contacts from calling Die again. The object
        /// stays active until Update sees the animator reach the DONE state.
        /// </summary>
        private void Die()
        {
            var s = GetComponent<AudioSource>();
            s.Stop();
            s.PlayOneShot(deathNoise);
            gameObject.GetComponentInChildren<PolygonCollider2D>().enabled = false;
            signaledDie = true;
            m_animator.SetTrigger("Die");
        }

        private void UpdateAppearance()
        {
            // Revealed ghosts draw white and opaque, and hidden ones draw dark gray at 0.3 with
            // alpha 0.7.
            var alpha = revealed ? 1: 0.7f;
            alpha = Mathf.Clamp(alpha, 0, 1);
            float shade = revealed ? 1 : 0.3f;
            gameObject.GetComponent<SpriteRenderer>().color = new Color(
                shade,
                shade, shade, alpha);
        }

        private void Update()
        {
            // After Die, movement and health stop. The ghost waits for the DONE animator state,
            // then reports to the master, and deactivation stops further Update calls.
            if (signaledDie)
            {
                var info = m_animator.GetCurrentAnimatorStateInfo(0);
                if (info.IsName("DONE"))
                {
                    gameObject.SetActive(false);
                    if (hitBaby)
                    {
                        this.masterOfCeremonies.GhostReachedBaby(this.gameObject);
                    } else
                    {
                        this.masterOfCeremonies.GhostDied(this.gameObject);
                    }
                }
                return;
            }

            var deltaTime = Time.deltaTime;

            // Health works as seconds of exposure: it drains one unit per second while hurt and
            // refills at the same rate up to baseHealth. With baseHealth 3, a ghost dies after 3
            // uninterrupted seconds of its weak effect.
            if (beingHurt)
            {
                health -= deltaTime;
            } else
            {
                health += deltaTime;
                if (health > baseHealth)
                {
                    health = baseHealth;
                }
            }

            UpdateAppearance();

            if (health <= 0)
            {
                health = 0;
                Die();
                return;
            }

            // A ghost that is being hurt holds still.
            if (beingHurt)
            {
                return;
            }

            // When the stun ends partway through a frame, only the overshoot is used for movement:
            // with stunTime 2, timeStunned going from 1.95 to 2.05 leaves a deltaTime of 0.05.
            if (stunned)
            {
                this.timeStunned += deltaTime;
                if (this.timeStunned > this.stunTime)
                {
                    this.stunned = false;
                    deltaTime = this.timeStunned - this.stunTime;
                    this.timeStunned = 0;
                } else
                {
                    return;
                }
            }

            var currentMove = this.target.transform.position - this.transform.position;

            var fullMove = (this.target.transform.position - this.transform.position);

            // Speed is multiplied by 4 while helped and by the boost set for the round.
            var move = fullMove.normalized * deltaTime * speed * (beingHelped ? 4f : 1) * speedBoost;
            // If this step would reach or pass the target, the ghost snaps onto it instead of
            // overshooting.
            if (move.sqrMagnitude >= currentMove.sqrMagnitude)
            {
                this.transform.position = this.target.transform.position;
                return;
            }
            this.transform.position += move;
            var scale = this.transform.localScale;
            // Flips the sprite to face its direction while keeping its size: moving right makes
            // the x scale negative, otherwise it is positive.
            scale.x = (move.x > 0 ? -1f : 1f) * Mathf.Abs(scale.x);
            this.transform.localScale = scale;
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            // Only contact with a collider tagged Target counts as reaching the baby.
            if (!"Target".Equals(collision.gameObject.tag))
            {
                return;
            }
            hitBaby = true;
            Die();
        }
    }
}
