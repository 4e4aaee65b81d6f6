/*
 * Holds a character's items as a list plus one separate hand item, and raises events when items
 * are gained, dropped or moved into the hand. Items come in by instance or by manifest id, which
 * spawns a copy. Removals from the list are queued and applied in LateUpdate, while the hand is
 * cleared at once through HandItem. Enumeration and the indexer walk the list first, then the hand
 * item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.ItemManagement {
	public class Inventory : MonoBehaviour, IEnumerable<Item> {
		public delegate void InventoryEventHandler(Item item);
		public delegate void InventoryChangeEventHandler(Item oldItem, Item newItem);

		public List<Item> items;
		public event InventoryEventHandler GetItemEvent, DropItemEvent;
		public event InventoryChangeEventHandler ChangeHandItemEvent;
		public event Item.ItemUpdateHandler ItemUpdateEvent;

		// Start is called before the first frame update
		void Start() {
			// Owned items stop being pickable and become pickable again once dropped.
			GetItemEvent += i => i.pickable = false;
			DropItemEvent += i => i.pickable = true;
			deleted = new Queue<Item>();
		}

		public void GetItem(uint id) {
			var item = ItemManifest.instance.Get(id);
			if (!item)
				return;
			// The inventory holds a new instance, not the manifest's prefab.
			item = Instantiate(item.gameObject).GetComponent<Item>();
			GetItem(item);
		}

		public void GetItem(Item item) {
			items.Add(item);
			GetItemEvent?.Invoke(item);
		}

		public void DropItem(Item item) {
			if (item == HandItem) {
				HandItem = null;
				DropItemEvent?.Invoke(item);
			} else {
				// List items are only queued here and stay in items until LateUpdate, yet the drop
				// event fires at once.
				if (Remove(item)) {
					DropItemEvent?.Invoke(item);
				}
			}
		}

		public void DropItem(int index) => DropItem(items[index]);

		public void PutInHand(int index) => PutInHand(items[index]);

		public void PutInHand(Item item) {
			// Only list items can move to the hand, and the old hand item goes to the list end:
			// items [A,B] with hand C, then PutInHand(0), leaves [B,C] with A in hand.
			if (items.Remove(item)) {
				if(HandItem)
					items.Add(HandItem);
				HandItem = item;
			}
		}

		private Item handItem;
		public Item HandItem {
			get => handItem;
			set {
				var oldItem = handItem;
				handItem = value;
				ChangeHandItemEvent?.Invoke(oldItem, value);
			}
		}

		public IEnumerator<Item> GetEnumerator() {
			foreach (var i in items)
				yield return i;
			if (handItem)
				yield return handItem;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			foreach (var i in items)
				yield return i;
			if (handItem)
				yield return handItem;
		}

		private bool isEnumerating = false;

		public bool Remove(Item item) {
			if (items.Contains(item)) {
				_Remove(item);
				return true;
			}
			if(HandItem == item) {
				HandItem = null;
				return true;
			}
			return false;
		}

		private Queue<Item> deleted;

		private void _Remove(Item item) {
			deleted.Enqueue(item);
		}
		private void LateUpdate() {
			while(deleted.Count > 0) {
				items.Remove(deleted.Dequeue());
			}
		}

		public Item this[int index] {
			get {
	            int num = 0;
	            // Counts through the combined enumeration, so index items.Count returns the hand
	            // item and any higher index returns null, while the setter writes only to the
	            // list.
	            foreach (Item item in this) {
	               if (index == num) return item;
	               ++num;
	            }
	            return null;
			}
			set => items[index] = value;
		}
	}
}
