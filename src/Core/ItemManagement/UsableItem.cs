/*
 * Item subclass that only adds one more animation clip field.
 */
using UnityEngine;

namespace Regret.Core.ItemManagement {
	class UsableItem : Item {
		public AnimationClip overrideAction;
	}
}
