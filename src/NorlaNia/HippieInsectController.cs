/*
 * Moves one insect in a 2D minigame toward a target object with a random heading wobble, and
 * reacts to hits. Update decays targetDistance, advances randomHeading at fixed intervals, and
 * updateHeading blends that random heading with the heading to the target (or away from it while
 * fleeing), then turns at a limited rate. Trigger hits from swatter or hippie pieces cost lives
 * and score; a surviving insect flees until it is farther than initialTargetDistance from the
 * target, and one at zero lives is flung off with physics. Static PauseAll and UnpauseAll events
 * pause every enabled insect at once.
 */
using System;
using UnityEngine;

namespace NorlaNia {
    public class HippieInsectController : MonoBehaviour
    {
        [SerializeField]
        float velocity = 1.0f;
        [SerializeField]
        float angularVelocity = 0.01f;
        [SerializeField]
        float inverseVolatility = 0.05f;
        [SerializeField]
        float maxAngleJump = 0.34906587f;
        [SerializeField]
        float initialTargetDistance = 50;
        [SerializeField]
        float targetDistanceDecaySpeed = 1.0f;
        [SerializeField]
        float hippieDamage = 0.5f;
        [SerializeField]
        int numLives = 1;
        [SerializeField]
        Vector2 deathImpulseRange = new Vector2(5f, 10f);
        [SerializeField]
        GameObject gameFSM;
        [SerializeField]
        BoxCollider2D spawnPlusCollider;
        [SerializeField]
        BoxCollider2D spawnMinusCollider;
        [SerializeField]
        GameObject targetGameObject;
        [SerializeField]
        Transform spawnBucket;
        [SerializeField]
        AudioClip[] spawnClips;

        private Bounds spawnPlus;
        private Bounds spawnMinus;

        /// <summary>
        /// Radius within which randomness is mixed into the heading; it shrinks toward zero over
        /// time and is set to zero while fleeing.
        /// </summary>
        private float targetDistance;
        private float randomHeading;
        private float lastRandomHeadingChange = 0.0f;
        
        /// <summary>
        /// Desired heading for this frame; heading turns toward it at angularVelocity radians per
        /// second.
        /// </summary>
        private float trueHeading;
        private float heading;
        private bool fleeMode = false;
        private bool paused = false;

        public static event Action PauseAll;
        public static event Action UnpauseAll;

        public static void DoPauseAll()
        {
            PauseAll?.Invoke();
        }

        public static void DoUnpauseAll()
        {
            UnpauseAll?.Invoke();
        }

        /// <summary>
        /// Wraps an angle into [-π, π) by removing whole turns. Example: f = 4 gives floor(4/π) = 1
        /// and (1 + 1) &gt;&gt; 1 = 1, so 4 − 2π ≈ −2.28; for f = −4 the floor is −2, (−1) &gt;&gt;
        /// 1 is −1 by arithmetic shift, and 2π is added, giving ≈ 2.28.
        /// </summary>
        float normalize(float f)
        {
            int pi2scale = (int)Mathf.Floor(f / Mathf.PI);
            return f + ((pi2scale + 1) >> 1) * -2 * Mathf.PI;
        }

        void updateRandomHeading()
        {
            randomHeading = normalize(randomHeading + UnityEngine.Random.Range(-maxAngleJump, maxAngleJump));
        }

        void updateHeading(float dt)
        {
            // The target in this object's local space, so the angle is measured against its own
            // axes.
            var target = transform.InverseTransformPoint(targetGameObject.transform.position);
            float targetHeading = Mathf.Atan2(target.y, target.x);
            float scale = 1f;
            float sqrTargetMagnitude = target.sqrMagnitude;
            // Square of twice targetDistance, compared without a square root. Inside that radius
            // scale falls toward 0 and the random heading dominates: with targetDistance 10 and
            // the target 10 away, scale is 100 / 400 = 0.25. Outside it, or once targetDistance
            // has decayed to 0, scale stays 1 and the target heading wins.
            float threshold = 2 * targetDistance * (2 * targetDistance);
            if (sqrTargetMagnitude < threshold)
            {
                scale = sqrTargetMagnitude / threshold;
            }

            // Ends fleeing once far enough away; flee(false) returns at once if the insect is not
            // fleeing.
            if (sqrTargetMagnitude > initialTargetDistance*initialTargetDistance)
            {
                flee(false);
            }

            float fleeHeading = normalize(targetHeading + (fleeMode ? Mathf.PI : (0)));
            float trueRandomHeading = randomHeading;
            trueHeading = normalize((normalize(fleeHeading - trueRandomHeading) * scale) + trueRandomHeading);

            // Pulls the heading toward straight up (π/2) near the bottom: at y ≤ −2 scale is 0 and
            // the insect heads up, at y = −1.5 the pull is halfway, and from y = −1 on the heading
            // is untouched.
            scale = Mathf.Clamp(2.0f + gameObject.transform.position.y, 0, 1);
            trueHeading = normalize((normalize(trueHeading - (Mathf.PI * 0.5f)) * scale) + (Mathf.PI * 0.5f));

            var delta = angularVelocity * dt;
            // Snaps when within one step, otherwise turns by delta in the direction given by the
            // sign of the wrapped difference, which is the shorter way round.
            if (Mathf.Abs(trueHeading - heading) < delta)
            {
                heading = trueHeading;
            } else
            {
                heading = heading + (delta * ((normalize(trueHeading - heading) < 0)?-1:1));
            }
            heading = normalize(heading);
        }

        void randomInitialPosition()
        {
            Vector3 spawnPos;
            // Rejection sampling: points are picked in the spawnPlus box until one lies outside
            // spawnMinus, so the loop does not end if spawnMinus covers spawnPlus.
            do
            {
                transform.SetParent(spawnBucket);
                spawnPos = new Vector3(UnityEngine.Random.Range(spawnPlus.min.x, spawnPlus.max.x), UnityEngine.Random.Range(spawnPlus.min.y, spawnPlus.max.y), 0);
            } while (spawnMinus.Contains(spawnPos));
            transform.position = spawnPos;
        }

        void flee(bool doFlee)
        {
            // Repeated calls with the same value are ignored, so the velocity doubling and halving
            // stay paired.
            if (doFlee == fleeMode)
            {
                return;
            }

            fleeMode = doFlee;

            if (doFlee)
            {
                velocity *= 2;
                // A targetDistance of 0 makes updateHeading use the pure away-from-target heading.
                targetDistance = 0;
                if (!name.Contains("Butterfly")) {
                    gameObject.GetComponentInChildren<SpriteRenderer>().color = new Color(0, 0, 0, 0.8f);
                }
                // The Special0 tag also makes OnTriggerEnter2D ignore hits while fleeing.
                gameObject.tag = "Special0";
                gameObject.layer = LayerMask.NameToLayer("Special0");
            }
            else
            {
                velocity *= 0.5f;
                targetDistance = initialTargetDistance;
                gameObject.GetComponentInChildren<SpriteRenderer>().color = new Color(1, 1, 1, 1);
                gameObject.tag = "Obstacle";
                gameObject.layer = LayerMask.NameToLayer("Obstacle");
            }
        }

        public void PauseInsect()
        {
            if (paused)
                return;
            paused = true;
            // Disabling the collider stops trigger hits while paused; Update also returns early.
            GetComponentInChildren<Collider2D>().enabled = false;
        }

        public void UnpauseInsect()
        {
            if (!paused)
                return;
            paused = false;
            GetComponentInChildren<Collider2D>().enabled = true;
        }

        // Start is called before the first frame update
        protected void Start()
        {
            spawnPlus = spawnPlusCollider.bounds;
            spawnMinus = spawnMinusCollider.bounds;
            // Gives the exclusion box a z half-depth of 1, so the z = 0 sample points are judged
            // by its x and y extents, provided its center lies within 1 of z = 0.
            var extents = spawnMinus.extents;
            extents.z = 1;
            spawnMinus.extents = extents;
            targetDistance = initialTargetDistance;
            lastRandomHeadingChange = 0.0f;

            randomInitialPosition();
            var target = transform.InverseTransformPoint(targetGameObject.transform.position);
            float targetHeading = Mathf.Atan2(target.y, target.x);
            // Starts pointing away from the target; the random heading begins from there with one
            // jump applied.
            heading = normalize(targetHeading + Mathf.PI);
            randomHeading = heading;
            updateRandomHeading();
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable means only enabled insects respond
            // to the static events.
            PauseAll += PauseInsect;
            UnpauseAll += UnpauseInsect;
            if (spawnClips.Length > 0 && GetComponent<AudioSource>())
            {
                // Random.Range with int arguments excludes the maximum, so every clip index from 0
                // to Length − 1 can be chosen.
                var clip = spawnClips[UnityEngine.Random.Range(0, spawnClips.Length)];
                if (clip)
                {
                    GetComponent<AudioSource>().PlayOneShot(clip);
                }
            }
        }

        private void OnDisable()
        {
            PauseAll -= PauseInsect;
            UnpauseAll -= UnpauseInsect;
        }

        private void OnDestroy()
        {
            PauseAll -= PauseInsect;
            UnpauseAll -= UnpauseInsect;
        }

        // Update is called once per frame
        protected void Update()
        {
            if (paused)
                return;

            var deltaTime = Time.deltaTime;
            targetDistance = Mathf.Max(0, targetDistance - (targetDistanceDecaySpeed * deltaTime));

            // A non-positive interval would make the loop below never finish.
            if (inverseVolatility <= 0)
            {
                throw new Exception("inverseVolatility <= 0f");
            }
            lastRandomHeadingChange += deltaTime;
            // Catches up on every elapsed interval: with inverseVolatility 0.05 and an accumulated
            // 0.12, two jumps happen and 0.02 carries over.
            while (lastRandomHeadingChange > inverseVolatility)
            {
                updateRandomHeading();
                lastRandomHeadingChange -= inverseVolatility;
            }

            updateHeading(deltaTime);
            var newVelocity = new Vector3(
                Mathf.Cos(heading) * velocity * deltaTime, 
                Mathf.Sin(heading) * velocity * deltaTime, 
                0);

            SpriteRenderer sr = gameObject.GetComponentInChildren<SpriteRenderer>();
            Vector3 scale = sr.transform.localScale;
            // Faces the sprite along horizontal motion: moving right sets x scale to −1.
            scale.x = newVelocity.x > 0 ? -1 : 1;
            sr.transform.localScale = scale;

            transform.position = transform.position + newVelocity;
        }

        protected void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.tag != "GamePiece")
                return;
            // The Special0 tag marks both dying and fleeing insects, so neither takes further
            // hits.
            if (gameObject.tag == "Special0")      // dying
                return;

            if (collision.gameObject.name.Contains("Swatter"))
            {
                numLives--;
            } else if (collision.gameObject.name.Contains("Hippie"))
            {
                // Contains is case-sensitive, so Butterfly does not match Fly; hippie hits cost a
                // life only for Fly-named insects, others keep their lives and flee below, and the
                // score drops by hippieDamage either way.
                if (gameObject.name.Contains("Fly"))
                {
                    numLives--;
                }
                if (!gameObject.name.Contains("Butterfly"))
                {
                    collision.gameObject.transform.parent.GetComponentInChildren<Animator>().SetTrigger("HIT");
                }
                gameFSM.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmFloat("score").Value -= hippieDamage;
            } else
            {
                Debug.LogWarning("Unhandled Insect Collision with: " + collision.gameObject.name);
            }

            // Unhandled collisions also reach this check and make the insect flee if it has lives
            // left. Lives reach zero at most once, because later hits on a Special0 insect are
            // ignored.
            if (numLives == 0)
            {
                gameObject.tag = "Special0";
                gameObject.layer = LayerMask.NameToLayer("Special0");
                Rigidbody2D rb2d = gameObject.GetComponent<Rigidbody2D>();
                rb2d.isKinematic = false;
                // Impulse in a random unit direction with a magnitude between deathImpulseRange.x
                // and deathImpulseRange.y; the now non-kinematic body is then left to physics.
                rb2d.AddForce(UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(deathImpulseRange.x, deathImpulseRange.y), ForceMode2D.Impulse);
                gameObject.transform.localScale = new Vector3(1,-1,1);
                gameObject.GetComponentInChildren<Animator>().SetTrigger("DIE");
                gameObject.GetComponentInChildren<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f, 0.8f);
            }
            else
            {
                flee(true);
            }
        }
    }
}
