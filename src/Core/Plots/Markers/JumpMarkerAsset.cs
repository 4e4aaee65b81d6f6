/*
 * Timeline clip asset that builds a JumpMarkerBehaviour playable carrying the id of the marker to
 * jump to.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Plots.Markers {
	public class JumpMarkerAsset : PlayableAsset, ITimelineClipAsset {
		public string targetMarker = "[Enter Id]";

		public ClipCaps clipCaps => ClipCaps.Blending;
		public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
			// The template belongs to this asset and is copied into each new playable.
			template.targetMarker = targetMarker;
			return ScriptPlayable<JumpMarkerBehaviour>.Create(graph, template);
		}

		private JumpMarkerBehaviour template = new JumpMarkerBehaviour();

		/// <summary>
		/// New clips default to three seconds.
		/// </summary>
		public override double duration => 3;
	}
}
