/*
 * Holds the attack poses and the index of the active one, and swaps the active pose's clip into an
 * Animator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.SkillManagement {
    public class AttackPoseManager : MonoBehaviour {
        public List<ActionPose> poses;

        [SerializeField]
        int usingPose;

        public int UsingPose {
            get => usingPose;
            // An index at or beyond the pose count is ignored, and the current pose is kept.
            set {
                if (value < poses.Count) {
                    usingPose = value;
                }
            }
        }

        void Start () { }

        void Update () { }

        /// <summary>
        /// Must run again after UsingPose changes. It wraps the current controller and replaces the
        /// clip named Sword And Shield Slash with the active pose's clip.
        /// </summary>
        public void OverrideClip (Animator animator) {
            AnimatorOverrideController overrideController = new AnimatorOverrideController (animator.runtimeAnimatorController);
            overrideController["Sword And Shield Slash"] = poses[usingPose].clip;
            animator.runtimeAnimatorController = null;
            animator.runtimeAnimatorController = overrideController;
        }

        [System.Serializable]
        public struct ActionPose {
            public string name;
            public AnimationClip clip;
        }
    }

}
