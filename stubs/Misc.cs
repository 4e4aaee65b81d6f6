/*
 * Stand-in for the rest of the game engine (UnityEngine) that src/ uses, which does not run here:
 * animator parameters, the camera, time, assets, logging, IMGUI buttons and attributes. No
 * rendering, animation playback, audio or editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>Parameters only; no playback, so no root motion.</summary>
    public class Animator : Behaviour {
        readonly Dictionary<string, float> floats = new Dictionary<string, float> ();

        public RuntimeAnimatorController runtimeAnimatorController;

        public Vector3 velocity => Vector3.zero;

        public Quaternion rootRotation => transform.rotation;

        public float GetFloat (string name) => floats.TryGetValue (name, out var value) ? value : 0;

        /// <summary>
        /// An unknown name is added as a new parameter in this stub, unlike Unity, which only logs
        /// a warning that the parameter does not exist.
        /// </summary>
        public void SetFloat (string name, float value) => floats[name] = value;
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip> ();

        /// <summary>
        /// The controller argument is ignored here, unlike Unity, which makes it the override's
        /// base controller.
        /// </summary>
        public AnimatorOverrideController (RuntimeAnimatorController controller) { }

        public AnimationClip this[string name] { get => clips.TryGetValue (name, out var clip) ? clip : null; set => clips[name] = value; }
    }

    public class AnimationClip : Object { }

    public class Texture2D : Object { }

    public class Camera : Behaviour {
        public static Camera main => Host.Components<Camera> ().FirstOrDefault (c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>A ray from the camera along its forward direction.</summary>
        public Ray ScreenPointToRay (Vector3 position) => new Ray (transform.position, transform.rotation * Vector3.forward);
    }

    public static class Screen {
        /// <summary>
        /// The size is fixed at 1280 by 720 here, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class Time {
        public static float time { get; internal set; }
        /// <summary>
        /// A fixed 0.02 each frame in this stub, unlike Unity, where the frame time varies.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Application {
        public static bool isPlaying => true;
    }

    public static class Resources {
        public static T Load<T> (string path) where T : Object => Engine.assets.TryGetValue (path, out var asset) ? asset as T : null;
    }

    public static class Debug {
        public static void Log (object message) => Console.Error.WriteLine (message ?? "Null");
    }

    public static class GUILayout {
        public static bool Button (string text) {
            Engine.drawn.Add (text);
            return Engine.clicks.Contains (text);
        }
    }

    [AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public RequireComponent (Type type) { }
    }

    public class HideInInspector : Attribute { }

    public class SerializeField : Attribute { }

    public class ExecuteAlways : Attribute { }

    public class CreateAssetMenuAttribute : Attribute {
        public string menuName;
    }

    public class TextAreaAttribute : Attribute {
        public TextAreaAttribute () { }

        public TextAreaAttribute (int minLines, int maxLines) { }
    }

    public class HeaderAttribute : Attribute {
        public HeaderAttribute (string header) { }
    }
}

namespace Unity.Collections {
    public class ReadOnlyAttribute : System.Attribute { }
}
