/*
 * The host's part for the game's scripts: builds the scene in code as the engine would load it,
 * delivers typed input lines as the scene's input bindings would, steps frames and prints what
 * the screen shows. Run it and type lines such as "Look 0 -40", "Pick 1", "Wait 50".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cinemachine;
using Regret.Core;
using Regret.Core.Controller;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.Plots;
using Regret.Core.Plots.Markers;
using Regret.Core.SkillManagement;
using Regret.Core.Store;
using Regret.Internal.Item;
using Regret.Internal.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Charm = Regret.Core.EffectManagement.Talisman;
using Talisman = Regret.Internal.Item.Talisman;

namespace Example {
    public class Game {
        public static void Main () {
            var game = Build ();
            Console.WriteLine (game.Screen ());
            for (string line; (line = Console.ReadLine ()) != null;) {
                Console.WriteLine ("> " + line);
                Console.WriteLine (game.Run (line));
            }
        }

        public PlayerController player => GameObject.Find ("Player")?.GetComponent<PlayerController> ();
        public StoreNPCController merchant;
        public InventoryUI inventoryUI;
        public StoreUI storeUI;
        public PlotUIManager plotUI;
        public EyeRig rig;

        /// <summary>Runs one input line, then at least one frame; returns the screen.</summary>
        public string Run (string line) {
            var words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            string rest = string.Join (" ", words.Skip (1));
            switch (words.FirstOrDefault ()) {
                case null:
                    break;
                case "Wait":
                    frames = Math.Max (1, int.Parse (words[1]));
                    break;
                case "Click":
                    var button = Host.Components<ScreenButton> ().FirstOrDefault (b => b.name == rest);
                    if (button) {
                        button.press ();
                    } else {
                        Host.Click (rest);
                    }
                    break;
                case "Select":
                    var entry = Host.Components<Toggle> ().FirstOrDefault (t => t.GetComponentsInChildren<Text> ().Any (x => x.text == rest));
                    EventSystem.current.SetSelectedGameObject (entry?.gameObject);
                    break;
                default:
                    var numbers = words.Skip (1).Select (float.Parse).ToArray ();
                    object value = numbers.Length > 1 ? new Vector2 (numbers[0], numbers[1]) : numbers.FirstOrDefault ();
                    if (words[0] == "Look") {
                        rig.yaw += numbers[0];
                        rig.pitch = Math.Clamp (rig.pitch - numbers[1], -80, 80);
                        rig.LateUpdate ();
                    }
                    var handlers = new object[] { player, inventoryUI, plotUI }
                        .Select (t => (t, m: t?.GetType ().GetMethod ("On" + words[0], new[] { typeof (InputAction.CallbackContext) })))
                        .Where (h => h.m != null).ToList ();
                    handlers.ForEach (h => h.m.Invoke (h.t, new object[] { new InputAction.CallbackContext (value) }));
                    if (handlers.Count == 0) {
                        return $"unknown line: {line}";
                    }
                    break;
            }
            Host.Step (frames);
            return Screen ();
        }

        /// <summary>What the screen shows: texts, health bar, switched-on entries, buttons, cursor and the characters.</summary>
        public string Screen () {
            var screen = new StringBuilder ($"[{Time.time:F2} s]\n");
            foreach (var text in Host.Components<Text> ().Where (t => !string.IsNullOrEmpty (t.text))) {
                var owner = text.transform.parent;
                screen.AppendLine ($"  {(owner.name == "Background" ? owner.parent.name : owner.name + "/" + text.name)}: {text.text}");
            }
            foreach (var bar in Host.Components<Slider> ()) {
                screen.AppendLine ($"  {bar.name} bar: {bar.value:F1}/{bar.maxValue:F1}");
            }
            var on = Host.Components<Toggle> ().Where (t => t.isOn).Select (t => t.GetComponentsInChildren<Text> ().FirstOrDefault ()?.text);
            screen.AppendLine ($"  on: {string.Join (", ", on)}; buttons: {string.Join (", ", Host.Buttons)}");
            screen.AppendLine ($"  cursor: {(Cursor.visible ? "visible" : "hidden")}, {Cursor.lockState}");
            foreach (var c in Host.Components<BasicController> ()) {
                var animator = c.GetComponent<Animator> ();
                var values = new[] { "InX", "InY", "Jump", "GroundDistance", "attackTime" }.Select (p => $"{p} {animator.GetFloat (p):F2}");
                screen.AppendLine ($"  {c.name} at {c.transform.position} heading {c.transform.rotation.eulerAngles.y:F0}: {string.Join (", ", values)}; Health {c.GetComponent<CharacterData> ().persistentData?.Rows[0]["Health"]}");
            }
            return screen.ToString ();
        }

        /// <summary>Builds the scene and its assets, as the engine would load them, and runs its first frame.</summary>
        public static Game Build () {
            Host.Clear ();
            var game = new Game ();
            var slash = new AnimationClip { name = "Slash" };

            var attack = ScriptableObject.CreateInstance<AttackManifest> ();
            attack.precomputedExpressions = new[] { new AttackManifest.ComputeExpression { name = "Damage", expression = "Attack * RAND" } };
            attack.assignments = new[] { new AttackManifest.Assignment ("Health") { expression = "Health - Damage * 10 / (10 + Defense)" } };
            Host.Register ("Attack Manifest", attack);

            var spark = Host.MakeAsset (new GameObject ("Spark"));
            var effects = ScriptableObject.CreateInstance<EffectManifest> ();
            effects.effects.Add (NewEffect (1, "Burn", Effect.UpdateType.Rate, "1", "3", "Health - 5", spark));
            effects.effects.Add (NewEffect (2, "Bleed", Effect.UpdateType.Constant, null, "1", "Health - 0.2", spark));
            Host.Register ("Effect Manifest", effects);

            var charms = ScriptableObject.CreateInstance<TalismanManifest> ();
            (charms.bas, charms.mod) = (3, 100);
            charms.talismans.Add (NewCharm (5, "Ember", Charm.Usage.Passive, Charm.CallTime.Normal, Charm.EffectiveTarget.Self, null, "Attack", "Attack + 5"));
            charms.talismans.Add (NewCharm (7, "Thorn", Charm.Usage.Conditional, Charm.CallTime.Normal, Charm.EffectiveTarget.Self, "Health < 50", "Defense", "Defense + 20"));
            charms.talismans.Add (NewCharm (87, "Sunder", Charm.Usage.Passive, Charm.CallTime.BeforeAttack, Charm.EffectiveTarget.Enemies, null, "Defense", "Defense - 5"));
            Host.Register ("Talisman Manifest", charms);

            var ember = Item<Talisman> (2, "Ember Charm", "A warm stone: +5 attack.", new Vector3 (0.2f, 0.1f, 0.2f));
            ember.talisman = charms.Get (5);
            var thorn = Item<Talisman> (3, "Thorn Charm", "Hardens when hurt.", new Vector3 (0.2f, 0.1f, 0.2f));
            thorn.talisman = charms.Get (7);
            var sword = Item<Weapon> (1, "Sword", "A plain blade with three slots.", new Vector3 (0.3f, 0.1f, 0.6f));
            (sword.attack, sword.effect, sword.attackActionOverride) = (60, effects.Get (2), new AnimationClip { name = "Sword Slash" });
            sword.positionOffset = new Vector3 (0, 0, 0.6f);
            sword.slots = new[] { new Weapon.Slot { talisman = ember }, new Weapon.Slot { talisman = thorn, interactAngle = 1 }, new Weapon.Slot { interactAngle = 2 } };
            var potion = Item<Item> (4, "Potion", "Smells of mint.", new Vector3 (0.1f, 0.2f, 0.1f));
            var items = ScriptableObject.CreateInstance<ItemManifest> ();
            items.items.AddRange (new Item[] { sword, ember, thorn, potion });
            Host.Register ("Item Manifest", items);

            var ground = new GameObject ("Ground").AddComponent<BoxCollider> ();
            (ground.center, ground.size) = (new Vector3 (0, -0.5f, 0), new Vector3 (60, 1, 60));
            var observer = new GameObject ("Main Observer") { tag = "Main Observer" }.AddComponent<CinemachineFreeLook> ();
            game.rig = new GameObject ("Main Camera") { tag = "MainCamera" }.AddComponent<EyeRig> ();
            game.rig.gameObject.AddComponent<Camera> ();
            game.rig.observer = observer;
            game.rig.transform.position = Vector3.up * 1.6f;
            new GameObject ("EventSystem").AddComponent<EventSystem> ();

            var canvas = new GameObject ("Canvas").transform;
            var inspection = Node ("Inspection", canvas);
            var inspectionLabel = Node ("Label", inspection.transform).AddComponent<Text> ();
            inspection.SetActive (false);

            var inventoryScreen = Node ("Inventory", canvas);
            inventoryScreen.SetActive (false);
            var ui = game.inventoryUI = inventoryScreen.AddComponent<InventoryUI> ();
            (ui.template, ui.root, ui.group) = (Entry (null).gameObject, Node ("Items", inventoryScreen.transform).transform, inventoryScreen.AddComponent<ToggleGroup> ());
            ui.handItem = Entry (inventoryScreen.transform, "Hand");
            ui.group.RegisterToggle (ui.handItem);
            (ui.label, ui.desription) = (Label ("Label", inventoryScreen), Label ("Description", inventoryScreen));
            Button (inventoryScreen, "Equip", ui.OnEquip);
            Button (inventoryScreen, "Drop", ui.OnDrop);

            var storeScreen = Node ("Store", canvas);
            storeScreen.SetActive (false);
            var store = game.storeUI = storeScreen.AddComponent<StoreUI> ();
            (store.template, store.root, store.group) = (Entry (null).gameObject, Node ("Goods", storeScreen.transform).transform, storeScreen.AddComponent<ToggleGroup> ());
            (store.label, store.desription, store.count, store.price) = (Label ("Label", storeScreen), Label ("Description", storeScreen), Label ("Count", storeScreen), Label ("Price", storeScreen));
            Button (storeScreen, "Buy", store.OnBuy);

            var poseUI = Node ("Poses", canvas).AddComponent<AttackPoseUI> ();
            var poseGroup = poseUI.gameObject.AddComponent<ToggleGroup> ();
            for (int i = 1; i <= 3; i++) {
                poseGroup.RegisterToggle (Entry<AttackPoseToggle> (poseUI.transform, $"Pose {i}"));
            }

            var plot = game.plotUI = Node ("Plot", canvas).AddComponent<PlotUIManager> ();
            plot.dialogueBase = Node ("Dialogue", plot.transform);
            (plot.speaker, plot.dialogue) = (Label ("Speaker", plot.dialogueBase), Label ("Line", plot.dialogueBase));

            var playerPrefab = Character<PlayerController> ("Player", slash);
            (playerPrefab.inspectionRange, playerPrefab.inspectionPanel, playerPrefab.inspectionLabel) = (3, inspection, inspectionLabel);
            (playerPrefab.inventoryUI, playerPrefab.storeUI) = (inventoryScreen, store);
            Host.Register ("Player", Host.MakeAsset (playerPrefab.gameObject));
            Host.Register ("Enemy", Host.MakeAsset (Character<BasicController> ("Enemy", slash).gameObject));

            var player = UnityEngine.Object.Instantiate (playerPrefab.gameObject).GetComponent<PlayerController> ();
            player.name = "Player";
            (ui.inventory, store.controller, poseUI.attackPoseManager) = (player.GetComponent<Inventory> (), player, player.GetComponent<AttackPoseManager> ());
            Button (storeScreen, "Close", player.CloseStore);

            var status = Node ("Status", canvas).AddComponent<StatusUI> ();
            (status.data, status.healthBar) = (player.GetComponent<CharacterData> (), Node ("Health", status.transform).AddComponent<Slider> ());
            status.deathInfo = Node ("Death", status.transform);
            Label ("Notice", status.deathInfo).text = "You died.";
            status.deathInfo.SetActive (false);

            game.merchant = Character<StoreNPCController> ("Merchant", slash);
            game.merchant.transform.position = new Vector3 (-2.5f, 0, 0);
            game.merchant.transform.rotation = Quaternion.Euler (0, 90, 0);
            game.merchant.salesCount = 3;
            game.merchant.storeAsset = ScriptableObject.CreateInstance<StoreAsset> ();
            game.merchant.storeAsset.goods.AddRange (new[] {
                new StoreAsset.Good { item = potion, count = 5, price = 300 },
                new StoreAsset.Good { item = ember, count = 1, price = 1500 },
                new StoreAsset.Good { item = sword, count = 1, price = 8000 }
            });
            var receiver = game.merchant.gameObject.AddComponent<SignalReceiver> ();
            var openStore = ScriptableObject.CreateInstance<SignalAsset> ();
            receiver.AddReaction (openStore, new UnityEvent ());
            receiver.GetReaction (openStore).AddListener (game.merchant.OpenStore);
            game.merchant.gameObject.AddComponent<PlayableDirector> ().playableAsset = Timeline (receiver, openStore);

            var factory = new GameObject ("Enemy Spawn").AddComponent<CharacterFactory> ();
            factory.type = "Enemy";
            factory.transform.position = new Vector3 (1.2f, 0, 0);
            factory.transform.rotation = Quaternion.Euler (0, 270, 0);

            UnityEngine.Object.Instantiate (sword.gameObject, new Vector3 (0, 0.05f, 2), Quaternion.identity).name = "Sword";
            UnityEngine.Object.Instantiate (ember.gameObject, new Vector3 (0, 0.05f, 1.2f), Quaternion.identity).name = "Ember Charm";
            Host.Step ();
            return game;
        }

        /// <summary>The merchant greets, the player replies: "shop" opens the store, "bye" leads past it to a farewell.</summary>
        static TimelineAsset Timeline (SignalReceiver receiver, SignalAsset openStore) {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset> ();
            var dialogue = ScriptableObject.CreateInstance<DialogueTrack> ();
            dialogue.clips.Add (Clip (Dialogue ("Merchant", false, ("Welcome, traveller. Care to trade?", "")), 0, 2));
            dialogue.clips.Add (Clip (Dialogue ("Player", true, ("Show me your wares.", "shop"), ("Farewell.", "bye")), 2, 2));
            dialogue.clips.Add (Clip (Dialogue ("Merchant", false, ("Safe travels.", "")), 7, 2));
            var control = ScriptableObject.CreateInstance<ControlMarkerTrack> ();
            var open = ScriptableObject.CreateInstance<EventMarkerAsset> ();
            (open.asset, open.receiver) = (openStore, new ExposedReference<SignalReceiver> { defaultValue = receiver });
            control.clips.Add (Clip (open, 5, 0.5));
            var jump = ScriptableObject.CreateInstance<JumpMarkerAsset> ();
            jump.targetMarker = "end";
            control.clips.Add (Clip (jump, 5.5, 0.5));
            timeline.tracks.AddRange (new TrackAsset[] { dialogue, control });
            foreach (var (id, time) in new[] { ("shop", 5.0), ("bye", 7.0), ("end", 10.0) }) {
                var marker = ScriptableObject.CreateInstance<PositionMarker> ();
                (marker.id, marker.time) = (id, time);
                timeline.markerTrack.markers.Add (marker);
            }
            return timeline;
        }

        static TimelineClip Clip (PlayableAsset asset, double start, double duration) => new TimelineClip { asset = asset, start = start, duration = duration };

        static DialogueAsset Dialogue (string speaker, bool isPlayer, params (string text, string jumpTo)[] lines) {
            var asset = ScriptableObject.CreateInstance<DialogueAsset> ();
            (asset.speaker, asset.isPlayer) = (speaker, isPlayer);
            asset.dialogues = lines.Select (l => new Dialogue { dialogueText = l.text, jumpTo = l.jumpTo }).ToArray ();
            return asset;
        }

        static Effect NewEffect (uint id, string name, Effect.UpdateType type, string interval, string duration, string health, GameObject particle) {
            var effect = ScriptableObject.CreateInstance<Effect> ();
            (effect.id, effect.name, effect.updateType, effect.interval, effect.duration, effect.particle) = (id, name, type, interval, duration, particle);
            effect.assignments = new[] { new Effect.Assignment { targetAttribute = "Health", expression = health } };
            return effect;
        }

        static Charm NewCharm (uint id, string label, Charm.Usage usage, Charm.CallTime callTime, Charm.EffectiveTarget target, string condition, string attribute, string expression) {
            var charm = ScriptableObject.CreateInstance<Charm> ();
            (charm.id, charm.label, charm.usage, charm.callTime, charm.effectiveTarget, charm.conditionExpression) = (id, label, usage, callTime, target, condition);
            charm.assignments = new[] { new Charm.Assignment { targetAttribute = attribute, expression = expression } };
            return charm;
        }

        /// <summary>An item prefab: a box with a rigidbody.</summary>
        static T Item<T> (uint id, string label, string description, Vector3 size) where T : Item {
            var go = new GameObject (label);
            go.AddComponent<Rigidbody> ();
            go.AddComponent<BoxCollider> ().size = size;
            var item = go.AddComponent<T> ();
            (item.id, item.label, item.description) = (id, label, description);
            Host.MakeAsset (go);
            return item;
        }

        /// <summary>A character standing on its feet, with a hand slot, a ragdoll root and three attack poses.</summary>
        static T Character<T> (string name, AnimationClip clip) where T : BasicController {
            var go = new GameObject (name);
            go.AddComponent<Animator> ().runtimeAnimatorController = new RuntimeAnimatorController ();
            go.AddComponent<Rigidbody> ();
            var body = go.AddComponent<BoxCollider> ();
            (body.center, body.size) = (new Vector3 (0, 0.9f, 0), new Vector3 (0.6f, 1.8f, 0.6f));
            go.AddComponent<Inventory> ();
            go.AddComponent<AttackPoseManager> ().poses.AddRange (new[] { "Slash", "Thrust", "Sweep" }.Select (n => new AttackPoseManager.ActionPose { name = n, clip = new AnimationClip { name = n } }));
            var hand = Node ("Hand", go.transform).transform;
            hand.localPosition = new Vector3 (0.2f, 1, 0.3f);
            var ragdoll = Node ("Ragdoll", go.transform);
            ragdoll.AddComponent<BoxCollider> ().size = new Vector3 (0.5f, 0.3f, 1.6f);
            ragdoll.AddComponent<Rigidbody> ();
            var controller = go.AddComponent<T> ();
            (controller.handSlot, controller.root, controller.controllerName) = (hand, ragdoll, name);
            // Updated after the controller, so the attacks that the controller starts wait for its Update.
            go.AddComponent<CharacterData> ();
            return controller;
        }

        static GameObject Node (string name, Transform parent) {
            var go = new GameObject (name);
            go.transform.SetParent (parent);
            return go;
        }

        static Text Label (string name, GameObject parent) => Node (name, parent.transform).AddComponent<Text> ();

        /// <summary>A toggle with its label at Background/Text; with no parent, a template asset.</summary>
        static T Entry<T> (Transform parent, string name = "Entry") where T : Toggle {
            var go = Node (name, parent);
            Label ("Text", Node ("Background", go.transform));
            var toggle = go.AddComponent<T> ();
            if (parent == null) {
                Host.MakeAsset (go);
            }
            return toggle;
        }

        static InventoryToggle Entry (Transform parent, string name = "Entry") => Entry<InventoryToggle> (parent, name);

        static void Button (GameObject screen, string label, Action press) {
            var button = Label (label, screen).gameObject.AddComponent<ScreenButton> ();
            (button.GetComponent<Text> ().text, button.press) = ($"[{label}]", press);
        }
    }

    /// <summary>A screen button: Click LABEL presses the visible one named LABEL.</summary>
    public class ScreenButton : MonoBehaviour {
        public Action press;
    }

    /// <summary>Keeps the main camera at the eyes of whoever the free-look camera follows, turned by Look.</summary>
    public class EyeRig : MonoBehaviour {
        public CinemachineFreeLook observer;
        public float yaw, pitch;

        public void LateUpdate () {
            if (observer.Follow) {
                transform.position = observer.Follow.position + Vector3.up * 1.6f;
            }
            transform.rotation = Quaternion.Euler (pitch, yaw, 0);
        }
    }
}
