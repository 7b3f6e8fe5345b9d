// Stand-in for the engine's UnityEngine.LayerMask (layer bits and the project's layer names).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        // The engine's built-in layers, then the game's own layers from 8 on (alphabetical).
        static readonly string[] names = MakeNames();
        static string[] MakeNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            string[] game = { "Alert", "AttackBlocker", "DeadEnemy", "Death", "Enemy", "EnemyDeath", "EnemyTarget", "Floor",
                "HighDragZone", "NoBullet", "NoCharacterInteraction", "Pickup", "Player", "PlayerDeath", "PlayerTarget",
                "SeeThroughObject", "ShiftBlocker", "TargetableDestructible", "Walls" };
            for (int i = 0; i < game.Length; i++) n[8 + i] = game[i];
            return n;
        }

        public int value => m_Mask;

        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };

        /// <summary>
        /// Layers are looked up in the fixed table above, whereas Unity reads the layer names from
        /// the project's settings.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l != -1) m |= 1 << l; }
            return m;
        }
    }
}
