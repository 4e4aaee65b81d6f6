/*
 * Asset holding the global attack formulas. CalcTempData runs on the attacker's frame row and
 * collects named values into a one-row TEMP table. Once the defender has merged that table into
 * its own row, UpdateData runs the assignments, each writing an expression's result into a column.
 */
using System;
using System.Data;
using System.Linq;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Attack Manifest")]
    public class AttackManifest : ScriptableObject
    {
        public static AttackManifest instance {
            get => Resources.Load<AttackManifest>("Attack Manifest");
        }

        [Serializable]
        public struct Assignment
        {
            [Unity.Collections.ReadOnly]
            public string targetAttribute;
            
            public string expression;

            public Assignment(string targetAttribute)
            {
                this.targetAttribute = targetAttribute;
                expression = "";
            }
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
        /// Each expression is evaluated through data's Result column and stored as a float in a
        /// TEMP column of the same name. Empty names are skipped, and a repeated name overwrites
        /// the earlier value.
        /// </summary>
        public DataTable CalcTempData(DataTable data)
        {
            DataTable tempData = new DataTable("TEMP");
            tempData.Rows.Add();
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

            return tempData;
        }

        /// <summary>
        /// Runs in array order, so a later assignment sees columns written by earlier ones; each
        /// target column must already exist.
        /// </summary>
        public void UpdateData(DataTable data)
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
