/*
 * The rules that the jobs rest on, one branch or error path a test.
 */
using System.Collections.Generic;
using System.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.Plots;
using Regret.Core.Store;
using Regret.Utility;
using UnityEngine;
using Xunit;
using Charm = Regret.Core.EffectManagement.Talisman;

namespace Tests {
    public class RuleTests : Scene {
        /// <summary>
        /// Builds a one-row basic stats table with Energy 100, RAND 1, Result 0 and ConditionResult
        /// false. Health, Attack and Defense can be set per test.
        /// </summary>
        static DataTable Stats (float health = 100, float attack = 10, float defense = 10) {
            var stats = Extension.GetBasicTable ("Stats");
            stats.Rows.Add (health, 100f, attack, defense, 1f, 0f, false);
            return stats;
        }

        /// <summary>
        /// A table with one row and no columns, given as the temporary data that charm updates
        /// take.
        /// </summary>
        static DataTable Temp () {
            var temp = new DataTable ("TEMP");
            temp.Rows.Add ();
            return temp;
        }

        [Fact]
        public void The_attack_manifest_precomputes_from_the_attacker_and_assigns_to_the_target () {
            // The precomputed damage is the attacker's attack, 30. Merged into a target with
            // defense 5 and applied, it takes 20 health, leaving 80.
            var temp = AttackManifest.instance.CalcTempData (Stats (attack: 30));
            Assert.Equal (30f, temp.Rows[0]["Damage"]);
            var target = Stats (defense: 5);
            target.MergeRow (temp, 0);
            AttackManifest.instance.UpdateData (target);
            Assert.Equal (80f, target.Rows[0]["Health"]);
        }

        [Fact]
        public void A_charm_applies_only_at_its_call_time_unless_initiative () {
            var ember = TalismanManifest.instance.Get (5);
            var stats = Stats ();
            // Charm 5 adds 5 attack only at its own Normal call time, so the BeforeAttack call
            // changes nothing. Set to Initiative, it also applies at BeforeAttack, taking attack
            // from 15 to 20.
            ember.UpdateData (stats, null, Temp (), Charm.CallTime.BeforeAttack);
            Assert.Equal (10f, stats.Rows[0]["Attack"]);
            ember.UpdateData (stats, null, Temp (), Charm.CallTime.Normal);
            Assert.Equal (15f, stats.Rows[0]["Attack"]);
            ember.usage = Charm.Usage.Initiative;
            ember.UpdateData (stats, null, Temp (), Charm.CallTime.BeforeAttack);
            Assert.Equal (20f, stats.Rows[0]["Attack"]);
        }

        [Fact]
        public void A_conditional_charm_applies_only_while_its_condition_holds () {
            var thorn = TalismanManifest.instance.Get (7);
            var (hale, hurt) = (Stats (), Stats (health: 40));
            // Charm 7 raises defense by 20 only on the table at 40 health. The one at 100 keeps
            // its 10.
            thorn.UpdateData (hale, null, Temp (), Charm.CallTime.Normal);
            thorn.UpdateData (hurt, null, Temp (), Charm.CallTime.Normal);
            Assert.Equal ((10f, 30f), ((float) hale.Rows[0]["Defense"], (float) hurt.Rows[0]["Defense"]));
        }

        [Fact]
        public void A_charm_on_the_enemy_changes_the_target_when_attacking_and_the_attacker_when_attacked () {
            var sunder = TalismanManifest.instance.Get (87);
            var builtin = Data ("Player").builtinData;
            (builtin.Rows[0]["Target"], builtin.Rows[0]["Attacker"]) = ("Enemy", "Merchant");
            // At BeforeAttack, charm 87 lowers the defense of the object named in Target from 10
            // to 5. At AfterBeingAttacked, it does the same to the one named in Attacker. The
            // wearer's own defense stays at 10.
            sunder.UpdateData (Data ("Player").frameData, builtin, Temp (), Charm.CallTime.BeforeAttack);
            Assert.Equal (5f, Data ("Enemy").frameData.Rows[0]["Defense"]);
            sunder.callTime = Charm.CallTime.AfterBeingAttacked;
            sunder.UpdateData (Data ("Player").frameData, builtin, Temp (), Charm.CallTime.AfterBeingAttacked);
            Assert.Equal (5f, Data ("Merchant").frameData.Rows[0]["Defense"]);
            Assert.Equal (10f, Data ("Player").frameData.Rows[0]["Defense"]);
            // An Attacker name that matches no object, a DBNull Target and an Allies target must
            // all run without throwing. None of them touches the wearer's defense of 10.
            builtin.Rows[0]["Attacker"] = "Nobody";
            sunder.UpdateData (Data ("Player").frameData, builtin, Temp (), Charm.CallTime.AfterBeingAttacked);
            (builtin.Rows[0]["Target"], sunder.usage) = (System.DBNull.Value, Charm.Usage.Initiative);
            sunder.UpdateData (Data ("Player").frameData, builtin, Temp (), Charm.CallTime.Normal);
            sunder.effectiveTarget = Charm.EffectiveTarget.Allies;
            sunder.UpdateData (Data ("Player").frameData, builtin, Temp (), Charm.CallTime.AfterBeingAttacked);
            Assert.Equal (10f, Data ("Player").frameData.Rows[0]["Defense"]);
        }

        [Fact]
        public void The_inventory_removes_at_late_update_and_put_in_hand_returns_the_old_hand_item () {
            Play ("Look 0 -40", "Pick 1", "Pick 0", "Look 0 -15", "Pick 1", "Pick 0");
            var inventory = game.player.inventory;
            var (sword, ember) = (inventory.items[0], inventory.items[1]);
            // Putting the charm in hand sends the sword back to the list. The indexer then gives
            // the listed sword, the held charm, and null past them.
            inventory.PutInHand (sword);
            inventory.PutInHand (ember);
            Assert.Equal (new[] { sword }, inventory.items);
            Assert.Equal ((sword, ember, null), (inventory[0], inventory[1], inventory[2]));
            // The drop is not applied until the next frame, so the sword is still listed right
            // after the call.
            inventory.DropItem (0);
            Assert.Equal (new[] { sword }, inventory.items);
            Play ("Wait 1");
            Assert.Empty (inventory.items);
        }

        [Fact]
        public void A_store_sells_only_with_stock_and_money_and_drops_sold_out_goods () {
            var store = game.merchant.storeAsset;
            var good = new StoreAsset.Good { item = ItemManifest.instance.Get (4), count = 1, price = 300 };
            store.sales = new List<StoreAsset.Good> { good };
            var builtin = Data ("Player").builtinData;
            builtin.Rows[0]["Money"] = 200L;
            // With only 200 money, a sale priced at 300 changes nothing. With 1000, the first sale
            // leaves 700 and a count of 0, and the second finds no stock. CheckState then removes
            // the sold-out good.
            store.Sell (0, game.player);
            Assert.Equal ((1, 200L), (good.count, (long) builtin.Rows[0]["Money"]));
            builtin.Rows[0]["Money"] = 1000L;
            store.Sell (0, game.player);
            store.Sell (0, game.player);
            Assert.Equal ((0, 700L), (good.count, (long) builtin.Rows[0]["Money"]));
            Assert.Single (game.player.inventory.items);
            store.CheckState ();
            Assert.Empty (store.sales);
        }

        [Fact]
        public void Sales_are_independent_copies_and_a_clone_copies_the_goods_but_not_the_sales () {
            var store = ScriptableObject.CreateInstance<StoreAsset> ();
            store.goods.Add (new StoreAsset.Good { item = ItemManifest.instance.Get (4), count = 2, price = 300 });
            // Two sales drawn from a single good are separate objects. Lowering one count leaves
            // the other sale and the good at 2. A clone copies the goods by value and starts with
            // no sales.
            store.GetSales (2);
            store.sales[0].count--;
            Assert.Equal ((1, 2, 2), (store.sales[0].count, store.sales[1].count, store.goods[0].count));
            var clone = (StoreAsset) store.Clone ();
            Assert.NotSame (store.goods[0], clone.goods[0]);
            Assert.Equal ((2, 300L), (clone.goods[0].count, clone.goods[0].price));
            Assert.Empty (clone.sales);
        }

        [Fact]
        public void With_no_ground_below_a_character_dies_after_fall_to_death_time () {
            // At x 100 there is no ground below. The player is still alive after 240 frames and
            // dead by 260.
            game.player.transform.position = new Vector3 (100, 0, 0);
            Play ("Wait 240");
            Assert.False (Data ("Player").isDead);
            Play ("Wait 20");
            Assert.True (Data ("Player").isDead);
        }

        [Fact]
        public void The_dialogue_selection_is_pulled_back_to_the_last_line_and_stops_at_zero () {
            var lines = new[] { new Dialogue { dialogueText = "a" }, new Dialogue { dialogueText = "b" } };
            // Three downward moves over two lines are pulled back to the last index, 1. Two upward
            // moves stop at 0 rather than going below it.
            Play ("Navigate 0 -1", "Navigate 0 -1", "Navigate 0 -1");
            Assert.Equal (1, game.plotUI.SetDialogue ("You", lines, true));
            Play ("Navigate 0 1", "Navigate 0 1");
            Assert.Equal (0, game.plotUI.SetDialogue ("You", lines, true));
        }
    }
}
