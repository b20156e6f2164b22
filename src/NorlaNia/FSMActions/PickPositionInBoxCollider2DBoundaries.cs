/*
 * Picks a random point inside the bounds of a GameObject's BoxCollider2D, once or every frame. It
 * writes the point to a Vector2 variable and to separate x and y floats. DoGetPosition resolves
 * the target and logs an error, writing nothing, if the object or its BoxCollider2D is absent.
 * Otherwise it interpolates across the bounds on each axis.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace NorlaNia.FSMActions
{
  [ActionCategory(ActionCategory.Physics2D)]
  [ActionTarget(typeof(GameObject), "gameObject", true)]
  [Tooltip("Picks a random Vector2 within a box collider.")]
  public class PickPositionInBoxCollider2DBoundaries : FsmStateAction
  {
    [RequiredField]
    [Tooltip("Gameobject containing a BoxCollider2D.")]
    public FsmOwnerDefault gameObject;

    [UIHint(UIHint.Variable)]
    public FsmVector2 position;

    [UIHint(UIHint.Variable)]
    public FsmFloat x;

    [UIHint(UIHint.Variable)]
    public FsmFloat y;

    public bool log;
    public bool everyFrame;

    public override void Reset()
    {
      this.gameObject = null;
      this.position = null;
      this.x = null;
      this.y = null;
      this.everyFrame = false;
    }

    public override void OnEnter()
    {
      this.DoGetPosition();
      if (this.everyFrame)
        return;
      this.Finish();
    }

    public override void OnUpdate() => this.DoGetPosition();

    private void DoGetPosition()
    {
      GameObject ownerDefaultTarget = this.Fsm.GetOwnerDefaultTarget(this.gameObject);
      if ((UnityEngine.Object) ownerDefaultTarget == (UnityEngine.Object) null)
      {
        this.LogError("No GameObject given to bounds picker in " + this.State.Name);
      }
      else
      {
        BoxCollider2D boxCollider = ownerDefaultTarget.GetComponent<BoxCollider2D>();
        if ((UnityEngine.Object) boxCollider == (UnityEngine.Object) null)
        {
          this.LogError("No BoxCollider2D given to bounds picker in " + this.State.Name);
        }
        else
        {
          // bounds is the world-space axis-aligned box enclosing the collider, so for a rotated
          // collider a point may fall in a corner outside the collider shape.
          var bounds = boxCollider.bounds;
          // Each axis draws its own t in 0..1; with min x -2, max x 4 and t 0.5, x is 1.
          Vector2 point = new Vector2(
            Mathf.Lerp(bounds.min.x, bounds.max.x, UnityEngine.Random.Range(0.0f, 1f)),
            Mathf.Lerp(bounds.min.y, bounds.max.y, UnityEngine.Random.Range(0.0f, 1f))
          );
          
          this.position.Value = point;
          this.x.Value = point.x;
          this.y.Value = point.y;
        }
      }
    }
  }
}
