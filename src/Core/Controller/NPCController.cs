/*
 * NPCs that respond to a player's interaction. A talkable NPC plays the PlayableDirector on its
 * object and records the player who interacted. A store keeper also turns to face that player
 * every frame. When OpenStore is called, the store keeper hands its store asset to that player and
 * then forgets them.
 */
using UnityEngine;

using Regret.Core.Store;

namespace Regret.Core.Controller
{
    public class TalkableNPCController : BasicController
    {
        private PlayerController interactingController;

        public override PlayerController InteractingController
        {
            get => interactingController;
            set => interactingController = value;
        }

        public override void Interact(PlayerController controller)
        {
            GetComponent<UnityEngine.Playables.PlayableDirector>().Play();
            InteractingController = controller;
        }
    }

    public class StoreNPCController : TalkableNPCController
    {
        public int salesCount;
        public StoreAsset storeAsset;

        protected override void Start()
        {
            base.Start();

            // Works on the result of Clone rather than the assigned asset, so GetSales acts on
            // that result. Start must run before OpenStore.
            storeAsset = storeAsset.Clone() as StoreAsset;
            storeAsset.GetSales(salesCount);
        }

        protected override void Update()
        {
            base.Update();

            if (InteractingController)
            {   // force store keeper to look at the client
                // Only the x and z differences are used, so the keeper turns about the vertical
                // axis and never tilts. For example, a client 3 units east gives the direction (3,
                // 0, 0).
                SetRotation(
                    Quaternion.LookRotation(
                        new Vector3(
                            InteractingController.transform.position.x - transform.position.x, 0,
                            InteractingController.transform.position.z - transform.position.z
                        )
                    )
                );
            }
        }

        public void OpenStore()
        {
            if (!InteractingController) return;

            InteractingController.VisitStore(storeAsset);
            // Clearing the player stops the turning in Update and makes a repeated OpenStore do
            // nothing until someone interacts again.
            InteractingController = null;
        }
    }
}
