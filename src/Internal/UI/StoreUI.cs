/*
 * Shop screen rebuilt every frame from a StoreAsset's sales. Like the inventory screen, it grows a
 * pool of toggles from template, hides surplus ones and switches on the focused entry. It then
 * fills in that entry's name, description, remaining count and price. A buy request set by OnBuy
 * sells the switched-on entry to the controller and is then cleared, and sold-out goods are
 * removed after the loop.
 */
using System.Collections.Generic;
using Regret.Core.Controller;
using Regret.Core.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Regret.Internal.UI {
    public class StoreUI : MonoBehaviour {
        public StoreAsset store;

        public PlayerController controller;

        public GameObject template;

        public Transform root;

        public List<InventoryToggle> items;

        public ToggleGroup group;

        public Text label;

        public Text desription;

        public Text count;

        public Text price;

        public bool buy;

        void Start () {
            items = new List<InventoryToggle> ();
        }

        void Update () {
            label.text = null;
            desription.text = null;
            count.text = null;
            price.text = null;

            // With no store attached, the texts stay blank and no toggles are updated.
            if (!store) {
                return;
            }

            for (int i = 0; i < Mathf.Max (items.Count, store.sales.Count); i++) {
                if (store.sales.Count <= i) {
                    items[i].gameObject.SetActive (false);
                } else {
                    if (items.Count <= i) {
                        items.Add (Instantiate (template, root).GetComponent<InventoryToggle> ());
                        group.RegisterToggle (items[items.Count - 1]);
                    }

                    var ui_item = items[i];

                    ui_item.gameObject.SetActive (true);

                    ui_item.label.text = null;

                    if (EventSystem.current.currentSelectedGameObject == ui_item.gameObject) {
                        ui_item.isOn = true;
                    }

                    if (i < store.sales.Count) {
                        ui_item.label.text = store.sales[i].item.label;

                        if (ui_item.isOn) {
                            label.text = store.sales[i].item.label;
                            desription.text = store.sales[i].item.description;
                            count.text = $"剩余可购买:{store.sales[i].count}";
                            price.text = $"价格:{store.sales[i].price}";

                            if (buy) {
                                // Sell checks stock and money itself, so a failed purchase changes
                                // nothing.
                                store.Sell (i, controller);
                            }
                        }
                    }
                }
            }

            buy = false;

            // Pruning after the loop keeps indexes stable while entries are drawn, and a sold-out
            // entry is gone on the next frame's rebuild.
            store.CheckState ();
        }

        public void OnBuy () {
            buy = true;
        }
    }

}
