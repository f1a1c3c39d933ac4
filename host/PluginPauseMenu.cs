// The plugin's pause menu, which the plugin stand-in does not decide: in a world, the Start button (Escape) that the
// scripts hand on in InputsForPlugin opens it, and so does the answer "Options" once the options screen closes.
using System;
using UnityEngine;

namespace OutcastHost
{
    public class PluginPauseMenu : MonoBehaviour
    {
        const int PauseMenuType = 3;
        const int OptionsBox = 2;

        bool mStartWasDown;
        bool mMenuWasOpen;
        int mCallsSeen;

        void Awake()
        {
            mCallsSeen = OutcastPlugin.Calls.Count;
        }

        void Update()
        {
            bool start = OutcastPlugin.Inputs is InputsForPlugin inputs && inputs.start;
            bool playing = OutcastBridge.Instance && !OutcastBridge.paused && !OutcastBridge.Instance.IsChangingWorld;
            // Escape that closes another pie menu (weapons, dialog) is that menu's cancel, not a pause.
            bool menuOpen = PieMenu.Instance && PieMenu.Instance.IsActive;
            if (start && !mStartWasDown && playing && !menuOpen && !mMenuWasOpen)
            {
                OutcastPlugin.Push(new OutcastBridge.cmdPauseMenuShow());
            }
            mStartWasDown = start;
            mMenuWasOpen = menuOpen;

            if (mCallsSeen > OutcastPlugin.Calls.Count)
            {
                mCallsSeen = 0;
            }
            for (; mCallsSeen < OutcastPlugin.Calls.Count; mCallsSeen++)
            {
                OutcastPlugin.Call call = OutcastPlugin.Calls[mCallsSeen];
                if (call.Name == "SetPieMenuAnswer" && (int)call.Args[0] == PauseMenuType && (int)call.Args[2] == OptionsBox)
                {
                    OutcastPlugin.Push(new OutcastBridge.cmdPauseMenuShow());
                }
            }
        }
    }
}
