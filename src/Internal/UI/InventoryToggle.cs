/*
 * Toggle that finds its label Text at the child path Background/Text on awake, so a fresh clone has it.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

namespace Regret.Internal.UI {
    public class InventoryToggle : Toggle {
        public Text label;
        protected override void Awake () {
            base.Awake ();
            label = this.transform.Find ("Background").Find ("Text").GetComponent<Text> ();
        }
    }

}
