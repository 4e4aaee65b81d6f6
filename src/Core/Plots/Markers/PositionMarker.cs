/*
 * Timeline marker with a string id that jumps search for by id.
 */
using UnityEngine.Timeline;

namespace Regret.Core.Plots.Markers {
    [CustomStyle ("PositionMarker")]
    public class PositionMarker : Marker {
        public string id;
    }
}
