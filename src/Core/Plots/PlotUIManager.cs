/*
 * Shared dialogue panel driven by dialogue clips. SetDialogue is called on every frame a dialogue
 * clip plays; it shows the panel and the text and returns the current selection. Update hides the
 * panel on each play-mode frame, so the panel stays up only while clips keep showing it.
 * OnNavigate moves the selection, and nothing resets the selection between dialogues.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Regret.Core.Plots {
    [ExecuteAlways]
    public class PlotUIManager : MonoBehaviour {
        public static PlotUIManager instance;
        [Header ("Dialogue")]
        public GameObject dialogueBase;
        public Text speaker, dialogue;

        int selectedDialogue;
        public int SetDialogue (string speaker, Dialogue[] dialogues, bool isPlayer) {
            dialogueBase.SetActive (true);

            this.speaker.text = speaker;

            dialogue.text = "";

            // Pulls a selection that is past the end back to the last line. For example, 3 lines
            // with selectedDialogue 5 gives 2.
            if (selectedDialogue >= dialogues.Length) {
                selectedDialogue = dialogues.Length - 1;
            }

            if (isPlayer) {
                for (int i = 0; i < dialogues.Length; i++) {
                    if (i == selectedDialogue) {
                        dialogue.text += $"<color=#000066>{dialogues[i].dialogueText}</color>\n";
                    } else {
                        dialogue.text += $"{dialogues[i].dialogueText}\n";
                    }
                }
            } else {
                dialogue.text = dialogues[selectedDialogue].dialogueText;
            }

            return selectedDialogue;
        }

        void Start () {
            instance = this;
        }

        void Update () {
            if (!Application.isPlaying) {
                return;
            }

            dialogueBase.SetActive (false);
        }

        public void OnNavigate (InputAction.CallbackContext context) {
            var values = context.ReadValue<Vector2> ();

            // Down raises the index without a limit and relies on the clamp in SetDialogue, while
            // up stops at 0.
            if (values.y < 0) {
                selectedDialogue++;
            }

            if (values.y > 0 && selectedDialogue > 0) {
                selectedDialogue--;
            }
        }
    }
}
