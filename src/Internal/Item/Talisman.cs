/*
 * Inventory item that wraps a charm effect. Serializing adds the charm's id under talisman to the
 * base item JSON, and deserializing resolves that id through TalismanManifest. This is a different
 * id from the item id that weapons store for their slots.
 */
using Newtonsoft.Json.Linq;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Internal.Item {
    public class Talisman : Core.ItemManagement.Item {
        public Core.EffectManagement.Talisman talisman;

        void Start () { }

        public override JObject OnSerialize () {
            JObject serialized = base.OnSerialize ();
            serialized.Add ("talisman", talisman.id);

            return serialized;
        }

        public override Core.ItemManagement.Item OnDeserialize (JObject serialized) {
            var item = base.OnDeserialize (serialized) as Talisman;

            item.talisman = TalismanManifest.instance.Get (serialized.Value<uint> ("talisman"));
            return item;
        }

        public override void HandleUse (Core.Data.CharacterData characterData, out string target) {
            base.HandleUse (characterData, out target);
        }
    }

}
