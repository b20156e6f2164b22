// Stand-in for UnityEngine's Rigidbody2D, joints (HingeJoint2D, TargetJoint2D, JointMotor2D) and their enums: a simple integrator.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public RigidbodyType2D bodyType;
        public bool simulated = true;
        Vector2 force;
        Vector2? moveTo;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else this.force += force;
        }

        internal void Integrate(float dt)
        {
            // Only the motion described here is simulated; there are no colliders, contacts or
            // collision responses as in Unity's physics.
            if (moveTo.HasValue) { position = moveTo.Value; moveTo = null; }
            if (bodyType == RigidbodyType2D.Static) { force = Vector2.zero; return; }
            bool pinned = false;
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
                velocity *= 1f / (1f + drag * dt);
                angularVelocity *= 1f / (1f + angularDrag * dt);
                var hinge = GetComponent<HingeJoint2D>();
                if (hinge != null && hinge.enabled)
                {
                    pinned = true;
                    // The motor speed is copied straight into angularVelocity and maxMotorTorque
                    // is ignored; Unity drives the hinge through a torque limited by
                    // maxMotorTorque.
                    if (hinge.useMotor) angularVelocity = hinge.motor.motorSpeed;
                }
                var target = GetComponent<TargetJoint2D>();
                if (target != null && target.enabled)
                {
                    Vector2 anchor = transform.TransformPoint(target.anchor);
                    float k = 1f - Mathf.Exp(-2f * Mathf.PI * target.frequency * dt);
                    velocity = (target.target - anchor) * k / dt;
                }
            }
            force = Vector2.zero;
            if (!pinned) position += velocity * dt;
            if (angularVelocity != 0f)
                transform.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * transform.rotation;
        }
    }

    public class Joint2D : Behaviour
    {
    }

    public class AnchoredJoint2D : Joint2D
    {
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    // The body stays at its place and turns at the motor's speed while useMotor is on.
    public class HingeJoint2D : AnchoredJoint2D
    {
        public bool useMotor;
        public JointMotor2D motor = new JointMotor2D { maxMotorTorque = 10000f };
    }

    // Pulls the body's anchor towards target.
    public class TargetJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 target;
        public float frequency = 5f;
    }
}
