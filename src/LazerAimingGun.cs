using UnityEngine;

// A gun with a laser sight: the beam shows from the hot spot to what it hits while the owner's laser is on.
public class LazerAimingGun : Gun
{
	private const float LazerRange = 100f;

	public Transform Lazer;

	private Actor mOwner;

	protected override void Start()
	{
		base.Start();
		if (Lazer)
			Lazer.gameObject.SetActive(false);
	}

	protected virtual void Update()
	{
		if (Lazer)
			Lazer.gameObject.SetActive(mOwner && mOwner.LazerActive);
	}

	public override void PostIkUpdate(Actor owner)
	{
		mOwner = owner;
		if (!Lazer || !owner.LazerActive)
			return;
		Transform origin = HotSpot ? HotSpot : transform;
		RaycastHit hit;
		float length = Physics.Raycast(origin.position, origin.forward, out hit, LazerRange, Actor.StaticObstaclesLayerMask) ? Vector3.Distance(origin.position, hit.point) : LazerRange;
		Lazer.position = origin.position;
		Lazer.rotation = origin.rotation;
		Lazer.localScale = new Vector3(1f, 1f, length);
	}

	public override void AimingStop(ref OutcastBridge.cmdActorUpdate actorUpdate)
	{
		mOwner = null;
		if (Lazer)
			Lazer.gameObject.SetActive(false);
	}
}
