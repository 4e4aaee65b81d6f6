/*
 * Timeline track whose jump clips move playback to a named position marker. ControlMarkerTrack
 * builds a ControlMarkerTrackMixer over its clips and labels each jump clip with its target.
 * During play, the mixer checks every input on each frame. Any active JumpMarkerBehaviour input
 * makes it search the timeline's marker track for a PositionMarker with the target id and set the
 * director's time to that marker.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Plots.Markers {
    [TrackClipType (typeof (JumpMarkerAsset))]
    [TrackClipType (typeof (EventMarkerAsset))]
    [TrackColor (0.5f, 0f, 0.5f)]
    public class ControlMarkerTrack : TrackAsset {
        public override Playable CreateTrackMixer (PlayableGraph graph, GameObject go, int inputCount) {
            var mixer = ScriptPlayable<ControlMarkerTrackMixer>.Create (graph, inputCount);

            foreach (var clip in GetClips ()) {
                if (clip.asset is JumpMarkerAsset) {
                    // The editor label is the pointing-hand sign followed by the target marker id.
                    clip.displayName = $"☛{(clip.asset as JumpMarkerAsset).targetMarker}";
                }
            }

            return mixer;
        }
    }

    public class ControlMarkerTrackMixer : PlayableBehaviour {
        PlayableDirector director;

        public override void OnPlayableCreate (Playable playable) {
            // The graph's resolver is the PlayableDirector running this timeline, and it is needed
            // later to set the time.
            director = playable.GetGraph ().GetResolver () as PlayableDirector;
        }

        public override void OnGraphStart (Playable playable) { }

        public override void OnGraphStop (Playable playable) { }

        public override void ProcessFrame (Playable playable, FrameData info, object playerData) {
            if (!Application.isPlaying) {
                return;
            }

            var count = playable.GetInputCount ();

            for (int i = 0; i < count; i++) {
                var weight = playable.GetInputWeight (i);

                // Only clips under the playhead have a weight above zero, so only those clips can
                // jump.
                if (weight > 0) {
                    var input = playable.GetInput (i);

                    Debug.Log (input.GetPlayableType ());

                    if (input.GetPlayableType () == typeof (JumpMarkerBehaviour)) {
                        var jump_behaviour = ((ScriptPlayable<JumpMarkerBehaviour>) input).GetBehaviour ();

                        // A missing target returns -1 and is ignored.
                        double time_to = GetPositionMarker (jump_behaviour.targetMarker);

                        if (time_to >= 0) {
                            director.time = time_to;
                        }
                    }
                }
            }
        }

        public double GetPositionMarker (string id) {
            foreach (var marker in ((TimelineAsset) director.playableAsset).markerTrack?.GetMarkers () ?? new IMarker[0])
                if (marker is PositionMarker && ((PositionMarker) marker).id == id) {
                    return marker.time;
                }

            return -1;
        }
    }
}
