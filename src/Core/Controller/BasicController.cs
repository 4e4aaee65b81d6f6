/*
 * Drives an animated character. Subclasses set the input flags. FixedUpdate measures ground
 * distance, applies jump force and feeds smoothed movement to the animator. OnAnimatorMove copies
 * the animator's horizontal velocity to the rigidbody, but only while grounded. Start wires the
 * Inventory and CharacterData events to item placement, effect particles, weapon callbacks and a
 * ragdoll death. The animator float "attackTime" is shared state: HandleAttack raises it, and
 * OnAnimatorMove and SetRotation read it to decide which of them sets rotation.
 */
using UnityEngine;
using Regret.Core.ItemManagement;
using Regret.Core.SkillManagement;
using Regret.Core.Data;
using Regret.Internal.Item;
using Regret.Core.EffectManagement;
using Talisman = Regret.Core.EffectManagement.Talisman;
using System.Data;

namespace Regret.Core.Controller
{
    [RequireComponent(typeof(Inventory))]
    [RequireComponent(typeof(CharacterData))]
    public class BasicController : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Returns null when no object has that name or when the object has no BasicController.
        /// </summary>
        public static BasicController Find(string repr)
        {
            return GameObject.Find(repr)?.GetComponent<BasicController>();
        }

        protected Animator m_Animator;
        protected Rigidbody m_Rigidbody;

        protected Vector2 moveInput;
        protected Vector2 smoothedMove;
        protected bool sprint, jump, interact, attack;
        /// <summary>
        /// jumpPower caps the upward velocity HandleJump drives toward. groundedCheckDistance is
        /// the ray distance under which the character counts as grounded. fallToDeathTime is the
        /// number of seconds with no ground below before the character is killed.
        /// </summary>
        public float jumpPower = 4f, groundedCheckDistance = 0.1f, fallToDeathTime = 5f;

        protected float groundDistance;
        protected float turnDelta;

        public string controllerName;

        [HideInInspector]
        public Inventory inventory;
        [HideInInspector]
        public CharacterData characterData;
        [HideInInspector]
        public AttackPoseManager attackPoseManager;

        public Transform handSlot;
        public GameObject root;

        protected virtual void Start()
        {
            m_Animator = GetComponent<Animator>();
            m_Rigidbody = GetComponent<Rigidbody>();
            inventory = GetComponent<Inventory>();
            characterData = GetComponent<CharacterData>();
            attackPoseManager = GetComponent<AttackPoseManager>();
            
            // Item events keep each item's layer, physics and parent in step with the inventory;
            // OnDestroy removes these three handlers.
            inventory.ChangeHandItemEvent += OnRebindItem;
            inventory.GetItemEvent += OnGetItem;
            inventory.DropItemEvent += OnDropItem;
            
            // Each attack phase is forwarded to the held weapon with the matching CallTime. The
            // check on w also skips a weapon whose Unity object has been destroyed.
            characterData.OnBeforeBeingAttackedEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w && w)
                {
                    w.UpdateData(t, b, Talisman.CallTime.BeforeBeingAttacked);
                }
            };
            characterData.OnAfterBeingAttackedEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w && w)
                {
                    w.UpdateData(t, b, Talisman.CallTime.AfterBeingAttacked);
                }
            };
            characterData.OnBeforeAttackEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w && w)
                {
                    w.UpdateData(t, b, Talisman.CallTime.BeforeAttack);
                }
            };
            characterData.OnAfterAttackEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w && w)
                {
                    w.UpdateData(t, b, Talisman.CallTime.AfterAttack);
                }
            };
            // Every frame passes both OnAdd and Normal to the weapon, in that order.
            characterData.OnUpdateEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w && w)
                {
                    w.UpdateData(t, b, Talisman.CallTime.OnAdd);
                    w.UpdateData(t, b, Talisman.CallTime.Normal);
                }
            };
            characterData.OnAddEffect += OnAddEffect;
            characterData.OnRemoveEffect += OnRemoveEffect;
            characterData.OnDeadEvent += OnDead;
            
            // Ragdoll parts start disabled and kinematic so they don't fight the main body while
            // the animator drives it; OnDead reverses this.
            var colliders = root.GetComponentsInChildren<Collider>();
            foreach (var collider in colliders)
            {
                collider.enabled = false;
            }
            var rigidbodies = root.GetComponentsInChildren<Rigidbody>();
            foreach(var rigidbody in rigidbodies)
            {
                rigidbody.isKinematic = true;
            }
        }

        /// <summary>
        /// Replaces the prefab reference with the spawned instance, parented to this character, so
        /// OnRemoveEffect destroys the instance and not the asset.
        /// </summary>
        void OnAddEffect(Effect effect)
        {
            if (effect.particle)
            {
                effect.particle = Instantiate(effect.particle, transform.position, transform.rotation, transform);
            }
        }
        
        void OnRemoveEffect(Effect effect)
        {
            if (effect.particle)
            {
                Destroy(effect.particle);
            }
        }

        /// <summary>
        /// Drops the items, hands the body to physics by enabling the colliders and dynamic
        /// rigidbodies under root, then turns off the main collider and freezes the main rigidbody
        /// so they don't collide with the ragdoll.
        /// </summary>
        void OnDead()
        {
            foreach(var item in inventory)
            {
                inventory.DropItem(item);
            }

            m_Animator.enabled = false;
            foreach (var collider in root.GetComponentsInChildren<Collider>())
            {
                collider.enabled = true;
            }
            foreach(var rigidbody in root.GetComponentsInChildren<Rigidbody>())
            {
                rigidbody.isKinematic = false;
            }
            GetComponent<Collider>().enabled = false;
            m_Rigidbody.isKinematic = true;
        }

        void OnDropItem(Item item)
        {
            var gameObject = item.gameObject;
            gameObject.layer = LayerMask.NameToLayer("Default");
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
            gameObject.GetComponent<Collider>().isTrigger = false;
            // The offsets are set while the item is still under handSlot; SetParent(null) keeps
            // the resulting world pose.
            gameObject.transform.localPosition = item.positionOffset;
            gameObject.transform.localRotation = Quaternion.Euler(item.rotationOffset);
            gameObject.transform.SetParent(null);
        }

        /// <summary>
        /// Layer 8 is excluded from the ground raycast in CalcGroundDistance, so a carried item is
        /// never mistaken for the ground.
        /// </summary>
        void OnGetItem(Item item)
        {
            item.gameObject.layer = 8;
            item.transform.SetParent(handSlot);
        }

        /// <summary>
        /// The previous item goes back to layer 8. The new one becomes kinematic with a trigger
        /// collider and snaps to its hand offsets. A null newItem means empty hands.
        /// </summary>
        void OnRebindItem(Item oldItem, Item newItem)
        {
            if (oldItem)
            {
                oldItem.gameObject.layer = 8;
            }
            if (!newItem)
            {
                return;
            }
            var gameObject = newItem.gameObject;
            gameObject.layer = LayerMask.NameToLayer("Default");
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            gameObject.GetComponent<Collider>().isTrigger = true;
            gameObject.transform.localPosition = newItem.positionOffset;
            gameObject.transform.localRotation = Quaternion.Euler(newItem.rotationOffset);
        }

        protected virtual void Update()
        {
            HandleAttack();
        }

        protected virtual void OnDestroy()
        {
            inventory.ChangeHandItemEvent -= OnRebindItem;
            inventory.GetItemEvent -= OnGetItem;
            inventory.DropItemEvent -= OnDropItem;
        }

        protected virtual void FixedUpdate()
        {
            CalcGroundDistance();
            HandleJump();

            // Moves 10% of the way toward the target each physics step, and sprint doubles the
            // target. Example: going from 0 toward 1 gives 0.1, 0.19, 0.271.
            smoothedMove = Vector2.Lerp(smoothedMove, moveInput * (sprint ? 2 : 1), 0.1f);
            m_Animator.SetFloat("InX", smoothedMove.x);
            m_Animator.SetFloat("InY", smoothedMove.y);
        }
        
        protected virtual void OnAnimatorMove()
        {
            var velocity = m_Rigidbody.velocity;
            
            // Horizontal velocity is left to physics while airborne; the vertical component is
            // always kept so gravity and jumping still act.
            if (groundDistance > groundedCheckDistance) return;
            
            velocity.x = m_Animator.velocity.x;
            velocity.z = m_Animator.velocity.z;
            m_Rigidbody.velocity = velocity;

            // After 0.1 seconds of attack the animation's root rotation takes over, and
            // SetRotation stops steering at the same threshold, so the two never both set
            // rotation.
            if (m_Animator.GetFloat("attackTime") > 0.1)
            {
                transform.rotation = m_Animator.rootRotation;
            }
        }

        public string InteractLabel => controllerName;

        public virtual PlayerController InteractingController { get; set; }

        float fallTime;
        
        /// <summary>
        /// Casts down up to 10000 units, ignoring layer 8 and triggers; 10000 also marks "no hit".
        /// Example: at a 0.02 s step, about 250 misses in a row pass fallToDeathTime 5 and kill the
        /// character.
        /// </summary>
        void CalcGroundDistance()
        {
            if (characterData.isDead) { return; }
            Ray ray = new Ray(transform.position, Vector3.down);
            RaycastHit hit;
            float distance = 10000;
            if (Physics.Raycast(ray, out hit, 10000, ~(1 << 8), QueryTriggerInteraction.Ignore))
            {
                distance = Vector3.Distance(transform.position, hit.point);
            }
            if (distance == 10000)
            {
                fallTime += Time.fixedDeltaTime;
            }
            else
            {
                fallTime = 0;
            }
            if (fallTime > fallToDeathTime)
            {
                characterData.Kill();
            }
            m_Animator.SetFloat("GroundDistance", groundDistance = distance);
        }

        /// <summary>
        /// While jump is set and upward velocity is below jumpPower, adds 100 upward acceleration
        /// per step. Once either condition fails, jump is cleared, so continuing needs a fresh
        /// input.
        /// </summary>
        void HandleJump()
        {
            if (jump && m_Rigidbody.velocity.y < jumpPower)
            {
                m_Rigidbody.AddForce(Vector3.up * 100, ForceMode.Acceleration);
            }
            else
            {
                jump = false;
            }

            m_Animator.SetFloat("Jump", m_Rigidbody.velocity.y);
        }

        /// <summary>
        /// attackTime counts how long attack has been held and drops to 0 on release. On the first
        /// frame, the pose manager and then the held item override the attack clip, so the item's
        /// override comes last.
        /// </summary>
        void HandleAttack()
        {
            if (attack)
            {
                if (m_Animator.GetFloat("attackTime") <= float.Epsilon)
                {
                    attackPoseManager.OverrideClip(m_Animator);
                    inventory.HandItem?.OverrideClip(m_Animator);
                }
                m_Animator.SetFloat("attackTime", m_Animator.GetFloat("attackTime") + Time.deltaTime);
                inventory.HandItem?.HandleUse(characterData, out string _);
            }
            else
            {
                if (m_Animator.GetFloat("attackTime") > 0)
                {
                    m_Animator.SetFloat("attackTime", 0);
                }
            }
        }
        
        /// <summary>
        /// Subclasses steer through this. Each call turns 30% of the way, and calls are ignored
        /// once an attack is past 0.1 seconds.
        /// </summary>
        protected void SetRotation(Quaternion rotation)
        {
            if (m_Animator.GetFloat("attackTime") < 0.1)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 0.3f);
            }
        }

        public virtual void Interact(PlayerController controller)
        {
            Debug.Log($"Try interact with {controllerName}");
        }
    }
}
