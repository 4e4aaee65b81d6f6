/*
 * Stand-in for the game engine's UI, event system, input system and camera rig packages, which do
 * not run here: plain state, with nothing drawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI {
    public class Text : MonoBehaviour {
        public string text;
    }

    public class Slider : MonoBehaviour {
        public float value, maxValue;
    }

    public class Toggle : MonoBehaviour {
        [SerializeField]
        bool m_IsOn;

        public ToggleGroup group;

        /// <summary>Switching on a toggle in a group switches the group's other toggles off.</summary>
        public bool isOn {
            get => m_IsOn;
            set {
                m_IsOn = value;
                if (value && group) {
                    group.SwitchOthersOff (this);
                }
            }
        }

        protected virtual void Awake () { }

        protected virtual void Start () { }
    }

    public class ToggleGroup : MonoBehaviour {
        readonly List<Toggle> toggles = new List<Toggle> ();

        public void RegisterToggle (Toggle toggle) {
            toggles.Add (toggle);
            toggle.group = this;
        }

        internal void SwitchOthersOff (Toggle on) => toggles.FindAll (t => t != on).ForEach (t => t.isOn = false);
    }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : MonoBehaviour {
        public static EventSystem current;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject (GameObject selected) => currentSelectedGameObject = selected;

        void OnEnable () => current = this;
    }
}

namespace UnityEngine.InputSystem {
    public class InputAction {
        public struct CallbackContext {
            readonly object value;

            /// <summary>The host's side: a context carrying the value that the host delivers.</summary>
            public CallbackContext (object value) => this.value = value;

            public T ReadValue<T> () where T : struct => (T) value;
        }
    }
}

namespace Cinemachine {
    public class CinemachineFreeLook : MonoBehaviour {
        public Transform Follow, LookAt;
    }
}
