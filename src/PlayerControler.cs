/*
 * Keeps this object's transform in step with the player position reported through OutcastBridge.
 * Outside the third- and first-person camera states, Update copies the game's position onto the
 * transform each frame. In those two states the transform is left to move on its own, and
 * OnPrePlayerPositioning sends half the horizontal gap back as a counter-reaction. SetPosition
 * stores the game position and places the transform CapsuleHeight above it.
 */
using UnityEngine;

/// <summary> contoler for the player movement </summary>
public class PlayerControler : MonoBehaviour
{
    const float CapsuleHeight = 1.2f;       
    const float CounterReactionFromPhysicsDamping = 0.5f;

    public static PlayerControler Instance;

    Vector3 mPositionFromGame;

    void Awake()
    {
        Instance = this;
    }

    public void OnPrePlayerPositioning()
    {
        if (Cameraman.Instance.StateInPlugin == OutcastBridge.CameraState.ThirdPerson || Cameraman.Instance.StateInPlugin == OutcastBridge.CameraState.FirstPerson)
        {
            // Example: transform at (2,0,4) and last game position (0,0,0) give (1,0,2). Only x
            // and z are sent, so the CapsuleHeight offset added in SetPosition never reaches the
            // game.
            Vector3 positionDelta = (transform.position - mPositionFromGame) * CounterReactionFromPhysicsDamping;
            OutcastBridge.SetPlayerPhysicsCounterReaction(positionDelta.x, positionDelta.z);
            
        }
    }

    void Update()
    {
        if (Cameraman.Instance.StateInPlugin != OutcastBridge.CameraState.ThirdPerson &&
            Cameraman.Instance.StateInPlugin != OutcastBridge.CameraState.FirstPerson)
        {
            mPositionFromGame = OutcastBridge.Instance.GetPlayerPosition();
            transform.position = mPositionFromGame;
        }
    }
    
	public void SetPosition(Vector3 position)
	{
		if (Cameraman.Instance.StateInPlugin == OutcastBridge.CameraState.FirstPerson)
            position.y -= 1.75f;

        transform.position = position + Vector3.up * CapsuleHeight;
        mPositionFromGame = position;
	}
}
