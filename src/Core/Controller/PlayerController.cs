/*
 * Drives the player character. Input System callbacks write the move, jump, sprint, interact and
 * attack values into inherited fields. FixedUpdate raycasts from the screen centre to label and
 * trigger interactables, and it stores the yaw gap to the camera in turnDelta, which Update then
 * applies. mouseHigherControl counts open UI layers such as the inventory and a visited store.
 * While it is nonzero, the cursor is shown and unlocked and attacks are ignored.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Regret.Core.ItemManagement;
using Regret.Core.Store;
using Regret.Internal.UI;

namespace Regret.Core.Controller
{
    [RequireComponent(typeof(Inventory))]
    public class PlayerController : BasicController
    {
        public float inspectionRange;
        public GameObject inspectionPanel;
        public Text inspectionLabel;
        public GameObject inventoryUI;
        public StoreUI storeUI;
        public bool lookAround;
        /// <summary>
        /// Each opener increments this and each closer decrements it, so zero means gameplay owns
        /// the mouse.
        /// </summary>
        public int mouseHigherControl;

        StoreAsset visitingStore;
        /// <summary>
        /// The setter keeps the count balanced. Switching from one store to another gives a net
        /// change of 0, store to null gives -1, and null to store gives +1.
        /// </summary>
        StoreAsset VisitingStore
        {
            get => visitingStore;
            set
            {
                if (visitingStore)
                {
                    mouseHigherControl--;
                }
                if (value)
                {
                    mouseHigherControl++;
                }
                visitingStore = value;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Needs an object tagged Main Observer that has a CinemachineFreeLook, which then
            // follows and aims at this player.
            var observer = GameObject.FindGameObjectWithTag("Main Observer").GetComponent<CinemachineFreeLook>();

            observer.Follow = observer.LookAt = transform;

            characterData.OnRespawnEvent += () => Destroy(gameObject);
        }

        protected override void Update()
        {
            base.Update();

            // The body follows the camera yaw unless the player is dead or holding look-around,
            // which leaves the body still while the camera moves.
            if (!characterData.isDead && !lookAround)
            {
                SetRotation(transform.rotation * Quaternion.Euler(0, turnDelta, 0));
            }

            // With a count of 0 the cursor is hidden and locked. With the inventory open the count
            // is 1, so the cursor is visible and free.
            Cursor.visible = mouseHigherControl != 0;
            Cursor.lockState = mouseHigherControl != 0 ? CursorLockMode.None : CursorLockMode.Locked;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            HandleInspection();
            UpdateRotation();
        }

        #region Input System Callbacks
        public void OnMove(InputAction.CallbackContext context)
        {
            moveInput = context.ReadValue<Vector2>();
        }

        public void OnJump(InputAction.CallbackContext context)
        {
            // A jump registers only if the ground is closer than groundedCheckDistance when the
            // button event arrives.
            jump = context.ReadValue<float>() > 0 && groundDistance < groundedCheckDistance;
        }

        public void OnSprint(InputAction.CallbackContext context)
        {
            sprint = context.ReadValue<float>() > 0;
        }

        public void OnLook(InputAction.CallbackContext context)
        {
            
        }

        public void OnPick(InputAction.CallbackContext context)
        {
            interact = context.ReadValue<float>() > 0;
        }

        public void OnAttack(InputAction.CallbackContext context)
        {
            // Attacks are suppressed while any UI holds the mouse.
            attack = context.ReadValue<float>() > 0 && mouseHigherControl == 0;
        }
        
        public void OnInventory(InputAction.CallbackContext context)
        {
            // Only the press, with a value above 0, toggles the inventory. The release is ignored,
            // so one key press flips it once.
            if (context.ReadValue<float>() > 0)
            {
                if (inventoryUI.activeSelf)
                {
                    inventoryUI.SetActive(false);
                    mouseHigherControl--;
                }
                else
                {
                    inventoryUI.SetActive(true);
                    mouseHigherControl++;
                }
            }
        }

        public void OnLookAround(InputAction.CallbackContext context)
        {
            lookAround = context.ReadValue<float>() > 0;
        }

        public void OnAttackPose(InputAction.CallbackContext context)
        {
            // For example, a value of 2 selects pose index 1, and 0 or below changes nothing.
            int pose = Mathf.RoundToInt(context.ReadValue<float>());

            if (pose > 0) attackPoseManager.UsingPose = pose - 1; // 0(Stay) is not controlled by player.
        }
        #endregion

        private void HandleInspection()
        {
            bool findSuccess = false;

            // Casts from the main camera through the screen centre up to inspectionRange. Only the
            // first hit counts, and its transform must carry an IInteractable.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(
                                new Vector3(Screen.width / 2f, Screen.height / 2f, 10f)),
                                out RaycastHit hitInfo, inspectionRange) &&
                hitInfo.transform.GetComponent<IInteractable>() is IInteractable target)
            {
                findSuccess = true;

                inspectionLabel.text = target.InteractLabel;

                // interact keeps its last value from OnPick, so holding the button calls Interact
                // on every physics step while the target stays in view.
                if (interact)
                {
                    target.Interact(this);
                }
            }

            // The panel hides whenever nothing interactable is hit.
            inspectionPanel.SetActive(findSuccess);
        }

        private void UpdateRotation()
        {
            // This is the raw difference of the euler yaws. For example, a camera at 350 and a
            // body at 10 give 340, which as a yaw turn equals -20.
            turnDelta = Camera.main.transform.rotation.eulerAngles.y - transform.rotation.eulerAngles.y;
        }

        public void VisitStore(StoreAsset store)
        {
            // Assigning through the property updates mouseHigherControl before the UI opens.
            VisitingStore = store;
            storeUI.gameObject.SetActive(true);
            storeUI.store = VisitingStore;
        }

        public void CloseStore()
        {
            VisitingStore = null;
            storeUI.gameObject.SetActive(false);
        }

        private void OnGUI()
        {
            // A button drawn on every GUI pass. Each click calls AddEffect with 1.
            if (GUILayout.Button("Test Effect"))
            {
                characterData.AddEffect(1);
            }
        }
    }
}
