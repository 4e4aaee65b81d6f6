/*
 * One test for each job the game offers, played through the example's scene and its input lines.
 */
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using Regret.Internal.Item;
using Regret.Internal.UI;
using Regret.Utility;
using UnityEngine;
using Xunit;

namespace Tests {
    /// <summary>
    /// Each test builds a fresh game in the Scene base and drives it with input lines. "Look" lines
    /// add to the camera's yaw and pitch, so two "Look 90 0" lines face 180, and "Look 90 0" then
    /// "Look 180 0" faces 270, the same as "Look -90 0". Nothing is shared between tests.
    /// </summary>
    public class JobTests : Scene {
        [Fact]
        public void Spawn_builds_the_named_prefab_at_the_placeholder_and_removes_it () {
            // The spawn placeholder is gone once the game is built, and the enemy stands where it
            // stood: x 1.2 and heading 270.
            var enemy = GameObject.Find ("Enemy").GetComponent<BasicController> ();
            Assert.Equal ("Enemy", enemy.controllerName);
            Assert.Equal (1.2f, enemy.transform.position.x, 3);
            Assert.Equal (270, Heading ("Enemy"), 1);
            Assert.Null (GameObject.Find ("Enemy Spawn"));
        }

        [Fact]
        public void Move_and_sprint_drive_the_animator_toward_the_input () {
            var animator = game.player.GetComponent<Animator> ();
            // After 100 frames the animator inputs have reached the move vector (0.5, 1). With
            // sprint held, forward input doubles from 1 to 2.
            Play ("Move 0.5 1", "Wait 100");
            Assert.Equal (0.5, animator.GetFloat ("InX"), 2);
            Assert.Equal (1, animator.GetFloat ("InY"), 2);
            Play ("Sprint 1", "Wait 100");
            Assert.Equal (2, animator.GetFloat ("InY"), 2);
        }

        [Fact]
        public void Jump_on_the_ground_pushes_the_body_up_to_jump_power () {
            var animator = game.player.GetComponent<Animator> ();
            // Raising the body 0.5 off the ground makes the first jump an airborne one. The
            // asserts show it leaves Jump at 0 and reports a ground distance of 0.5.
            game.player.transform.position = new Vector3 (0, 0.5f, 0);
            Play ("Wait 1", "Jump 1", "Wait 5");
            Assert.Equal ((0.5f, 0f), (animator.GetFloat ("GroundDistance"), animator.GetFloat ("Jump")));
            game.player.transform.position = Vector3.zero;
            // "Jump 0" releases the button that the earlier "Jump 1" left held, then presses it
            // again on the ground. The body's upward speed and the animator's Jump value then both
            // read 4.
            Play ("Jump 0", "Jump 1", "Wait 5");
            Assert.Equal (4, game.player.GetComponent<Rigidbody> ().velocity.y, 3);
            Assert.Equal ((0f, 4f), (animator.GetFloat ("GroundDistance"), animator.GetFloat ("Jump")));
        }

        [Fact]
        public void The_player_turns_to_the_camera_unless_looking_around_or_dead () {
            Play ("Look 90 0", "Wait 30");
            Assert.Equal (90, Heading ("Player"), 0);
            // While LookAround is held, the camera turns on to 180 but the body stays at 90. On
            // release the body catches up to 180. Once the character is dead, a further turn
            // leaves it at 180.
            Play ("LookAround 1", "Look 90 0", "Wait 30");
            Assert.Equal (90, Heading ("Player"), 0);
            Play ("LookAround 0", "Wait 30");
            Assert.Equal (180, Heading ("Player"), 0);
            Data ("Player").isDead = true;
            Play ("Look 90 0", "Wait 30");
            Assert.Equal (180, Heading ("Player"), 0);
        }

        [Fact]
        public void Aiming_within_range_shows_the_label_and_pick_interacts () {
            Play ("Look 90 0", "Wait 20");
            Assert.True (game.player.inspectionPanel.activeSelf);
            Assert.Equal ("Enemy", game.player.inspectionLabel.text);
            Play ("Pick 1", "Pick 0");
            Assert.Contains ("Try interact with Enemy", log.ToString ());
            // A yaw of 90 faces the enemy, and adding 180 reaches 270, where the merchant stands.
            // Picking the merchant starts its dialogue. Lowering the inspection range to 2 hides
            // the label on the next frame, so the merchant is farther than 2 away.
            Play ("Look 180 0", "Wait 20", "Pick 1", "Pick 0");
            Assert.Equal ("Merchant", game.plotUI.speaker.text);
            game.player.inspectionRange = 2;
            Play ("Wait 1");
            Assert.False (game.player.inspectionPanel.activeSelf);
        }

        [Fact]
        public void A_picked_item_joins_the_inventory_under_the_hand_slot_once () {
            // A pitch of -40 aims at the sword on the ground. The picked sword is parented to the
            // hand slot and moved to layer 8.
            Play ("Look 0 -40", "Pick 1", "Pick 0");
            var sword = GameObject.Find ("Sword").GetComponent<Item> ();
            Assert.Equal (new[] { sword }, game.player.inventory.items);
            Assert.Same (game.player.handSlot, sword.transform.parent);
            Assert.Equal (8, sword.gameObject.layer);
            // A second pick at the same aim adds nothing, so the inventory still holds one item.
            Play ("Pick 1", "Pick 0");
            Assert.Single (game.player.inventory.items);
        }

        [Fact]
        public void The_inventory_screen_lists_the_items_and_frees_the_cursor () {
            // A further pitch of -15, for a total of -55, aims at the charm. Opening the inventory
            // screen unlocks and shows the cursor, and its list keeps pick order. "Select" shows
            // the focused item's label and the text of the desription field.
            Play ("Look 0 -40", "Pick 1", "Pick 0", "Look 0 -15", "Pick 1", "Pick 0", "Inventory 1", "Select Ember Charm");
            Assert.True (game.inventoryUI.gameObject.activeSelf);
            Assert.Equal ((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
            Assert.Equal (new[] { "Sword", "Ember Charm" }, game.inventoryUI.items.Select (i => i.label.text));
            Assert.Equal (("Ember Charm", "A warm stone: +5 attack."), (game.inventoryUI.label.text, game.inventoryUI.desription.text));
            Play ("Select Sword", "Click Equip");
            Assert.Equal ("Sword", game.inventoryUI.handItem.label.text);
            // A second "Inventory 1" toggles the screen shut and locks and hides the cursor again.
            Play ("Inventory 1");
            Assert.False (game.inventoryUI.gameObject.activeSelf);
            Assert.Equal ((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
        }

        [Fact]
        public void Equip_puts_the_focused_item_in_hand_and_drop_lets_it_loose () {
            Play ("Look 0 -40", "Pick 1", "Pick 0", "Look 0 -15", "Pick 1", "Pick 0", "Inventory 1", "Select Sword", "Click Equip");
            var inventory = game.player.inventory;
            var (sword, ember) = (GameObject.Find ("Sword").GetComponent<Item> (), GameObject.Find ("Ember Charm").GetComponent<Item> ());
            // Equipping moves the sword out of the items list into HandItem. While it is held, its
            // collider is a trigger and its body is kinematic.
            Assert.Same (sword, inventory.HandItem);
            Assert.Equal (new[] { ember }, inventory.items);
            Assert.True (sword.GetComponent<Collider> ().isTrigger && sword.GetComponent<Rigidbody> ().isKinematic);
            // Dropping works on both the listed charm and the held sword. Afterwards neither has a
            // parent, both are back on layer 0 with physics restored and can be picked again, and
            // the inventory enumerates as empty.
            Play ("Select Ember Charm", "Click Drop", "Select Sword", "Click Drop");
            Assert.Empty (inventory);
            foreach (var item in new[] { sword, ember }) {
                Assert.Null (item.transform.parent);
                Assert.Equal ((0, false, false, true), (item.gameObject.layer, item.GetComponent<Rigidbody> ().isKinematic, item.GetComponent<Collider> ().isTrigger, item.pickable));
            }
            // Interacting with a dropped item puts it straight back into the inventory.
            ember.Interact (game.player);
            Assert.Equal (new[] { ember }, inventory.items);
            // A bare Inventory on a new object, outside the player, can also hold an item in hand.
            var bag = new GameObject ("Bag").AddComponent<Inventory> ();
            bag.items.Add (sword);
            bag.PutInHand (sword);
            Assert.Same (sword, bag.HandItem);
        }

        [Fact]
        public void Attack_hurts_the_character_under_the_blade_unless_a_screen_holds_the_mouse () {
            Arm ();
            // While the inventory screen is open, an attack leaves the enemy at 100 health. Once
            // the screen is closed, the same swing takes at least 40 and adds effect 2 to the
            // enemy.
            Play ("Inventory 1", "Attack 1", "Attack 0", "Inventory 1", "Wait 1");
            Assert.Equal (100, Stat ("Enemy"));
            Play ("Attack 1", "Attack 0", "Wait 5");
            Assert.InRange (Stat ("Enemy"), 0, 60);
            Assert.Contains (Data ("Enemy").effects, e => e.id == 2);
        }

        [Fact]
        public void Attack_pose_picks_the_pose_the_ui_shows_and_an_attack_swaps_in_its_clip () {
            var animator = game.player.GetComponent<Animator> ();
            Play ("AttackPose 2", "AttackPose 9");
            Assert.Equal (1, game.player.attackPoseManager.UsingPose);
            var toggles = Host.Components<AttackPoseToggle> ().ToList ();
            Assert.Equal (new[] { "Slash", "Thrust", "Sweep" }, toggles.Select (t => t.label.text));
            Assert.Equal (new[] { false, true, false }, toggles.Select (t => t.isOn));
            // Unarmed, an attack puts the chosen pose's clip in place of "Sword And Shield Slash".
            // After arming, the same override shows "Sword Slash", not the pose's clip.
            Play ("Attack 1", "Attack 0");
            Assert.Equal ("Thrust", ((AnimatorOverrideController) animator.runtimeAnimatorController)["Sword And Shield Slash"].name);
            Arm ();
            Play ("Attack 1", "Attack 0", "Wait 5");
            Assert.Equal ("Sword Slash", ((AnimatorOverrideController) animator.runtimeAnimatorController)["Sword And Shield Slash"].name);
        }

        [Fact]
        public void Effects_change_the_stats_each_interval_or_frame_until_their_duration () {
            // Clicking "Test Effect" parents a Spark clone to the player and takes 5 health by the
            // next frame. Health then stays at 95 for 25 frames and falls to 90 within 50 more, so
            // the next tick comes between frames 26 and 76. By 150 frames later the effect list is
            // empty and the spark is gone.
            Play ("Wait 60", "Click Test Effect", "Wait 1");
            Assert.NotNull (game.player.transform.Find ("Spark(Clone)"));
            Assert.Equal (95, Stat ("Player"));
            Play ("Wait 25");
            Assert.Equal (95, Stat ("Player"));
            Play ("Wait 50");
            Assert.Equal (90, Stat ("Player"));
            Play ("Wait 150");
            Assert.Empty (Data ("Player").effects);
            Assert.Null (game.player.transform.Find ("Spark(Clone)"));
            float health = Stat ("Player");
            // Effect 2 works every frame instead: each single-frame wait takes 0.2 health.
            Data ("Player").AddEffect (2);
            Play ("Wait 1");
            Assert.Equal (health - 0.2f, Stat ("Player"), 3);
            Play ("Wait 1");
            Assert.Equal (health - 0.4f, Stat ("Player"), 3);
        }

        [Fact]
        public void The_weapon_adds_its_attack_and_its_charms_to_the_wielder_and_the_enemy () {
            Arm ();
            var sword = (Weapon) game.player.inventory.HandItem;
            // The frame attack is 75: the base 10, plus 60 from the sword, plus the charm's 5.
            Assert.Equal (10 + 60 + 5, (float) Data ("Player").frameData.Rows[0]["Attack"]);
            Assert.Equal (87u, sword.InterferedTalisman.id);
            // 75 * 1.1 * 10 / 20 comes to 41.25. So the lower bound of 43 passes only if charm 87
            // has lowered the enemy's defense.
            Play ("Attack 1", "Attack 0", "Wait 3");
            // Without the interfered charm lowering the enemy's defense a blow takes at most 75 * 1.1 * 10 / 20.
            Assert.InRange (100 - Stat ("Enemy"), 43, 100);
        }

        [Fact]
        public void At_zero_health_the_character_dies_drops_its_items_and_falls_limp () {
            // Writing health straight into the persistent row takes effect on the status bar one
            // frame later. The Test Effect's 5 then takes health to exactly 0 and marks the player
            // dead.
            Play ("Look 0 -40", "Pick 1", "Pick 0", "Wait 50");
            var status = Host.Components<StatusUI> ().Single ();
            Data ("Player").persistentData.Rows[0]["Health"] = 5f;
            Play ("Wait 1");
            Assert.Equal (5, status.healthBar.value);
            Play ("Click Test Effect", "Wait 1");
            Assert.True (Stat ("Player") == 0 && Data ("Player").isDead);
            // The bar shows 0 one frame after death. By then the death info is shown, the picked
            // sword lies loose with no parent, and the animator and body collider are off while
            // the root collider is on. The error log names the killer.
            Play ("Wait 1");
            Assert.Equal (0, status.healthBar.value);
            Assert.True (status.deathInfo.activeSelf);
            Assert.Empty (game.player.inventory);
            Assert.Null (GameObject.Find ("Sword").transform.parent);
            Assert.False (game.player.GetComponent<Animator> ().enabled || game.player.GetComponent<Collider> ().enabled);
            Assert.True (game.player.root.GetComponent<Collider> ().enabled);
            Assert.Contains ("Player is killed by", log.ToString ());
        }

        [Fact]
        public void Ten_seconds_after_death_a_new_character_is_built () {
            Arm ();
            // The enemy is left at 10 health so that one blow kills it, and the log records the
            // kill. Between 470 and 510 frames later, an "Enemy[Dead]" object and a new "Enemy" at
            // 100 health appear. The player, set to 0 health, also comes back at 100.
            Data ("Enemy").persistentData.Rows[0]["Health"] = 10f;
            Data ("Player").persistentData.Rows[0]["Health"] = 0f;
            Play ("Attack 1", "Attack 0", "Wait 10");
            Assert.Contains ("Enemy is killed by Player", log.ToString ());
            Play ("Wait 470");
            Assert.Null (GameObject.Find ("Enemy[Dead]"));
            Play ("Wait 40");
            Assert.NotNull (GameObject.Find ("Enemy[Dead]"));
            Assert.Equal (100, Stat ("Enemy"));
            Assert.Null (GameObject.Find ("Player[Dead]"));
            Assert.Equal (100, Stat ("Player"));
        }

        [Fact]
        public void The_merchant_talks_and_navigate_picks_the_reply () {
            // After the merchant's greeting, 100 frames bring up the player's replies. Navigating
            // down one line wraps the second reply in a color tag. Waiting again plays "Safe
            // travels.", the answer to that reply, and no store opens.
            Play ("Look -90 0", "Wait 20", "Pick 1", "Pick 0", "Wait 10");
            Assert.Equal (("Merchant", "Welcome, traveller. Care to trade?"), (game.plotUI.speaker.text, game.plotUI.dialogue.text));
            Play ("Wait 100", "Navigate 0 -1");
            Assert.Equal (("Player", "Show me your wares.\n<color=#000066>Farewell.</color>\n"), (game.plotUI.speaker.text, game.plotUI.dialogue.text));
            Play ("Wait 100");
            Assert.Equal ("Safe travels.", game.plotUI.dialogue.text);
            Assert.False (game.storeUI.gameObject.activeSelf);
        }

        [Fact]
        public void The_event_clip_opens_the_store_and_the_jump_clip_skips_to_its_marker () {
            // After Talk's 110 frames and 100 more, the event clip has opened the store and the
            // director sits between 5 and 5.5 seconds. 20 frames later it has jumped to between 10
            // and 10.1.
            Talk ();
            Play ("Wait 100");
            Assert.True (game.storeUI.gameObject.activeSelf);
            var director = game.merchant.GetComponent<UnityEngine.Playables.PlayableDirector> ();
            Assert.InRange (director.time, 5, 5.5);
            Play ("Wait 20");
            Assert.InRange (director.time, 10, 10.1);
        }

        [Fact]
        public void Buy_sells_the_focused_good_and_close_closes_the_store () {
            Talk ();
            Play ("Wait 100");
            var store = game.merchant.storeAsset;
            Assert.Equal (3, store.sales.Count);
            // Each of the three sales comes from the store's goods. Buying the first takes its
            // price from the player's Money, lowers its count by one and adds a matching item to
            // the inventory. Close shuts the store and relocks the cursor.
            Assert.All (store.sales, s => Assert.Contains (store.goods, g => g.item == s.item));
            var good = store.sales[0];
            var (count, money) = (good.count, (long) Data ("Player").builtinData.Rows[0]["Money"]);
            Play ($"Select {good.item.label}", "Click Buy", "Wait 1");
            Assert.Equal (money - good.price, (long) Data ("Player").builtinData.Rows[0]["Money"]);
            Assert.Equal (count - 1, good.count);
            Assert.Contains (game.player.inventory.items, i => i.label == good.item.label);
            Play ("Click Close");
            Assert.False (game.storeUI.gameObject.activeSelf);
            Assert.Equal (CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void Items_charm_items_and_weapons_round_trip_through_json () {
            var manifest = ItemManifest.instance;
            var (sword, ember, potion) = ((Weapon) manifest.Get (1), (Regret.Internal.Item.Talisman) manifest.Get (2), manifest.Get (4));
            var (swordJson, emberJson) = (JObject.Parse (sword.OnSerialize ().ToString ()), JObject.Parse (ember.OnSerialize ().ToString ()));
            (sword.slots, ember.talisman) = (new Weapon.Slot[0], null);
            Assert.Same (sword, sword.OnDeserialize (swordJson));
            Assert.Equal (new Item[] { ember, manifest.Get (3), null }, sword.slots.Select (s => s.talisman));
            Assert.Equal (new uint[] { 0, 1, 2 }, sword.slots.Select (s => s.interactAngle));
            Assert.Same (ember, ember.OnDeserialize (emberJson));
            Assert.Equal (5u, ember.talisman.id);
            Assert.Same (potion, potion.OnDeserialize (potion.OnSerialize ()));
        }

        [Fact]
        public void MergeRow_copies_a_row_adding_missing_columns_into_a_basic_table () {
            var stats = Extension.GetBasicTable ("Stats");
            Assert.Equal (new[] { "Health", "Energy", "Attack", "Defense", "RAND", "Result", "ConditionResult" }, stats.Columns.Cast<DataColumn> ().Select (c => c.ColumnName));
            // The row follows the basic column order of Health, Energy, Attack, Defense, RAND,
            // Result, ConditionResult.
            stats.Rows.Add (100f, 50f, 10f, 10f, 1f, 0f, false);
            var other = new DataTable ("Other");
            other.Columns.Add ("Attack", typeof (float));
            other.Columns.Add ("Bonus", typeof (float));
            other.Columns.Add ("Health", typeof (float));
            // Only Attack and Bonus get values here, so the source row's Health is DBNull. After
            // the merge, Attack is overwritten with 20, the new Bonus column holds 5, and Health
            // keeps its 100.
            other.Rows.Add (20f, 5f);
            stats.MergeRow (other, 0);
            Assert.Equal (new object[] { 100f, 20f, 5f }, new[] { "Health", "Attack", "Bonus" }.Select (c => stats.Rows[0][c]));
        }
    }
}
