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
        /// Copies the filled cells of row number row of oth into the same row of ori, first adding any
        /// columns ori lacks with oth's column type, so both tables need that row. It then logs oth as XML.
        /// </summary>
        public static void MergeRow (this DataTable ori, DataTable oth, int row) {
            foreach (DataColumn column in oth.Columns) {
                if (!ori.Columns.Contains (column.ColumnName)) {
                    ori.Columns.Add (column.ColumnName, column.DataType);
                }

                if (!oth.Rows[row].IsNull (column)) {
                    ori.Rows[row][column.ColumnName] = oth.Rows[row][column];
                }
            }

            var writer = new StringWriter ();

            oth.WriteXml (writer);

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
