/*
 * Timeline clips that show dialogue and branch playback. Each DialogueAsset clip creates a
 * DialogueBehaviour that carries the clip's speaker, lines and player flag. While the clip plays,
 * each frame passes these to PlotUIManager.instance.SetDialogue, which draws them and returns the
 * index of the chosen line. When the clip ends, the chosen line's jumpTo id is looked up among the
 * timeline's PositionMarkers, and the director time moves there. DialogueTrack only relabels its
 * clips for the editor before it builds the default mixer.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Plots {
    [System.Serializable]
    public class DialogueAsset : PlayableAsset, ITimelineClipAsset {
        public string speaker;
        public Dialogue[] dialogues;

        public bool isPlayer;

        public ClipCaps clipCaps {
            get { return ClipCaps.None; }
        }

        /// <summary>
        /// Copies the inspector fields into the template before the playable is created from it, so
        /// a new playable starts from the clip's current values.
        /// </summary>
        public override Playable CreatePlayable (PlayableGraph graph, GameObject go) {
            template.speaker = speaker;
            template.dialogues = dialogues;
            template.isPlayer = isPlayer;
            return ScriptPlayable<DialogueBehaviour>.Create (graph, template, 0);
        }

        DialogueBehaviour template = new DialogueBehaviour ();
    }

    public class DialogueBehaviour : PlayableBehaviour {
        public string speaker;
        public Dialogue[] dialogues;

        public bool isPlayer;

        public PlayableDirector director;

        /// <summary>
        /// Set when the clip starts playing, so a pause that comes without an earlier play does not
        /// trigger a jump.
        /// </summary>
        bool hasPlayed;
        int selectedDialogue;
        public override void OnPlayableCreate (Playable playable) {
            director = playable.GetGraph ().GetResolver () as PlayableDirector;
        }

        public override void OnGraphStart (Playable playable) { }

        public override void OnGraphStop (Playable playable) { }

        public override void OnBehaviourPlay (Playable playable, FrameData info) {
            hasPlayed = true;
        }

        public override void OnBehaviourPause (Playable playable, FrameData info) {
            if (!Application.isPlaying || !hasPlayed) {
                return;
            }

            hasPlayed = false;

            double time_to = GetPositionMarker (dialogues[selectedDialogue].jumpTo);

            // A result of -1 means no marker has that id, so playback just continues past the
            // clip.
            if (time_to >= 0) {
                director.time = time_to;
            }
        }

        public override void PrepareFrame (Playable playable, FrameData info) {
            if (!Application.isPlaying) {
                return;
            }

            selectedDialogue = PlotUIManager.instance.SetDialogue (speaker, dialogues, isPlayer);
        }

        /// <summary>
        /// Returns the time of the first PositionMarker on the timeline's marker track whose id
        /// matches, or -1 if none matches.
        /// </summary>
        public double GetPositionMarker (string id) {
            foreach (var marker in ((TimelineAsset) director.playableAsset).markerTrack?.GetMarkers () ?? new IMarker[0])
                if (marker is Markers.PositionMarker && ((Markers.PositionMarker) marker).id == id) {
                    return marker.time;
                }

            return -1;
        }
    }

    [TrackClipType (typeof (DialogueAsset)), TrackColor (0.1f, 0.1f, 0.6f)]
    public class DialogueTrack : TrackAsset {
        public override Playable CreateTrackMixer (PlayableGraph graph, GameObject go, int inputCount) {
            foreach (var clip in GetClips ()) {
                if (clip.asset is DialogueAsset) {
                    var dialogue_asset = clip.asset as DialogueAsset;
                    // Editor label such as Guard(3):Halt!, made of the speaker, the line count and
                    // then the first line, or nothing after the colon if there are no lines.
                    clip.displayName = $"{dialogue_asset.speaker}({dialogue_asset.dialogues.Length}):{(dialogue_asset.dialogues.Length > 0 ? dialogue_asset.dialogues[0].dialogueText : "")}";
                }
            }

            return base.CreateTrackMixer (graph, go, inputCount);
        }
    }
}
