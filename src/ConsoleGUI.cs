/*
 * Runs an in-game text console window: each entered line is stored in history, echoed into a
 * rich-text log, matched against the named script commands, and otherwise passed to
 * OutcastBridge.CallCommand. OnGUI draws the window every GUI pass and handles Return, history
 * navigation with the arrows, page scrolling and Escape, which disables the component. OnEnable
 * and OnDisable switch OutcastBridge console-log capture on and off when a bridge instance exists.
 * Start publishes the static Instance and registers the commands, and because it binds
 * OutcastBridge.Instance.GotoMainMenu it needs that bridge to exist already.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Pairs a command name with a parameterless callback; ProcessScriptCommands runs the callback when
/// typed input equals the name exactly.
/// </summary>
public class ScriptCommand
{
    /**
     * This delegate determines the type of the target function
     * */
    public delegate void ScriptCommandFunc();

    public string name;
    public ScriptCommandFunc function;

    public ScriptCommand(string _name, ScriptCommandFunc _function)
    {
        name = _name;
        function = _function;
    }
}

public class ConsoleGUI : MonoBehaviour
{
    /// <summary>
    /// The same id is passed to GUILayout.Window and GUI.FocusWindow, so both refer to one window.
    /// </summary>
    private const int WINDOW_ID = 50;
    private const int maxLogSize = 50000;

    private Rect consoleRect;
    private string input = string.Empty;
    private string consoleLog = string.Empty;

    private Vector2 scrollPosition;

    private const int historyMax = 64;

    /// <summary>
    /// Ring buffer of past inputs; the index masking in addHistory relies on historyMax being a
    /// power of two.
    /// </summary>
    private string[] history;
    private int historyIndex = 0;
    /// <summary>
    /// historyTop is the next slot to write, while historyIndex is the cursor that the arrow keys
    /// move.
    /// </summary>
    private int historyTop = 0;

    private GameObject actors;
    private GameObject props;


    public static ConsoleGUI Instance;

    public List<ScriptCommand> ScriptCommands = new List<ScriptCommand>();

    public void Start()
    {
        history = new string[historyMax];
        // A large y scroll value that shows the end of the log; ExecuteCommand sets it again after
        // each command.
        scrollPosition = new Vector2(0, 10000);

        Instance = this;

        ScriptCommands.Add(new ScriptCommand("clear", clearCommand));
        ScriptCommands.Add(new ScriptCommand("dump", dumpCommand));
        ScriptCommands.Add(new ScriptCommand("disableActorsCommand", disableActorsCommand));
        ScriptCommands.Add(new ScriptCommand("disableProps", disableProps));
        ScriptCommands.Add(new ScriptCommand("createSaveGames", createSaveGames));
        // The method is bound here, so OutcastBridge.Instance must be non-null when Start runs.
        ScriptCommands.Add(new ScriptCommand("mainMenu", OutcastBridge.Instance.GotoMainMenu));

        ScriptCommands.Add(new ScriptCommand("messageBox", testMessageBox));
    }

    private void testMessageBox()
    {
        PieMenu.Instance.ShowMessageBox("Do you really want to call the MainMenu ?", "Yes", "Cancel", OnMessageBoxAnswer);
    }

    private void OnMessageBoxAnswer(int boxIndex)
    {
        // Only answer index 1 goes to the main menu, but every answer hides the box.
        if (boxIndex == 1)
        {
            OutcastBridge.Instance.GotoMainMenu();
        }

        PieMenu.Instance.HideMessageBox();
    }

    public void OnEnable()
    {
        // Places the window on the right half of the screen, with its height capped at 1080
        // pixels.
        consoleRect = new Rect(Screen.width / 2, 0, Screen.width / 2, Mathf.Min(Screen.height, 1080));

        if (OutcastBridge.Instance != null)
        {
            OutcastBridge.CaptureConsoleLog(1);
        }
    }

    public void OnDisable()
    {
        if (OutcastBridge.Instance != null)
        {
            OutcastBridge.CaptureConsoleLog(0);
        }
    }

    void moveHistory(int delta)
    {
        int next = historyIndex + delta;

        // The cursor wraps at both ends, so moving up from slot 0 reaches slot 63.
        if(next < 0)
            next = historyMax-1;
        else if(next >= historyMax)
            next = 0;

        // On an empty slot the input is cleared but historyIndex stays put, so the next key press
        // starts again from the same place.
        if(history[next] != null)
        {
            input = history[next];
            historyIndex = next;
        }
        else
        {
            input = string.Empty;
        }
    }

    void addHistory(string command)
    {
        // (historyTop - 1) & 63 wraps a top of 0 back to slot 63, so the entry just stored is
        // compared and consecutive duplicates are skipped.
        string prevHistory = history[(historyTop-1) & (historyMax-1)];
        if (prevHistory == null || input != prevHistory)
        {
            history[historyTop] = input;
            ++historyTop;
            
            if(historyTop >= historyMax)
                historyTop = 0;
        }

        historyIndex = historyTop;
    }

    private void ExecuteCommand()
    {
        if(input != string.Empty)
        {
            // Add the command in the history
            addHistory(input);

            // Display the command in the console
            Log("<color=#FFFF40FF>" + input + "</color>");

            // Local script commands take priority, and any unmatched text goes to the bridge.
            if (!ProcessScriptCommands(input))
            {
                OutcastBridge.CallCommand(input);
            }
            
            // Reset the input
            input = string.Empty;

            scrollPosition.y = 10000;
        }
    }

    private bool ProcessScriptCommands(string command)
    {
        foreach (ScriptCommand sc in ScriptCommands)
        {
            if (sc.name == command)
            {
                sc.function();
                return true;
            }
        }

        return false;
    }

    /**
     * Log a text in the console.
     * */
    public void Log(string message, bool linefeed = true)
    {
        consoleLog += message;

        // Only the newest 50000 characters are kept; a 50010-character log loses its first 10, and
        // the line feed is appended after this trim.
        if(consoleLog.Length > maxLogSize)
        {
            consoleLog = consoleLog.Substring(consoleLog.Length - maxLogSize);
        }

        if (linefeed)
        {
            consoleLog += "\n";
        }
    }

    public void OnGUI()
    {
        GUILayout.Window(WINDOW_ID, consoleRect, RenderWindow, "Console");

        Event e = Event.current;

        if (e.type == EventType.KeyDown)
        {
            if (e.keyCode == KeyCode.Return)
            {
                ExecuteCommand();
            }
            else if (e.keyCode == KeyCode.UpArrow)
            {
                moveHistory(-1);
            }
            else if (e.keyCode == KeyCode.DownArrow)
            {
                moveHistory(1);
            }
            else if (e.keyCode == KeyCode.PageUp)
            {
                scrollPosition.y += 10f;
            }
            else if (e.keyCode == KeyCode.PageDown)
            {
                scrollPosition.y -= 10f;
            }
            else if(e.keyCode == KeyCode.Escape)
            {
                // Disabling triggers OnDisable, which stops log capture; ConsoleManager enables
                // the component again on F3.
                this.enabled = false;
            }
        }
    }

    private void RenderWindow(int id)
    {
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        GUI.skin.label.richText = true;
        // Rich text lets the color tags that ExecuteCommand writes into the log be drawn as
        // colors.
        GUILayout.Label(consoleLog);
        GUILayout.EndScrollView();

        GUI.SetNextControlName("Input");
        input = GUILayout.TextField(input);
        // Focus is forced onto the text field on every pass, so keystrokes always go into the
        // input.
        GUI.FocusControl("Input");
        GUI.FocusWindow(WINDOW_ID);
    }

    // ------------------------------------
    // Define here script commands
    // ------------------------------------

    #region Script Commands

    private void clearCommand()
    {
        consoleLog = string.Empty;
    }

    private void dumpCommand()
    {
        // Writes to a relative path, so the file lands in the process working directory and
        // overwrites any earlier dump.
        TextWriter tw = new StreamWriter("Outcast Console Dump.txt");
        tw.Write(consoleLog);
        tw.Close();
    }

    private void disableActorsCommand()
    {
        // The lookup happens once and is then cached; each call toggles the active state.
        if (!actors)
            actors = GameObject.Find("Actors Instances");

        actors.SetActive(!actors.activeSelf);
    }

    private void disableProps()
    {
        if (!props)
            props = GameObject.Find("Objects Instances");

        props.SetActive(!props.activeSelf);
    }

    private void createSaveGames()
    {
        StartCoroutine(createSaveGamesCoroutine());
    }

    private IEnumerator createSaveGamesCoroutine()
    {
        string[] worldNames = new string[] { "temples", "marches", "montagne", "ville", "foret", "neige" };

        for (int i = 0; i < worldNames.Length; i++)
        {
            // Each world loads in list order, and the loop waits frame by frame until
            // LastLoadedWorldId equals i + 1.
            OutcastBridge.CallCommand("game " + worldNames[i]);
            
            // Wait for the world to be loaded
            while ((int)OutcastBridge.Instance.LastLoadedWorldId != i + 1)
                yield return null;

            // Take a screenshot
            yield return new WaitForSeconds(2);
            // The two-second wait before the screenshot lets the loaded world render first.
            SaveGameManager.Instance.CreateSaveNameAndScreenshot();

            // Save the game
            yield return OutcastBridge.Instance.GameSave(i + 1);

            // wait for a while
            yield return new WaitForSeconds(1);
        }
    }

    #endregion
}
