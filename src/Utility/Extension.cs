/*
 * Helpers for the DataTable stat sheets that characters use: one builds an empty table with the
 * standard stat columns, and one merges a single row of another table into an existing table.
 */
using System;
using System.Data;
using System.IO;
using UnityEngine;

namespace Regret.Utility {
    public static class Extension {
        /// <summary>
        /// Copies the filled cells of row number row of other into the same row of table, first adding any
        /// columns table lacks with other's column type, so both tables need that row. It then logs other as XML.
        /// </summary>
        public static void MergeRow (this DataTable table, DataTable other, int row) {
            foreach (DataColumn column in other.Columns) {
                if (!table.Columns.Contains (column.ColumnName)) {
                    table.Columns.Add (column.ColumnName, column.DataType);
                }

                if (!other.Rows[row].IsNull (column)) {
                    table.Rows[row][column.ColumnName] = other.Rows[row][column];
                }
            }

            var writer = new StringWriter ();

            other.WriteXml (writer);

            Debug.Log (writer);
        }

        public static DataTable GetBasicTable (string name) {
            var data = new DataTable (name);

            data.Columns.Add ("Health", typeof (float));
            data.Columns.Add ("Energy", typeof (float));

            data.Columns.Add ("Attack", typeof (float));
            data.Columns.Add ("Defense", typeof (float));

            data.Columns.Add ("RAND", typeof (float));
            data.Columns.Add ("Result", typeof (float));
            data.Columns.Add ("ConditionResult", typeof (bool));

            return data;
        }
    }

}
