/*
 * Toggle that finds its label Text at the child path Background/Text on start.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

namespace Regret.Internal.UI {
    public class InventoryToggle : Toggle {
        public Text label;
        protected override void Start () {
            base.Start ();
            label = this.transform.Find ("Background").Find ("Text").GetComponent<Text> ();
        }
    }

}
