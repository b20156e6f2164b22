/*
 * Eases this object's x and y toward the target every frame, keeping its own z depth, over roughly
 * smoothTime seconds.
 */
using UnityEngine;

namespace NorlaNia
{
    public class OrthoSmoothFollow : MonoBehaviour
    {

        [SerializeField]
        private Transform target;

        [SerializeField]
        private float smoothTime = .3F;

        /// <summary>
        /// SmoothDamp carries its speed between frames through this field.
        /// </summary>
        Vector3 velocity = Vector3.zero;
        
        void Update()
        {
            // Follow the target on x and y, keeping our own depth.
     	   Vector3 targetPosition = new Vector3(target.position.x, target.position.y, transform.position.z);
     	   transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothTime);
        }
    }
}
