/*
 * Scene placeholder that spawns the character prefab named by type from Resources at its own
 * position and rotation, then destroys itself. Build loads, instantiates and names the prefab and
 * sets its BasicController's controllerName, so the prefab needs that component.
 */
using UnityEngine;

namespace Regret.Core {
    public class CharacterFactory : MonoBehaviour {
        public string type;

        void Start () {
            Build (type, new FactoryParameters {
                position = transform.position,
                    rotation = transform.rotation
            });

            Destroy (gameObject);
        }

        void Update () { }

        public static void Build (string type) {
            // Uses the origin and no rotation.
            Build (type, FactoryParameters.none);
        }

        public static void Build (string type, FactoryParameters parameters) {
            var character = Instantiate (Resources.Load<GameObject> (type), parameters.position, parameters.rotation);

            character.name = type;

            character.GetComponent<Controller.BasicController> ().controllerName = type;
        }

        public struct FactoryParameters {
            public Vector3 position;
            public Quaternion rotation;
            public static FactoryParameters none = new FactoryParameters { rotation = Quaternion.identity };
        }
    }

}
