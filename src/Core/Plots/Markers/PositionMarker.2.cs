using UnityEngine.Timeline;

namespace Regret.Core.Plots.Markers {
	public class PositionMarker : Marker {
		public string id;
	}
}
