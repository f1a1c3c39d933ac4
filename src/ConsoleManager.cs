/*
 * On F3 release in cheat mode, creates the ConsoleGUI component on first use, then enables it.
 */
using UnityEngine;

public class ConsoleManager : MonoBehaviour {

	// Update is called once per frame
	void Update () {
	    if(OutcastBridge.Instance.cheatMode && Input.GetKeyUp(KeyCode.F3))
        {
            if (!console)
                console = gameObject.AddComponent<ConsoleGUI>();

            console.enabled = true;
        }
	}

    ConsoleGUI console;
}
