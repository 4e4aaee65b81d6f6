/*
 * Weapon or accessory modifier asset, applied through DataTable expressions. Non-Initiative
 * talismans act only at their own callTime, and Conditional ones also need conditionExpression to
 * be true. Precomputed values are evaluated on the caller's row into tempData and merged into the
 * resolved target's row. The assignments then run on that row.
 */
using System;
using System.Data;
using Regret.Utility;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Talisman")]
    public class Talisman : ScriptableObject
    {
        public uint id;
        public string label;
        [TextArea]
        public string description;

        public enum Usage { Initiative, Passive, Conditional, OnUse }
        public Usage usage;
        
        [Flags]
        public enum Slot { Weapon = 1, Accessory = 2 }
        public Slot availableSlot;
        
        [TextArea]
        public string conditionExpression;

        public enum CallTime { Normal, BeforeAttack, AfterAttack, BeforeBeingAttacked, AfterBeingAttacked, OnAdd }
        public CallTime callTime;
        
        public enum EffectiveTarget { Self, Allies, Enemies }
        public EffectiveTarget effectiveTarget;

        [Serializable]
        public struct Assignment
        {
            public string targetAttribute;
            public string expression;
        }

        [Serializable]
        public struct ComputeExpression
        {
            public string name;
            public string expression;
        }

        public ComputeExpression[] precomputedExpressions = new ComputeExpression[9];
        public Assignment[] assignments = new Assignment[9];

        /// <summary>
        /// Stops before any merge when the call time or condition rejects the talisman, or when no
        /// target row is found.
        /// </summary>
        public void UpdateData(DataTable data, DataTable builtin, DataTable tempData, CallTime callTime)
        {
            if (!CalcTempData(data, tempData, callTime)) { return; }
            
            DataTable targetData = ResolveTarget(data, builtin, callTime);
            if (targetData == null) { return; }
            targetData.MergeRow(tempData, 0);
            
            UpdateData(targetData, callTime);
        }

        bool CalcTempData(DataTable data, DataTable tempData, CallTime callTime)
        {
            // Initiative talismans pass at every call time.
            if (usage != Usage.Initiative && callTime != this.callTime)
            {
                return false;
            }

            if (usage == Usage.Conditional)
            {
                data.Columns["ConditionResult"].Expression = conditionExpression;
                Debug.Log(data.Rows[0]["ConditionResult"]);
                if (!(bool)data.Rows[0]["ConditionResult"])
                {
                    return false;
                }
            }
            
            foreach (var e in precomputedExpressions)
            {
                if (string.IsNullOrEmpty(e.name)) continue;
                if (!tempData.Columns.Contains(e.name))
                {
                    tempData.Columns.Add(e.name, typeof(float));
                }
                data.Columns["Result"].Expression = e.expression;
                tempData.Rows[0][e.name] = (float)data.Rows[0]["Result"];
            }

            return true;
        }

        /// <summary>
        /// Self uses the caller's row. For Enemies, Initiative or attack-phase calls go to the
        /// Target, and being-attacked calls go back to the Attacker. Allies, and Enemies at Normal
        /// or OnAdd, get null and are skipped.
        /// </summary>
        DataTable ResolveTarget(DataTable data, DataTable builtin, CallTime callTime)
        {
            if (effectiveTarget == EffectiveTarget.Self)
            {
                return data;
            }

            if (effectiveTarget == EffectiveTarget.Enemies)
            {
                if (usage == Usage.Initiative)
                {
                    return Core.Data.CharacterData.Find(builtin.Rows[0]["Target"] as string)?.frameData;
                }

                if (callTime == CallTime.BeforeAttack || callTime == CallTime.AfterAttack)
                {
                    return Core.Data.CharacterData.Find(builtin.Rows[0]["Target"] as string)?.frameData;
                }
                
                if (callTime == CallTime.BeforeBeingAttacked || callTime == CallTime.AfterBeingAttacked)
                {
                    return Core.Data.CharacterData.Find((string)builtin.Rows[0]["Attacker"])?.frameData;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Checks call time and condition again, now against the target row, so a Conditional
        /// talisman's condition must hold on both rows.
        /// </summary>
        void UpdateData(DataTable data, CallTime callTime)
        {
            if (usage != Usage.Initiative && callTime != this.callTime)
            {
                return;
            }
            
            data.Columns["ConditionResult"].Expression = conditionExpression;
            if (usage == Usage.Conditional && !(bool)data.Rows[0]["ConditionResult"])
            {
                return;
            }
            
            foreach (var a in assignments)
            {
                if (string.IsNullOrEmpty(a.targetAttribute)) continue;
                
                data.Columns["Result"].Expression = a.expression;
                data.Rows[0][a.targetAttribute] = (float)data.Rows[0]["Result"];
            }
        }
    }
}
