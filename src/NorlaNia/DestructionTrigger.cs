/*
 * Destroys this object when it enters a trigger on the "DestructionZone" layer. If a notifier
 * object is assigned, it first gets a "DestructionTriggerFired" message carrying this object. The
 * layer index is resolved once in Awake, so Awake must run before any trigger contact.
 */
using UnityEngine;

namespace NorlaNia
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class DestructionTrigger : MonoBehaviour
    {
        public const string DESTRUCTION_LAYER_NAME = "DestructionZone"; 
        
        [SerializeField]
        private GameObject destructionNotifier;

        private int destructionLayer;
        
        protected virtual void Awake()
        {
            // NameToLayer returns -1 for an unknown layer name, and no object's layer is -1, so no
            // contact would then match.
            destructionLayer = LayerMask.NameToLayer(DESTRUCTION_LAYER_NAME);
        }

        protected virtual void OnTriggerEnter2D(Collider2D collision)
        {
            // Check if collider is in the destruction zone layer
            if (collision.gameObject.layer == destructionLayer)
            {
                // Get rid of this object that fell off screen
                if(destructionNotifier != null)
                {
                    // The message is sent before Destroy, so the receiver gets the GameObject
                    // while it still exists for the rest of this frame.
                    destructionNotifier.SendMessage("DestructionTriggerFired", this.gameObject);
                }
            
                Destroy(this.gameObject);		    
            }
        }
    }
}
