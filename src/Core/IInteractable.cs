/*
 * The contract for objects that the player's screen-centre raycast can label and interact with.
 */
using Regret.Core.Controller;

namespace Regret.Core
{
    internal interface IInteractable
    {
        string InteractLabel { get; }
        PlayerController InteractingController { get; set; }

        void Interact(PlayerController controller);
    }
}
