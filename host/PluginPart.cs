// What the plugin decides and its stand-in does not, played by the host in the GameManager scene: the pause menu (in a
// world, the Start button (Escape) that the scripts hand on in InputsForPlugin opens it, and so does the answer "Options"
// once the options screen closes), and the console command "game <world>", which changes world.
using System;
using UnityEngine;

namespace OutcastHost
{
    public class PluginPart : MonoBehaviour
    {
        const string GameCommand = "game ";
        const int PauseMenuType = (int)PieMenu.Types.Pause;
        const int OptionsBox = (int)PieMenu.PlayMenuBoxIndexes.Options;

        bool mStartWasDown;
        bool mMenuWasOpen;

        void OnEnable()
        {
            // Subscribed only while enabled, so a disabled or destroyed part leaves no handler on
            // the static Recorded event.
            OutcastPlugin.Recorded += OnCall;
        }

        void OnDisable()
        {
            OutcastPlugin.Recorded -= OnCall;
        }

        void Update()
        {
            bool start = OutcastPlugin.Inputs is InputsForPlugin inputs && inputs.start;
            bool playing = OutcastBridge.Instance && OutcastBridge.Instance.worldId != OutcastBridge.WorldId.None
                && !OutcastBridge.paused && !OutcastBridge.Instance.IsChangingWorld;
            // Escape that closes another pie menu (weapons, dialog), the on-board computer, the image viewer or the developer
            // console is that screen's cancel, not a pause.
            bool menuOpen = PieMenu.Instance && PieMenu.Instance.IsActive || OnboardComputer.Instance && OnboardComputer.Instance.Visible
                || ImageViewer.Instance && ImageViewer.Instance.ImageView.IsActive() || ConsoleGUI.Instance && ConsoleGUI.Instance.enabled;
            // Opens only on the frame Escape goes down, and never the frame after a menu was open,
            // so Escape that just closed one is not also a pause.
            if (start && !mStartWasDown && playing && !menuOpen && !mMenuWasOpen)
            {
                OutcastPlugin.Push(new OutcastBridge.cmdPauseMenuShow());
            }
            mStartWasDown = start;
            mMenuWasOpen = menuOpen;
        }

        void OnCall(OutcastPlugin.Call call)
        {
            // Args[0] is unboxed as the menu type and Args[2] as the chosen box.
            if (call.Name == "SetPieMenuAnswer" && (int)call.Args[0] == PauseMenuType && (int)call.Args[2] == OptionsBox)
            {
                OutcastPlugin.Push(new OutcastBridge.cmdPauseMenuShow());
            }
            string command = call.Name == "CallCommand" ? (string)call.Args[0] : "";
            // Any call but CallCommand, or an unknown world name, gives -1.
            int world = command.StartsWith(GameCommand) ? Array.IndexOf(WorldScene.ConsoleNames, command.Substring(GameCommand.Length)) : -1;
            if (world >= 0)
            {
                // WorldId is the ConsoleNames index plus one; index 0 selects WorldId 1.
                OutcastPlugin.Push(new OutcastBridge.cmdWorldChange { worldId = (OutcastBridge.WorldId)(world + 1) });
            }
        }
    }
}
