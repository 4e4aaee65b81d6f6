/*
 * Mirrors AttackPoseManager's poses onto the child toggles every frame. The Nth toggle shows the
 * Nth pose name, toggles past the end of the pose list are blanked, and the toggle at UsingPose is
 * switched on.
 */
using System.Linq;
using Regret.Core.SkillManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI {
    public class AttackPoseUI : MonoBehaviour {
        public AttackPoseManager attackPoseManager;

        public AttackPoseToggle[] poses;

        void Start () {
            poses = transform.GetComponentsInChildren<AttackPoseToggle> ();
        }

        void Update () {
            int i = 0;

            foreach (var pose in poses) {
                pose.label.text = null;

                if (i < attackPoseManager.poses.Count) {
                    pose.label.text = attackPoseManager.poses[i].name;

                    if (attackPoseManager.UsingPose == i) {
                        pose.isOn = true;
                    }

                }

                i++;
            }
        }
    }

    public class AttackPoseToggle : Toggle {
        public Text label;

        /// <summary>
        /// Needs a child path Background/Text under the toggle, and the lookup fails without it.
        /// </summary>
        protected override void Start () {
            base.Start ();
            label = transform.Find ("Background").Find ("Text").GetComponent<Text> ();
        }
    }

}
