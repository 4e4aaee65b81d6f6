/*
 * Health bar fed from row 0 of the character's persistent data. The starting health sets the bar's
 * maximum, and death shows a notice that stays on.
 */
using Regret.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI {
    public class StatusUI : MonoBehaviour {
        public CharacterData data;

        public Slider healthBar;

        public GameObject deathInfo;

        void Start () {
            healthBar.value = healthBar.maxValue = (float) data.persistentData.Rows[0]["Health"];
        }

        void Update () {
            healthBar.value = (float) data.persistentData.Rows[0]["Health"];

            if (data.isDead) {
                deathInfo.SetActive (true);
            }
        }
    }
}
