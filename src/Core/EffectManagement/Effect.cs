/*
 * Timed status-effect asset. CharacterData keeps one instance per character and each frame calls
 * UpdateData, then CheckState. interval and duration are expression strings evaluated through the
 * Result column. Constant effects apply every frame; Rate effects apply at most once per interval
 * seconds.
 */
using System;
using System.Data;
using UnityEngine;
using UnityEngine.Playables;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Effect")]
    public class Effect : ScriptableObject
    {
        public uint id;
        public GameObject particle;
        public UpdateType updateType;
        public string interval;
        public string duration;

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
        
        [Serializable]
        public enum UpdateType
        {
            Constant,
            Rate
        }

        public ComputeExpression[] precomputedExpressions = new ComputeExpression[9];
        public Assignment[] assignments = new Assignment[9];
        
        /// <summary>
        /// startTime is set in OnEnable, which runs when CharacterData instantiates the copy.
        /// </summary>
        float lastTime;
        float startTime;

        void OnEnable()
        {
            startTime = Time.time;
        }

        /// <summary>
        /// Keeps the effect while the elapsed time is at most duration; with "5" it lasts 5
        /// seconds.
        /// </summary>
        public bool CheckState(DataTable data)
        {
            data.Columns["Result"].Expression = duration;
            return Time.time - startTime <= (float)data.Rows[0]["Result"];
        }

        public void UpdateData(DataTable data)
        {
            data.Columns["Result"].Expression = interval;
            // With interval "1", a Rate effect that applied at 3.0 s next applies at 4.0 s or
            // later.
            if (updateType == UpdateType.Rate && Time.time - lastTime < (float)data.Rows[0]["Result"])
            {
                return;
            }
            
            data.Columns["Result"].Expression = duration;
            lastTime = Time.time;
            CalcTempData(data);
            _UpdateData(data);
        }

        /// <summary>
        /// Precomputed values become columns on the frame row itself, so the assignments can read
        /// them by name.
        /// </summary>
        void CalcTempData(DataTable data)
        {
            foreach (var e in precomputedExpressions)
            {
                if (string.IsNullOrEmpty(e.name)) continue;
                if (!data.Columns.Contains(e.name))
                {
                    data.Columns.Add(e.name, typeof(float));
                }
                data.Columns["Result"].Expression = e.expression;
                data.Rows[0][e.name] = (float)data.Rows[0]["Result"];
            }
        }

        void _UpdateData(DataTable data)
        {
            foreach (var a in assignments)
            {
                if (string.IsNullOrEmpty(a.targetAttribute)) continue;
                
                data.Columns["Result"].Expression = a.expression;
                data.Rows[0][a.targetAttribute] = (float)data.Rows[0]["Result"];
            }
        }
    }
}
