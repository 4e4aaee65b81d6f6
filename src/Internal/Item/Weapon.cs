/*
 * Weapon item that adds attack and applies charm effects to a character's stat tables. Each slot
 * holds a charm item and an angle, and all slotted charms combine into one extra interfered charm.
 * UpdateData writes the weapon's attack, every non-OnUse charm and the interfered charm into the
 * data tables. Using the weapon adds its effect to the target, and slots round-trip through JSON
 * as pairs of item id and angle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Internal.Item {
    public class Weapon : Core.ItemManagement.Item {
        public float attack;

        public Effect effect;

        public Slot[] slots;

        public Core.EffectManagement.Talisman InterferedTalisman {
            get {
                // Hashes the slots in order and skips empty ones: it adds id times angle plus one,
                // then multiplies by bas modulo mod. With bas 3 and mod 100, id 5 at angle 0 gives
                // 5 times 3 = 15, then id 7 at angle 1 adds 14 for 29, times 3 = 87. It is
                // recomputed on every read.
                uint interference = 0;
                foreach (var slot in slots) {
                    if (slot.talisman) {
                        interference += slot.talisman.talisman.id * (slot.interactAngle + 1);
                        interference = (interference * TalismanManifest.instance.bas) % TalismanManifest.instance.mod;
                    }
                }

                return TalismanManifest.instance.Get (interference);
            }
        }

        public void UpdateData (DataTable data, DataTable builtinData, Core.EffectManagement.Talisman.CallTime callTime) {
            // Base attack is added only on the OnAdd call, so other call times do not stack it.
            if (callTime == Core.EffectManagement.Talisman.CallTime.OnAdd) {
                data.Rows[0]["Attack"] = (float) data.Rows[0]["Attack"] + attack;
            }

            // One-row scratch table shared by all charms in this call and disposed of afterwards.
            DataTable temp = new DataTable ("TEMP");

            temp.Rows.Add ();

            foreach (var slot in slots) {
                if (slot.talisman && slot.talisman.talisman.usage != Core.EffectManagement.Talisman.Usage.OnUse) {
                    slot.talisman.talisman.UpdateData (data, builtinData, temp, callTime);
                }
            }

            if (InterferedTalisman && InterferedTalisman.usage != Core.EffectManagement.Talisman.Usage.OnUse) {
                InterferedTalisman.UpdateData (data, builtinData, temp, callTime);
            }

            temp.Dispose ();
        }

        public override void HandleUse (Core.Data.CharacterData characterData, out string target) {
            base.HandleUse (characterData, out target);

            CharacterData.Find (target)?.AddEffect (effect.id);
        }

        public override JObject OnSerialize () {
            JObject serialized = base.OnSerialize ();

            JArray array = new JArray ();

            foreach (var slot in slots) {
                JObject grid = new JObject ();

                // Item id of the slotted charm, or null for an empty slot.
                grid.Add ("talisman", slot.talisman?.id);

                grid.Add ("interactAngle", slot.interactAngle);
                array.Add (grid);
            }

            serialized.Add ("slots", array);

            return serialized;
        }

        public override Core.ItemManagement.Item OnDeserialize (JObject serialized) {
            var item = base.OnDeserialize (serialized) as Weapon;

            var array = serialized.Value<JArray> ("slots");

            List<Slot> _slots = new List<Slot> ();

            foreach (JObject grid in array) {
                _slots.Add (new Slot {
                    talisman = grid.Value<uint?> ("talisman") is uint id ? ItemManifest.instance.Get (id) as Talisman : null,
                        interactAngle = grid.Value<uint> ("interactAngle")
                });
            }

            item.slots = _slots.ToArray ();
            return item;
        }

        [Serializable]
        public struct Slot {
            public Talisman talisman;
            public uint interactAngle;
        }
    }

}
