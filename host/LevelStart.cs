// The plugin's opening of a level, which the blank world scene stands in for: once the warm-up is over,
// the hero gets its first update (which enables it) and the HUD its first status.
using System;
using UnityEngine;

namespace OutcastHost
{
    public class LevelStart : MonoBehaviour
    {
        void Update()
        {
            if (!OutcastBridge.Instance || OutcastBridge.Instance.IsChangingWorld || WarmUp.Instance.WarmingUp)
                return;
            OutcastPlugin.Push((IntPtr)WorldScene.HeroId, new OutcastBridge.cmdActorUpdate { userControlEnabled = true, animationSpeed = 1f });
            OutcastPlugin.Push(new OutcastBridge.cmdHUDStatusUpdate { life = 100f, airLevel = 100f, isVisible = true });
            enabled = false;
        }
    }
}
