/*
 * Item component that a player picks up through Interact while pickable, that serializes as just
 * its id, and that on use attacks the character whose trigger it last entered. OnTriggerEnter
 * stores the collider, ResolveTarget uses it up on each call, and HandleUse passes the resulting
 * name on to the user's CharacterData.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Regret.Core.Data;
using Regret.Core.Controller;

namespace Regret.Core.ItemManagement {
	[RequireComponent(typeof(Rigidbody))]
	public class Item : MonoBehaviour, IInteractable {

		// Interactable
		public string InteractLabel => label;
		public virtual PlayerController InteractingController { get; set; }

		public delegate void ItemUpdateHandler(Item item);
		public event ItemUpdateHandler ItemUpdateEvent;
		public delegate void TriggerHandler(Collider other);
		public event TriggerHandler OnTriggerEnterEvent;

		public uint id;
		public string label;
		[TextArea(5, 10)]
		public string description;
		public bool pickable = true;
		public Vector3 positionOffset, rotationOffset;
		public AnimationClip attackActionOverride;

		public virtual JObject OnSerialize() {
			JObject jitem = new JObject();
			jitem.Add("id", id);
			return jitem;
		}
		public virtual Item OnDeserialize(JObject serialized) {
			// Returns the manifest prefab with that id, not a new instance, or null if none
			// matches.
			return ItemManifest.instance.Get((uint)serialized["id"]);
		}


		protected Collider other;
		public void OnTriggerEnter(Collider other) {
			this.other = other;
		}

		protected string ResolveTarget(CharacterData data) {
			if(other) {
				var target = other.gameObject.name;
				// Cleared before lookup so one contact yields at most one target; the user's own
				// character is rejected.
				other = null;
				var cdata = CharacterData.Find(target);
				if (cdata && cdata != data) {
					return target;
				}
			}
			return null;
		}

		public virtual void HandleUse(CharacterData characterData, out string target) {
			target = ResolveTarget(characterData);
			if (target != null) {
				characterData.ResolveTarget(target);
				characterData.WeaponAttack();
			}
		}

		public void OverrideClip(Animator animator) {
			if (!attackActionOverride)
				return;
			var overrideController = new AnimatorOverrideController(animator.runtimeAnimatorController);
			// Replaces whatever clip the controller plays under that name; nothing changes when no
			// override clip is set.
			overrideController["Sword And Shield Slash"] = attackActionOverride;
			animator.runtimeAnimatorController = null;
			animator.runtimeAnimatorController = overrideController;
		}

		public void Interact(PlayerController controller) {
			if(pickable) {
				controller.inventory.GetItem(this);
			}
		}
	}
}
