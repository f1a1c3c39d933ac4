/*
 * Drives the charge-up flare and aim preview of a charging gun. Charge eases a 0–1 charge value
 * each call and creates the flare effect under the cannon the first time the charge is non-zero.
 * LateUpdate then spins, tints and scales that flare from the charge. PostIkUpdate draws the
 * predicted projectile arc with the effect's LineRenderer once the charge reaches 1, fading the
 * line in and out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BoomerGun : Gun
{
    const float FlareSize = 2f;
    const float FlareSizeVariation = .05f;
    const float FlareFullChargeAlpha = .2f;
    const float FlareAlphaVariation = .02f;
    const float FlareRotationSpeed = 10f;
    const float FlareVariationSpeed = 3.4906585f; // 200 degrees per second

    public GameObject CharingEffectPrefab;

    GameObject mChargingEffect;

    /// <summary>
    /// Eased charge in 0..1; it reaches a requested value at 3 units per second, so 0 to 1 takes
    /// about a third of a second.
    /// </summary>
    float mCharge;
    float mFlareRotation;
    Light mLight;

    Transform mCanoonTransform;

    LineRenderer mLineRenderer;
    float mTrajectoryAlpha;

    public override void Charge(float charge, Transform canoon, Color color, Vector3 localPosiition)
    {
        mCharge = Mathf.MoveTowards(mCharge, charge, Time.deltaTime * 3f);
        mCanoonTransform = canoon;

        // Exact zero is reachable because MoveTowards lands on its target.
        if (mCharge == 0f)
        {
            if(mChargingEffect)
            {
                mChargingEffect.SetActive(false);
            }
        }
        else
        {
            // Created once and reused; later calls only toggle it, so the parent and local
            // position come from the first call.
            if(mChargingEffect == null)
            {
                mChargingEffect = GameObject.Instantiate(CharingEffectPrefab);
                mChargingEffect.transform.SetParent(canoon, false);
                mChargingEffect.transform.localPosition = localPosiition;
                mLight = mChargingEffect.GetComponentInChildren<Light>();
                mLineRenderer = mChargingEffect.GetComponent<LineRenderer>();
            }

            mChargingEffect.SetActive(true);
        }
    }

    /// <summary>
    /// Runs only after the flare exists, which Charge creates on the first non-zero charge.
    /// </summary>
    void LateUpdate()
    {
        if (mChargingEffect != null)
        {
            // Flare rotation
            mFlareRotation += mCharge * FlareRotationSpeed * Time.deltaTime;

            // Flare orientation
            Quaternion rotation = Cameraman.Instance.Camera.transform.rotation;
            // The flare copies the camera's rotation and then rolls around its own view axis, and
            // the roll speeds up with charge.
            rotation *= Quaternion.Euler(0f, 0f, mFlareRotation);
            mChargingEffect.transform.rotation = rotation;

            // Get flare material
            Color tintColor = new Color(0.5f, 0.5f, 0.5f, mCharge * (FlareFullChargeAlpha + mCharge * FlareAlphaVariation * Mathf.Sin(mFlareRotation * FlareVariationSpeed)));
            // sharedMaterial is the material asset itself, so the tint applies to every renderer
            // that uses it.
            Material mat = mChargingEffect.GetComponent<Renderer>().sharedMaterial;
            mat.SetColor("_TintColor", tintColor);

            // Flare Scale
            float flareSize = FlareSize + mCharge * mCharge * FlareSizeVariation * Mathf.Sin(mFlareRotation * FlareVariationSpeed);
            // At full charge the flare is about 2 units tall, within ±0.05, and its width keeps
            // the texture's aspect ratio, so a 256×128 texture gives about 4×2.
            mChargingEffect.transform.localScale = new Vector3(mCharge * flareSize * mat.mainTexture.width / mat.mainTexture.height, mCharge * flareSize, 1f);

            // Light intensity
            mLight.intensity = 3f + mCharge;
        }
    }

    public override void PostIkUpdate(Actor owner)
    {
        // Display the trajectory while fully charged.
        float trajectoryAlpha = 0f;
        // A charge of 1 can only exist after Charge ran with a non-zero value, so the effect and
        // its LineRenderer are already set.
        if(mCharge >= 1f)
        {
            mLineRenderer.enabled = true;

            List<Vector3> trajectory = new List<Vector3>();
            Vector3 trajectoryPosition = mChargingEffect.transform.position;
            trajectory.Add(trajectoryPosition);

            // Trajectory visualization is done by step integration of the projectile equations of motion.
            float rungeKuttaInitialSpeed = mCharge + .5f;
            // At full charge the initial speed is 1.5, giving (12 + 36) × 0.01 = 0.48 units per
            // step.
            float rungeKuttaHorizontalSpeedConst = (12f + rungeKuttaInitialSpeed * 24f) * .01f;
            Vector3 rungeKuttaHorizontalSpeed = mCanoonTransform.forward;
            // Weapon levels 1 and 2 steepen the launch by scaling only the vertical part of the
            // cannon's forward vector, which also makes it slightly faster.
            if(HUD.Instance.WeaponLevelNumber == 1)
            {
                rungeKuttaHorizontalSpeed.y *= 1.5f;
            }
            else if (HUD.Instance.WeaponLevelNumber == 2)
            {
                rungeKuttaHorizontalSpeed.y *= 1.75f;
            }
            rungeKuttaHorizontalSpeed *= rungeKuttaHorizontalSpeedConst;

            // Each step adds 0.0032 of downward speed, then moves the point by a fifth of the
            // velocity. The do-while adds at least one point, and the loop ends once the arc drops
            // 10 units below the muzzle; an upward launch adds many points first.
            do
            {
                rungeKuttaHorizontalSpeed += Vector3.down * .015999999f * .2f;
                trajectoryPosition += rungeKuttaHorizontalSpeed * .2f;
                trajectory.Add(trajectoryPosition);
            }
            while (trajectoryPosition.y > mChargingEffect.transform.position.y - 10f);

            mLineRenderer.SetVertexCount(trajectory.Count);
            mLineRenderer.SetPositions(trajectory.ToArray());

            trajectoryAlpha = 1f;
        }

        // Linear fade in and out
        mTrajectoryAlpha = Mathf.MoveTowards(mTrajectoryAlpha, trajectoryAlpha, Time.deltaTime * 5f);
        
        // Checked here because this also runs before any charge has created the effect.
        if(mLineRenderer)
        {
            // The line fades from 15% of the current alpha at the muzzle to full alpha at its end.
            mLineRenderer.SetColors(new Color(1f, 1f, 1f, mTrajectoryAlpha * .15f), new Color(1f, 1f, 1f, mTrajectoryAlpha));
        }
    }
}
