/*
 * Gets the object's Inventory at start; Update does nothing.
 */
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    public class EffectManager : MonoBehaviour
    {
        Inventory inventory;
        
        void Start()
        {
            inventory = GetComponent<Inventory>();
        }
        
        void Update()
        {
        }
    }
}
