/*
 * Asset listing item prefabs, loaded from Resources on every read of instance; Get returns the
 * first prefab whose id matches, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.ItemManagement {
	[CreateAssetMenu(menuName = "Item Manifest")]
	public class ItemManifest : ScriptableObject {
		public List<Item> items;

		public static ItemManifest instance => Resources.Load<ItemManifest>("Item Manifest");

		public Item Get(uint id) => items.Find(i => i.id == id);
	}
}
