/*
 * Keeps a single tracker prop half a unit above Cutter, and on each plugin update it smooths the
 * tracker's yaw and two material tint colours toward the values in that update.
 */
using static OutcastBridge;
using UnityEngine;

public class Tracker : Prop
{
    /// <summary>
    /// Set by the most recent Awake.
    /// </summary>
    public static Tracker Instance;

    float mRotationFileteringVelocity;
    Vector3 mColor1FilteringVelocity;
    Vector3 mColor2FilteringVelocity;

    private void Awake()
    {
        Instance = this;
    }

    public void UpdateFromPlugin(ref cmdTrackerUpdate update)
    {
        // Plugin transform updates are turned off so that Unity alone positions the tracker.
        ObjectInstance.updateTransformEnabled = false;

        // we want it to stay in front of Cutter
        transform.position = Actor.Cutter.transform.position + Vector3.up * 0.5f;

        // and with a smooth rotation to take accoutn of mouse/joystick acceleration/filtering
        var euler = transform.eulerAngles;
        // SmoothDampAngle takes the short way across the 0/360 wrap over about 0.7 seconds.
        euler.y = Mathf.SmoothDampAngle(euler.y, update.rotation, ref mRotationFileteringVelocity, 0.7f);
        transform.eulerAngles = euler;

        // Byte channels are scaled to 0..1, so 255 gives 1.0 and 128 about 0.5.
        SmoothColor( 0, ref mColor1FilteringVelocity, new Vector3( update.color1R / 255.0f, update.color1G / 255.0f, update.color1B / 255.0f ) );
        SmoothColor( 1, ref mColor2FilteringVelocity, new Vector3( update.color2R / 255.0f, update.color2G / 255.0f, update.color2B / 255.0f ) );
    }

    private void SmoothColor( int materialID, ref Vector3 filteringVelocity, Vector3 targetColor )
    {
        // renderer.materials gives this renderer its own material copies; alpha is always written
        // back as 0.75.
        Color color = ObjectInstance.renderer.materials[materialID].GetColor( "_TintColor" );
        Vector3 colorVec3 = new Vector3( color.r, color.g, color.b );
        colorVec3 = Vector3.SmoothDamp( colorVec3, targetColor, ref filteringVelocity, 0.5f );
        ObjectInstance.renderer.materials[materialID].SetColor( "_TintColor", new Color( colorVec3.x, colorVec3.y, colorVec3.z, 0.75f ) );
    }
}
