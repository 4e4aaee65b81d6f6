/*
 * Timeline clip asset that, when its playable is built, creates an EventMarkerBehaviour and hands
 * it the signal asset and the receiver resolved from the exposed reference through the graph's
 * resolver.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Plots.Markers {
	[Serializable]
	public class EventMarkerAsset : PlayableAsset, ITimelineClipAsset {
		public SignalAsset asset;
		public ExposedReference<SignalReceiver> receiver;

		public ClipCaps clipCaps => ClipCaps.Blending;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
			var spb = ScriptPlayable<EventMarkerBehaviour>.Create(graph);
			EventMarkerBehaviour b = spb.GetBehaviour();
			b.asset = asset;
			b.receiver = receiver.Resolve(graph.GetResolver());
			return spb;
		}
	}
}
