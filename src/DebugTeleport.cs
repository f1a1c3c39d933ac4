/*
 * Stores a configurable trigger key and defines no behaviour of its own.
 */
using UnityEngine;

public class DebugTeleport : MonoBehaviour
{
	public KeyCode TriggeringKey;
}
