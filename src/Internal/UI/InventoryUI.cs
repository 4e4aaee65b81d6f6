/*
 * Inventory screen rebuilt every frame from an Inventory. A pool of InventoryToggle entries cloned
 * from template grows to match the item list, and surplus entries are hidden. Whichever entry
 * holds focus is switched on, and its label and description are shown. A separate toggle shows the
 * hand item. Equip and drop requests arrive as flags from buttons or input actions; the next
 * Update uses them and then clears them.
 */
using System.Collections.Generic;
using Regret.Core.ItemManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Regret.Internal.UI {
    public class InventoryUI : MonoBehaviour {
        public Inventory inventory;

        public GameObject template;

        public Transform root;

        public List<InventoryToggle> items;

        public InventoryToggle handItem;

        public ToggleGroup group;

        public Text label;

        public Text desription;

        public bool equip;

        public bool drop;

        void Start () {
            items = new List<InventoryToggle> ();
        }

        /// <summary>
        /// Gives keyboard or gamepad navigation a starting point on the hand item slot.
        /// </summary>
        void OnEnable () {
            EventSystem.current.SetSelectedGameObject (handItem.gameObject);
        }

        void Update () {
            Debug.Log (EventSystem.current.currentSelectedGameObject);

            label.text = null;
            desription.text = null;

            // Runs to the larger of the pool count and the item count, so leftover pool entries
            // past the last item get hidden.
            for (int i = 0; i < Mathf.Max (items.Count, inventory.items.Count); i++) {
                if (inventory.items.Count <= i) {
                    items[i].gameObject.SetActive (false);
                } else {
                    if (items.Count <= i) {
                        // New entries join the toggle group so that only one item is on at a time.
                        items.Add (Instantiate (template, root).GetComponent<InventoryToggle> ());
                        group.RegisterToggle (items[items.Count - 1]);
                    }

                    var ui_item = items[i];

                    ui_item.gameObject.SetActive (true);

                    ui_item.label.text = null;

                    // Following focus keeps the switched-on toggle in step with navigation.
                    if (EventSystem.current.currentSelectedGameObject == ui_item.gameObject) {
                        ui_item.isOn = true;
                    }

                    if (i < inventory.items.Count) {
                        ui_item.label.text = inventory.items[i].label;

                        if (ui_item.isOn) {
                            label.text = inventory.items[i].label;
                            desription.text = inventory.items[i].description;

                            // Drop and equip act only on the switched-on entry.
                            if (drop) {
                                inventory.DropItem (i);
                            }

                            if (equip) {
                                inventory.PutInHand (i);
                            }
                        }
                    }
                }
            }

            handItem.label.text = null;

            if (inventory.HandItem) {
                handItem.label.text = inventory.HandItem.label;
            }

            if (EventSystem.current.currentSelectedGameObject == handItem.gameObject) {
                handItem.isOn = true;
            }

            if (inventory.HandItem && handItem.isOn) {
                label.text = inventory.HandItem.label;
                desription.text = inventory.HandItem.description;

                // Drop also works on the hand item when its slot is on, but equip does not.
                if (drop) {
                    inventory.DropItem (inventory.HandItem);
                }
            }

            equip = drop = false;
        }

        public void OnEquip () {
            equip = true;
        }

        /// <summary>
        /// The flag is set while the action value is above zero, and release sets it back to false.
        /// </summary>
        public void OnEquip (InputAction.CallbackContext context) {
            equip = context.ReadValue<float> () > 0;
        }

        public void OnDrop () {
            drop = true;
        }

        public void OnDrop (InputAction.CallbackContext context) {
            drop = context.ReadValue<float> () > 0;
        }
    }

}
