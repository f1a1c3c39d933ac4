// The start: boots the game headless, then plays what standard input says, one line at a time.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace OutcastHost
{
    /// <summary>
    /// Boots once, then runs a blocking read loop, so each command finishes its frames before the
    /// next line is read.
    /// </summary>
    static class Program
    {
        const string Usage = "commands: key NAME | hold NAME N | type TEXT | click NAME | doubleclick left|right | axis NAME VALUE | frames N | quit";

        // Arguments: "viewer" starts the environment viewer, "profile" links a ProfileConfig; the game itself reads "cheat" (the console) and "exclusive".
        static int Main(string[] args)
        {
            // The data folders (Application.dataPath and friends) default to the program's own folder.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("OUTCAST_DATA")))
            {
                // Only set when the variable is unset or empty, so a value from the caller's
                // environment wins.
                Environment.SetEnvironmentVariable("OUTCAST_DATA", Path.Combine(AppContext.BaseDirectory, "OutcastData"));
            }

            // The arguments are matched whole and case-sensitively, at any position.
            bool viewer = Array.IndexOf(args, "viewer") >= 0;
            // A failed boot only prints a notice; the command loop still runs.
            if (!Game.Start(Game.BootFrameCap, viewer, Array.IndexOf(args, "profile") >= 0 ? new ProfileConfig() : null))
            {
                Console.WriteLine("[host] " + (viewer ? "the viewer's world" : "the main menu") + " did not show within " + Game.BootFrameCap + " frames");
            }

            string line;
            // Ends on a quit request from the game or at end of input, where ReadLine returns
            // null.
            while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Splits at the first space: "hold Space 30" gives command "hold" and argument
                // "Space 30", and "frames" alone gives an empty argument.
                int space = line.IndexOf(' ');
                string command = space < 0 ? line : line.Substring(0, space);
                string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
                KeyCode key;
                int count;
                switch (command)
                {
                    case "":
                        break;
                    case "key":
                        // Parsing ignores case, so "space" finds KeyCode.Space; a numeric string
                        // is also taken as a raw KeyCode value.
                        if (Enum.TryParse(argument, true, out key))
                        {
                            Game.Key(key);
                        }
                        else
                        {
                            Console.WriteLine("[host] no key " + argument);
                        }
                        break;
                    case "hold":
                        // Split on single spaces: "Space  30" with two spaces gives three parts
                        // and prints the usage.
                        string[] hold = argument.Split(' ');
                        if (hold.Length == 2 && Enum.TryParse(hold[0], true, out key) && int.TryParse(hold[1], out count))
                        {
                            Game.Hold(count, key);
                        }
                        else
                        {
                            Console.WriteLine("[host] " + Usage);
                        }
                        break;
                    case "type":
                        Game.Type(argument);
                        break;
                    case "click":
                        if (!Game.Click(argument))
                        {
                            Console.WriteLine("[host] no active button " + argument);
                        }
                        break;
                    case "doubleclick":
                        if (argument == "left" || argument == "right")
                        {
                            // Left is button 0, right is button 1.
                            Game.DoubleClick(argument == "left" ? 0 : 1);
                        }
                        else
                        {
                            Console.WriteLine("[host] " + Usage);
                        }
                        break;
                    case "axis":
                        // Held until set again, as a stick or d-pad held over.
                        string[] axis = argument.Split(' ');
                        float value;
                        // The invariant culture makes "0.5" parse whatever the system locale;
                        // "0,5" fails.
                        if (axis.Length == 2 && float.TryParse(axis[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            Input.SetAxis(axis[0], value);
                        }
                        else
                        {
                            Console.WriteLine("[host] " + Usage);
                        }
                        break;
                    case "frames":
                        if (int.TryParse(argument, out count))
                        {
                            Game.Frames(count);
                        }
                        else
                        {
                            Console.WriteLine("[host] " + Usage);
                        }
                        break;
                    case "quit":
                        // Returns at once, without reading further lines or waiting on the loop's
                        // quit flag.
                        Application.Quit();
                        return 0;
                    default:
                        Console.WriteLine("[host] " + Usage);
                        break;
                }
            }
            return 0;
        }
    }
}
