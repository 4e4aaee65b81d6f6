/*
 * Static class exposing WriteVar, which takes a variable name and any value.
 */
using UnityEngine;

namespace Regret.Core.Plots {
    public static class PlotManager {
        public static void WriteVar (string name, object value) { }
    }

}
