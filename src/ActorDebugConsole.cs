/*
 * Gives each actor a world-space debug text panel. Get finds the panel under an actor or creates
 * one, Update turns it toward the HUD camera every frame, and Log writes lines stamped with the
 * frame counter, either to one replaceable line or to a growing log.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActorDebugConsole : MonoBehaviour
{
	public Text ConsoleText;

	public Text AttachedText;

	public static ActorDebugConsole Get(Transform owner)
	{
		ActorDebugConsole console = owner.GetComponentInChildren<ActorDebugConsole>();
		if (console == null)
		{
			// A panel is created from the GUI manager's prefab only when the owner has none among
			// its children, so repeated calls reuse the same console.
			GameObject consoleObject = Object.Instantiate(GUIManager.Instance.ActorDebugConsolePrefab);
			consoleObject.transform.SetParent(owner, false);
			console = consoleObject.GetComponent<ActorDebugConsole>();
		}
		return console;
	}

	private void Update()
	{
		base.transform.LookAt(GUIManager.Instance.HUDCameraGameObject.transform);
		Vector3 eulerAngles = base.transform.eulerAngles;
		eulerAngles.x = 0f;
		// LookAt points the panel's forward axis at the camera; the extra 180 degrees of yaw turns
		// its readable side toward the camera, and zeroing pitch and roll keeps it upright.
		eulerAngles.y += 180f;
		eulerAngles.z = 0f;
		base.transform.eulerAngles = eulerAngles;
	}

	public void Log(string text, bool attached)
	{
		if (attached)
		{
			AttachedText.text = OutcastBridge.frameCounter + "> " + text;
			return;
		}
		// Once the log passes 1000 characters it restarts from a marker line, which keeps the text
		// bounded.
		if (ConsoleText.text.Length > 1000)
		{
			ConsoleText.text = "[Log cleared]\n";
		}
		ConsoleText.text = ConsoleText.text + OutcastBridge.frameCounter + "> " + text + "\n";
	}

	public void Clear()
	{
		ConsoleText.text = string.Empty;
		AttachedText.text = string.Empty;
	}
}
