/*
 * Shop stock: goods lists what a store can offer, and sales is the current random selection that
 * the shop screen shows and sells from. GetSales fills sales with independent copies. Sell charges
 * the buyer's Money and hands over the item, and CheckState drops sold-out entries. Clone copies
 * the goods but not the sales.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Core.Store {
    [CreateAssetMenu (menuName = "Store Asset")]
    public class StoreAsset : ScriptableObject, ICloneable {
        public List<Good> goods;

        [HideInInspector]
        public List<Good> sales;

        public void Sell (int index, BasicController controller) {
            Sell (sales[index], controller);
        }

        public void Sell (Good good, BasicController controller) {
            // Money in builtinData row 0 must be stored as a long for this unboxing cast.
            if (good.count > 0 && (long) controller.characterData.builtinData.Rows[0]["Money"] >= good.price) {
                controller.characterData.builtinData.Rows[0]["Money"] = (long) controller.characterData.builtinData.Rows[0]["Money"] - good.price;
                good.count--;
                // Good is a class, so the decrement changes the entry held in sales.
                controller.inventory.GetItem (good.item.id);
            }
        }

        public void CheckState () {
            // Removals are queued because the list cannot change while it is being enumerated.
            Queue<Good> to_kick = new Queue<Good> ();

            foreach (var good in sales) {
                if (good.count == 0) {
                    to_kick.Enqueue (good);
                }
            }

            while (to_kick.Count > 0) {
                sales.Remove (to_kick.Dequeue ());
            }
        }

        public object Clone () {
            var store = ScriptableObject.CreateInstance<StoreAsset> ();

            List<Good> _goods = new List<Good> ();

            foreach (var good in goods) {
                _goods.Add (good.Clone () as Good);
            }

            store.goods = _goods;

            return store;
        }

        public void GetSales (int count) {
            sales = new List<Good> ();

            for (int i = 0; i < count; i++) {
                // Draws evenly from all goods with repeats allowed, and the int Range excludes
                // goods.Count. Cloning gives each entry its own count.
                sales.Add (goods[UnityEngine.Random.Range (0, goods.Count)].Clone () as Good);
            }
        }

        [Serializable]
        public class Good : ICloneable {
            public Item item;
            public int count;
            public long price;

            public object Clone () {
                return new Good {
                    item = item,
                    count = count,
                    price = price
                };
            }
        }
    }

}
