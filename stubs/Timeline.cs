/*
 * Stand-in for the game engine's Playables and Timeline packages, which do not run here. A
 * director builds one playable per clip and one mixer per track when it plays, and each frame
 * weights, plays, pauses and prepares the clips under its time before the mixer processes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine {
    public interface IExposedPropertyTable { }

    public struct ExposedReference<T> where T : Object {
        public T defaultValue;

        /// <summary>
        /// The resolver is ignored and the default value always returned, unlike Unity, which first
        /// looks the reference up in the resolver.
        /// </summary>
        public T Resolve (IExposedPropertyTable resolver) => defaultValue;
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction ();

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction> ();

        public void AddListener (UnityAction call) => listeners.Add (call);

        public void Invoke () => listeners.ForEach (l => l ());
    }
}

namespace UnityEngine.Playables {
    public struct FrameData { }

    public struct PlayableGraph {
        internal PlayableDirector director;

        public IExposedPropertyTable GetResolver () => director;
    }

    public class PlayableBehaviour {
        public virtual void OnPlayableCreate (Playable playable) { }
        public virtual void OnGraphStart (Playable playable) { }
        public virtual void OnGraphStop (Playable playable) { }
        public virtual void OnBehaviourPlay (Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause (Playable playable, FrameData info) { }
        public virtual void PrepareFrame (Playable playable, FrameData info) { }
        public virtual void ProcessFrame (Playable playable, FrameData info, object playerData) { }
    }

    public class Playable {
        internal PlayableGraph graph;
        internal PlayableBehaviour behaviour;
        internal List<Playable> inputs = new List<Playable> ();
        internal List<float> weights = new List<float> ();

        public PlayableGraph GetGraph () => graph;
        public int GetInputCount () => inputs.Count;
        public Playable GetInput (int index) => inputs[index];
        public float GetInputWeight (int index) => weights[index];
        public Type GetPlayableType () => behaviour.GetType ();
    }

    public class ScriptPlayable<T> : Playable where T : PlayableBehaviour, new () {
        public T GetBehaviour () => (T) behaviour;

        public static ScriptPlayable<T> Create (PlayableGraph graph, int inputCount = 0) => Create (graph, null, inputCount);

        /// <summary>The behaviour is a copy of the template's serialized fields, as the engine clones it.</summary>
        public static ScriptPlayable<T> Create (PlayableGraph graph, T template, int inputCount = 0) {
            var playable = new ScriptPlayable<T> { graph = graph, behaviour = new T () };
            if (template != null) {
                Engine.CopyFields (template, playable.behaviour, null);
            }
            playable.inputs.AddRange (new Playable[inputCount]);
            playable.weights.AddRange (new float[inputCount]);
            playable.behaviour.OnPlayableCreate (playable);
            return playable;
        }
    }

    public abstract class PlayableAsset : ScriptableObject {
        public abstract Playable CreatePlayable (PlayableGraph graph, GameObject owner);

        public virtual double duration => double.PositiveInfinity;
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable {
        internal static readonly List<PlayableDirector> playing = new List<PlayableDirector> ();

        public PlayableAsset playableAsset;
        public double time;

        List<(List<Timeline.TimelineClip> clips, Playable mixer)> tracks;
        double end;

        public void Play () {
            if (tracks != null) {
                return;
            }
            var timeline = (Timeline.TimelineAsset) playableAsset;
            var graph = new PlayableGraph { director = this };
            // Markers only stretch the end time here; none is emitted as a notification, unlike
            // Unity's signal emitters.
            end = timeline.markerTrack.GetMarkers ().Select (m => m.time).DefaultIfEmpty ().Max ();
            tracks = timeline.tracks.Select (track => {
                var clips = track.GetClips ().ToList ();
                var inputs = clips.Select (c => c.asset.CreatePlayable (graph, gameObject)).ToList ();
                var mixer = track.CreateTrackMixer (graph, gameObject, clips.Count);
                (mixer.inputs, mixer.weights) = (inputs, inputs.Select (_ => 0f).ToList ());
                end = clips.Select (c => c.start + c.duration).Append (end).Max ();
                return (clips, mixer);
            }).ToList ();
            time = 0;
            // No behaviour gets OnGraphStart in this stub, unlike Unity, which calls it when the
            // graph starts playing.
            playing.Add (this);
        }

        internal void Evaluate () {
            double now = time += Time.deltaTime;
            if (now > end) {
                // Clips still playing get no OnBehaviourPause and no behaviour gets OnGraphStop
                // here, unlike Unity, which calls both when the graph stops.
                tracks = null;
                playing.Remove (this);
                return;
            }
            foreach (var (clips, mixer) in tracks) {
                for (int i = 0; i < clips.Count; i++) {
                    // Weights are only ever 0 or 1 in this stub, unlike Unity, whose clip ease and
                    // blend curves give weights in between.
                    float weight = clips[i].start <= now && now < clips[i].start + clips[i].duration ? 1 : 0;
                    if (weight > mixer.weights[i]) {
                        mixer.inputs[i].behaviour.OnBehaviourPlay (mixer.inputs[i], default);
                    } else if (weight < mixer.weights[i]) {
                        mixer.inputs[i].behaviour.OnBehaviourPause (mixer.inputs[i], default);
                    }
                    mixer.weights[i] = weight;
                }
                for (int i = 0; i < clips.Count; i++) {
                    if (mixer.weights[i] > 0) {
                        mixer.inputs[i].behaviour.PrepareFrame (mixer.inputs[i], default);
                    }
                }
                // The player data is always null, and the mixer gets no OnBehaviourPlay or
                // PrepareFrame, unlike Unity, which passes the track's bound object and runs the
                // mixer's full lifecycle.
                mixer.behaviour.ProcessFrame (mixer, default, null);
            }
        }
    }
}

namespace UnityEngine.Timeline {
    public interface ITimelineClipAsset {
        ClipCaps clipCaps { get; }
    }

    [Flags]
    public enum ClipCaps { None = 0, Blending = 1 }

    public interface IMarker {
        double time { get; }
    }

    public class Marker : ScriptableObject, IMarker {
        public double time { get; set; }
    }

    public class TimelineClip {
        double? setDuration;

        public PlayableAsset asset;
        public double start;
        public string displayName;

        /// <summary>The asset's duration unless one is set.</summary>
        public double duration { get => setDuration ?? asset.duration; set => setDuration = value; }
    }

    public class TrackAsset : PlayableAsset {
        public List<TimelineClip> clips = new List<TimelineClip> ();
        public List<IMarker> markers = new List<IMarker> ();

        public IEnumerable<TimelineClip> GetClips () => clips;

        public IEnumerable<IMarker> GetMarkers () => markers;

        /// <summary>A plain mixer with one input for each clip.</summary>
        public virtual Playable CreateTrackMixer (PlayableGraph graph, GameObject go, int inputCount) => ScriptPlayable<PlayableBehaviour>.Create (graph, inputCount);

        public override Playable CreatePlayable (PlayableGraph graph, GameObject owner) => null;
    }

    public class TimelineAsset : PlayableAsset {
        public List<TrackAsset> tracks = new List<TrackAsset> ();
        public TrackAsset markerTrack = new TrackAsset ();

        public override Playable CreatePlayable (PlayableGraph graph, GameObject owner) => null;
    }

    public class SignalAsset : ScriptableObject { }

    public class SignalReceiver : MonoBehaviour {
        readonly Dictionary<SignalAsset, UnityEvent> reactions = new Dictionary<SignalAsset, UnityEvent> ();

        public void AddReaction (SignalAsset asset, UnityEvent reaction) => reactions[asset] = reaction;

        public UnityEvent GetReaction (SignalAsset key) => reactions.TryGetValue (key, out var reaction) ? reaction : null;
    }

    [AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute {
        public TrackClipTypeAttribute (Type clipClass) { }
    }

    public class TrackColorAttribute : Attribute {
        public TrackColorAttribute (float r, float g, float b) { }
    }

    public class CustomStyleAttribute : Attribute {
        public CustomStyleAttribute (string styleName) { }
    }
}
