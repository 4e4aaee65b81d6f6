using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Plots.Markers {
	public class EventMarkerBehaviour : PlayableBehaviour {
		public SignalAsset asset;
		public SignalReceiver receiver;

		public override void OnBehaviourPlay(Playable playable, FrameData info) {
			receiver.GetReaction(asset).Invoke();
		}
	}
}
