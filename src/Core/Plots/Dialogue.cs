/*
 * One dialogue line and the position marker id to jump to afterwards.
 */
using UnityEngine;

namespace Regret.Core.Plots {
    [System.Serializable]
    public class Dialogue {
        public string dialogueText;
        public string jumpTo;
    }
}
