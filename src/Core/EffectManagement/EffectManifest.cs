/*
 * Effect list asset loaded from Resources as "Effect Manifest"; Get returns the first effect with
 * that id, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Effect Manifest")]
    public class EffectManifest : ScriptableObject
    {
        public List<Effect> effects;
        public uint mod = 233, bas = 0x6B;

        public static EffectManifest instance {
            get => Resources.Load<EffectManifest>("Effect Manifest");
        }

        public Effect Get(uint id)
        {
            return effects.Find(i => i.id == id);
        }
    }
}
