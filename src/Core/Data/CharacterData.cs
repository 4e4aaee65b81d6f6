/*
 * Keeps a character's stats in one-row DataTables and runs them through a per-frame cycle. Update
 * copies persistentData into a fresh frameData with scratch columns, applies effects and raises
 * OnUpdateEvent. Attacks and kills then modify frameData. LateUpdate checks health, starts death,
 * writes Health back and disposes frameData. Formulas are evaluated by setting the Expression of
 * the Result or ConditionResult column and reading row 0.
 */
using System.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Regret.Core.EffectManagement;
using Regret.Utility;
using System.Threading.Tasks;
using System.IO;
using System.Collections;

namespace Regret.Core.Data
{
    public class CharacterData : MonoBehaviour
    {
        // Persistent data
        public DataTable persistentData;
        public DataTable builtinData;
        
        // Calculating data
        public DataTable frameData;
        
        /// <summary>
        /// True from the end of Update until LateUpdate. WeaponAttack and Kill wait on it from a
        /// worker thread.
        /// </summary>
        volatile bool isInUpdateLoop = false;
        
        // State
        public bool isDying;
        public bool isDead;

        public List<Effect> effects;

        public delegate void EffectHandler(Effect effect);
        public event EffectHandler OnAddEffect;
        public event EffectHandler OnRemoveEffect;
        public delegate void UpdateHandler(DataTable data, DataTable builtin);
        public event UpdateHandler OnUpdateEvent;
        public event UpdateHandler OnBeforeAttackEvent;
        public event UpdateHandler OnAfterAttackEvent;
        public event UpdateHandler OnBeforeBeingAttackedEvent;
        public event UpdateHandler OnAfterBeingAttackedEvent;
        public event UpdateHandler OnDyingEvent;
        public event Action OnDeadEvent;
        public event Action OnRespawnEvent;

        /// <summary>
        /// Also returns null for a dead character, so attacks and talismans don't reach it.
        /// </summary>
        public static CharacterData Find(string repr)
        {
            var character = GameObject.Find(repr)?.GetComponent<CharacterData>();
            if (character && !character.isDead)
            {
                return character;
            }
            return null;
        }

        void Start()
        {
            persistentData = new DataTable("PersistentData");
            persistentData.Columns.Add("Health", typeof(float));
            persistentData.Columns.Add("Attack", typeof(float));
            persistentData.Columns.Add("Defense", typeof(float));
            persistentData.Columns.Add("Energy", typeof(float));
            // Health 100, Attack 10, Defense 10, Energy 100.
            persistentData.Rows.Add(100, 10, 10, 100);

            builtinData = new DataTable("BuiltinData");
            builtinData.Columns.Add("Attacker", typeof(string));
            builtinData.Columns.Add("Target", typeof(string));
            builtinData.Columns.Add("Money", typeof(long));
            builtinData.Rows.Add();
            builtinData.Rows[0]["Money"] = 10000;
            
            effects = new List<Effect>();
        }

        void Update()
        {
            // Rebuilt every frame, so changes to frameData last only until LateUpdate, except
            // Health, which is copied back.
            frameData = persistentData.Copy();
            frameData.TableName = gameObject.name + ".FrameData";
            
            // RAND is a per-frame factor in [0.9, 1.1] that expressions can read. Result and
            // ConditionResult are scratch columns whose Expression is swapped for each formula.
            frameData.Columns.Add("RAND", typeof(float));
            frameData.Rows[0]["RAND"] = Random.Range(0.9f, 1.1f);
            frameData.Columns.Add("Result", typeof(float));
            frameData.Columns.Add("ConditionResult", typeof(bool));
            
            // Effects run first, so weapon talismans see effect-adjusted values.
            UpdateEffect();
            OnUpdateEvent?.Invoke(frameData, builtinData);

            isInUpdateLoop = true;
        }

        /// <summary>
        /// Records the attacker and runs the weapon's before-hook. It then merges the attacker's
        /// temp values into frameData and applies the manifest assignments, then runs the
        /// after-hook.
        /// </summary>
        public void GotWeaponAttack(string attacker, DataTable tempData)
        {
            if (isDead) return;

            builtinData.Rows[0]["Attacker"] = attacker;
            
            OnBeforeBeingAttackedEvent?.Invoke(frameData, builtinData);
            frameData.MergeRow(tempData, 0);
            AttackManifest.instance.UpdateData(frameData);
            OnAfterBeingAttackedEvent?.Invoke(frameData, builtinData);
            
            StringWriter stringWriter = new StringWriter();
            frameData.WriteXml(stringWriter);
            persistentData.WriteXml(stringWriter);
            Debug.Log(stringWriter.ToString());
        }

        /// <summary>
        /// Waits until frameData is ready, then computes temp values from this character's row and
        /// sends them to the Target. A missing or dead target is skipped, but both events still
        /// fire.
        /// </summary>
        public async Task WeaponAttack()
        {
            if (isDead) return;
            
            await Task.Run(() => { while (!isInUpdateLoop); });
            
            OnBeforeAttackEvent?.Invoke(frameData, builtinData);
            var tempData = AttackManifest.instance.CalcTempData(frameData);
            Find(builtinData.Rows[0]["Target"] as string)?.GotWeaponAttack(this.name, tempData);
            OnAfterAttackEvent?.Invoke(frameData, builtinData);
        }

        /// <summary>
        /// Zeroing Health this frame lets LateUpdate start death as it would after a lethal hit.
        /// </summary>
        public async Task Kill()
        {
            if (isDead) return;
            
            await Task.Run(() => { while (!isInUpdateLoop); });
            
            frameData.Rows[0]["Health"] = 0;
        }

        public void ResolveTarget(string target)
        {
            builtinData.Rows[0]["Target"] = target;
        }

        void LateUpdate()
        {
            isInUpdateLoop = false;
            
            // OnDyingEvent handlers can raise Health; isDying stays true only if Health is still 0
            // or below afterwards.
            if ((float)frameData.Rows[0]["Health"] <= 0)
            {
                isDying = OnDying();
            }

            if (isDying)
            {
                StartCoroutine(Die());
            }
            
            persistentData.Rows[0]["Health"] = frameData.Rows[0]["Health"];
            
            frameData.Dispose();
        }

        bool OnDying()
        {
            if (isDead) { return false; }

            OnDyingEvent?.Invoke(frameData, builtinData);

            return (float)frameData.Rows[0]["Health"] <= 0;
        }

        /// <summary>
        /// isDead is set before anything else, so later frames, where Health stays 0, neither start
        /// death again nor accept attacks.
        /// </summary>
        IEnumerator Die()
        {
            if (isDead) { yield break; }
            
            isDead = true;
            isDying = false;
            Debug.Log($"{this.name} is killed by {builtinData.Rows[0]["Attacker"]}");
            
            OnDeadEvent?.Invoke();
            
            yield return new WaitForSeconds(10);
            
            Respawn();
        }

        void Revive()
        {
            
        }

        /// <summary>
        /// The new character takes the name, and this object is renamed so lookups by that name
        /// stop matching it.
        /// </summary>
        void Respawn()
        {
            CharacterFactory.Build(name);
            name += "[Dead]";
            OnRespawnEvent?.Invoke();
        }

        /// <summary>
        /// Removals are collected first because the list can't change while it is enumerated.
        /// </summary>
        public void UpdateEffect()
        {
            Queue<Effect> queuedRemovedEffect = new Queue<Effect>();
            foreach (var e in effects)
            {
                e.UpdateData(frameData);
            }
            foreach (var e in effects)
            {
                if (!e.CheckState(frameData))
                {
                    queuedRemovedEffect.Enqueue(e);
                }
            }
            while (queuedRemovedEffect.Count > 0)
            {
                Effect removedEffect;
                effects.Remove(removedEffect = queuedRemovedEffect.Dequeue());
                OnRemoveEffect?.Invoke(removedEffect);
            }
        }
        
        /// <summary>
        /// Each character gets its own copy, so timers aren't shared; OnEnable on the copy sets
        /// startTime. Unknown ids do nothing.
        /// </summary>
        public void AddEffect(uint id)
        {
            Effect effect;
            if (effect = EffectManifest.instance.Get(id))
            {
                effects.Add(effect = Instantiate(effect));
                OnAddEffect?.Invoke(effect);
            }
        }
    }
}
