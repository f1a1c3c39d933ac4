/*
 * Adds overheat feedback to the laser-aiming gun. Smoke emission follows the OverHeating flag and
 * a glow fades in and out. While aiming, the smoke is detached under the shared effect root, and
 * it goes back under its original parent when aiming stops.
 */
using UnityEngine;

public class TracerGun : LazerAimingGun
{
	private const float SmokeZOffset = 0.2f;

	public ParticleSystem OverHeatingSmoke;

	public MeshRenderer OverHeatingGlowRenderer;

	private Transform mSmokeParent;

	private Color mGlowColor;

	private float mGlowAlpha;

	/// <summary>
	/// Shader property id shared by all instances; Awake sets it before Start reads it.
	/// </summary>
	private static int mTintColor;

	private void Awake()
	{
		mTintColor = Shader.PropertyToID("_TintColor");
	}

	protected override void Start()
	{
		base.Start();
		mSmokeParent = OverHeatingSmoke.transform.parent;
		OverHeatingSmoke.enableEmission = false;
		mGlowColor = OverHeatingGlowRenderer.material.GetColor(mTintColor);
		// Peak glow alpha; each frame it is multiplied by the faded mGlowAlpha.
		mGlowColor.a = 0.3f;
	}

	protected override void Update()
	{
		base.Update();
		OverHeatingSmoke.enableEmission = OverHeating;
		// Eases mGlowAlpha toward 1 or 0 at a rate of 2 per second; starting from 0 at 60 fps, the
		// first overheating frame adds about 0.033.
		mGlowAlpha += (OverHeating ? 1f - mGlowAlpha : -mGlowAlpha) * Time.deltaTime * 2f;
		OverHeatingGlowRenderer.sharedMaterial.SetColor(mTintColor, new Color(mGlowColor.r, mGlowColor.g, mGlowColor.b, mGlowColor.a * mGlowAlpha));
	}

	public override void PostIkUpdate(Actor owner)
	{
		base.PostIkUpdate(owner);
		// The smoke is placed 0.2 units ahead along the gun's forward axis and follows its
		// rotation.
		OverHeatingSmoke.transform.parent = Effect.Root;
		OverHeatingSmoke.transform.position = base.transform.position + base.transform.forward * SmokeZOffset;
		OverHeatingSmoke.transform.rotation = base.transform.rotation;
	}

	public override void AimingStop(ref OutcastBridge.cmdActorUpdate actorUpdate)
	{
		base.AimingStop(ref actorUpdate);
		// Restores the original parent saved in Start and resets the local pose.
		OverHeatingSmoke.transform.parent = mSmokeParent;
		OverHeatingSmoke.transform.localPosition = Vector3.zero;
		OverHeatingSmoke.transform.localRotation = Quaternion.identity;
	}
}
