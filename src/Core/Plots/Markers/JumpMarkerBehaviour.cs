using UnityEngine.Playables;

namespace Regret.Core.Plots.Markers {
	public class JumpMarkerBehaviour : PlayableBehaviour {
		public string targetMarker;
	}
}
