/*
 * Moves a character along x toward a target object and, after a random cooldown and once
 * horizontally close, jumps toward the target's height. Update integrates both velocities by hand
 * and treats the start height as the floor. In on-fire mode it jumps whenever aligned, at full
 * spike speed, runs away when near and runs a quarter faster. Touched GamePiece-tagged objects are
 * stored, then pushed with an impulse in LateUpdate.
 */
using UnityEngine;

public class GrillDadMartyMove : MonoBehaviour
{
	[SerializeField] GameObject runTarget;
	[SerializeField] float maxRunSpeed;
	[SerializeField] float runAccel;
	[SerializeField] float jumpSpikeSpeed;
	[SerializeField] float jumpDecel;
	[SerializeField] bool onFireMode;
	[SerializeField] float minJumpCooldown;
	[SerializeField] float maxJumpCooldown;
	[SerializeField] float attemptJumpAtXDist;
	[SerializeField] float onFireFleeDistance = 2;

	float xVel;
	float yVel;
	bool jumping;
	/// <summary>
	/// Height recorded in Start; it is both the floor that positions are clamped to and the level
	/// that ends a jump.
	/// </summary>
	float groundY;
	Animator m_Animator;
	float timeSinceLastJump;
	/// <summary>
	/// Starts at zero, so the first jump only waits for alignment.
	/// </summary>
	float timeBeforeNextJump;
	PlayMakerFSM m_martyFSM;
	GameObject kickedObject;
	void Start()
	{
		Debug.LogWarning("Start");
		groundY = transform.position.y;
		m_Animator = GetComponent<Animator>();
		m_martyFSM = GetComponentInChildren<PlayMakerFSM>();
	}

	/// <summary>
	/// Launch speed that constant deceleration brings to zero exactly at the target's height, v =
	/// sqrt(2ad): jumpDecel 10 and a 1.8 rise give 6; a target below gives 0.
	/// </summary>
	private float SolveBallistic()
	{
		var moveAmount = runTarget.transform.position.y - transform.position.y;
		if(moveAmount < 0)
		{
			Debug.LogWarning("Negative Jump Distance...");
			return 0;
		}
		//initialSpeed = Math.sqrt(2 * decelleration * distance)
		return Mathf.Sqrt(2*jumpDecel*moveAmount);

	}


	void Update()
	{
		float deltaTime = Time.deltaTime;
		//s = vt + 0.5at^2
		timeSinceLastJump += deltaTime;


		if(!jumping)
		{
			//determine if a jump should start...
			if(timeSinceLastJump > timeBeforeNextJump)
			{
				var aligned = Mathf.Abs(runTarget.transform.position.x - transform.position.x) < attemptJumpAtXDist;
				if(aligned)
				{
					// && binds tighter than ||, so the jump happens whenever on fire, otherwise
					// only when below the target.
					if(!onFireMode && transform.position.y < runTarget.transform.position.y ||
						onFireMode)
					{	
						jumping = true;
						m_martyFSM.FsmVariables.GetFsmBool("jumpShadow").Value = jumping;
						m_Animator.SetBool("Jumping",true);
						if(onFireMode)
						{
							yVel = jumpSpikeSpeed;
						}
						else
						{
							yVel = Mathf.Min(jumpSpikeSpeed, SolveBallistic());
						}
					}
				}
			}
		}
		else
		{
			// Requiring yVel < 0 keeps the launch frame, still at ground height, from ending the
			// jump at once.
			if(transform.position.y <= groundY && yVel < 0)
			{
				jumping = false;
				m_martyFSM.FsmVariables.GetFsmBool("jumpShadow").Value = jumping;
				m_Animator.SetBool("Jumping",false);
				timeSinceLastJump = 0;
				timeBeforeNextJump = Random.RandomRange(minJumpCooldown, maxJumpCooldown);
				yVel = 0;
			}
		}


		var newScale = transform.localScale;
		// Faces by the sign of xVel, with zero counting as left, and resets any other scale to 1.
		newScale.Set(1*(xVel>0?1:-1),1,1);
		transform.localScale = newScale;
		
		var newPosition = transform.position;
		(newPosition.x, newPosition.y) = (newPosition.x + xVel * deltaTime, newPosition.y + yVel * deltaTime);
		if(newPosition.y < groundY)
		{
			newPosition.y = groundY;
		}
		transform.position = newPosition;

		// Steering happens only on the ground, so xVel holds steady through a jump.
		if(!jumping)
		{
			var goRight = runTarget.transform.position.x > transform.position.x;
			if(onFireMode
				&& Mathf.Abs(runTarget.transform.position.x - transform.position.x) < onFireFleeDistance
				)
			{
				goRight = !goRight;
			}
			xVel += runAccel * deltaTime * (goRight?1:-1);
			float maxAllowedSpeed = (onFireMode? 1.25f*maxRunSpeed: maxRunSpeed);
			xVel = Mathf.Clamp(xVel, -maxAllowedSpeed, maxAllowedSpeed);
		}
		else
		{
			yVel -= jumpDecel * deltaTime;
		}

	}

	public void SetOnFireMode(bool b)
	{
		onFireMode = b;
	}

	private void LateUpdate()
	{
		if(kickedObject == null)
		{
			return;
		}
		var rigidbody = kickedObject.GetComponentInParent<Rigidbody2D>();
		// Runs after Update, so the impulse uses this frame's velocities: 70% of xVel and 30% of
		// yVel, applied once per stored contact.
		rigidbody.AddForce(new Vector2(xVel*0.7f, yVel*0.3f), ForceMode2D.Impulse);
		kickedObject = null;
	}

	public void SetRunTarget(GameObject o)
	{
		Debug.Log("SRT: "+o);
		if(o == null)
		{
			throw new System.Exception("GameObject must not be null");
		}
		runTarget = o;
	}

	private void OnTriggerEnter2D(Collider2D col)
	{
		if(!enabled)
		{
			return;
		}
		if(!"GamePiece".Equals(col.gameObject.tag))
		{
			return;
		}
		if(!onFireMode)
		{
			var fsms = col.gameObject.GetComponentsInParent<PlayMakerFSM>();
			foreach(var fsm in fsms)
			{
				fsm.SendEvent("MOUSE UP");
			}
		}
		// Only the last piece entered before LateUpdate gets the impulse.
		kickedObject = col.gameObject;
		Debug.Log("OnTriggerEnter2D: "+col.gameObject);
		
		Debug.Log("OnTriggerEnter2D: " + col.gameObject.tag);
	}
}
