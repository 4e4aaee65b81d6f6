/*
 * Talisman list asset loaded from Resources as "Talisman Manifest"; Get returns the first talisman
 * with that id, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Talisman Manifest")]
    public class TalismanManifest : ScriptableObject
    {
        public List<Talisman> talismans;
        public uint mod = 233, bas = 0x6B;

        public static TalismanManifest instance {
            get => Resources.Load<TalismanManifest>("Talisman Manifest");
        }

        public Talisman Get(uint id)
        {
            return talismans.Find(i => i.id == id);
        }
    }
}
