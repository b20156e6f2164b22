using Fungus;
using UnityEngine;

namespace NorlaNia {
	[CommandInfo("_NorlaNia",
				 "Disable collider",
				 "Disables any collider2D's on a given GameObject")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class DisableColliderCommand : Command {
		[SerializeField]
		private GameObjectData target;
		
		public override void OnEnter() {
			// check if target is null
			if(target.Value == null) {
				Continue();
				return;
			}
			// Only the first Collider2D found on the object is disabled.
			Collider2D collider = target.Value.GetComponent<Collider2D>();
			if (collider == null) {
				// can't find any collider! nothing we can do...
				Continue();
				return;
			}
			
			collider.enabled = false;
			Continue();
		}
	}
}
