/*
 * Tracks the scene bullets the plugin spawns, indexed by the plugin's bullet id. SpawnBullet
 * instantiates a prefab and records the bullet and its type under that id, UpdateBullet copies
 * each plugin update into the bullet's transform, and DestroyBullet terminates the bullet. The
 * class also builds the layer masks bullets use for collisions and keeps the player's weapon level
 * from HUD updates, which selects perforator prefabs. Ids must stay below 1024, the size of both
 * id-indexed arrays.
 */
using UnityEngine;

public class WeaponManager : MonoBehaviour
{
	private const int MaximumaxBullets = 1024;

	public static WeaponManager Instance;

	public GameObject[] BulletPrefabs;

	public GameObject[] PerforatorBulletPrefabs;

	public LineRenderer AimingLazer;

	public GameObject AimingLazerDotGameObject;

	[HideInInspector]
	public int BulletsNumber;

	/// <summary>
	/// One slot per bullet id; the plugin's id is used directly as the index.
	/// </summary>
	[HideInInspector]
	public Bullet[] ActiveBullets = new Bullet[MaximumaxBullets];

	[HideInInspector]
	public int CurrentPlayerWeaponLevel;

	[HideInInspector]
	public LayerMask BulletCollisionsLayerMask;

	[HideInInspector]
	public LayerMask BulletCollisionsWhenGrabbedLayerMask;

	[HideInInspector]
	public LayerMask BulletWithoutActorsCollisionsLayerMask;

	[HideInInspector]
	public LayerMask BulletOnlyActorsCollisionsLayerMask;

	/// <summary>
	/// Type of the most recently spawned bullet; the per-id types live in mTypes.
	/// </summary>
	private OutcastBridge.BulletTypes mType;

	private OutcastBridge.BulletTypes[] mTypes = new OutcastBridge.BulletTypes[MaximumaxBullets];

	private void Awake()
	{
		Instance = this;
		// The full mask holds all static environment layers plus props, carts, actors and
		// monsters. The grabbed mask keeps only the four clipping layers and monsters, and the
		// last two split the environment from actors and monsters.
		BulletCollisionsLayerMask = LayerMask.GetMask("Static Environment - far clipping", "Static Environment - medium clipping", "Static Environment - close clipping", "Static Environment - very close clipping", "Static Environment - ignored by carts", "Static Environment - indoor", "Props", "Carts", "Actors", "Monsters");
		BulletCollisionsWhenGrabbedLayerMask = LayerMask.GetMask("Static Environment - far clipping", "Static Environment - medium clipping", "Static Environment - close clipping", "Static Environment - very close clipping", "Monsters");
		BulletWithoutActorsCollisionsLayerMask = LayerMask.GetMask("Static Environment - far clipping", "Static Environment - medium clipping", "Static Environment - close clipping", "Static Environment - very close clipping", "Static Environment - ignored by carts", "Static Environment - indoor");
		BulletOnlyActorsCollisionsLayerMask = LayerMask.GetMask("Actors", "Monsters");
	}

	public void UpdateFromPlugin(ref OutcastBridge.cmdHUDStatusUpdate status)
	{
		CurrentPlayerWeaponLevel = status.weaponLevelNumber;
	}

	public void SpawnBullet(int id, ref OutcastBridge.cmdBulletSpawn descriptor, System.IntPtr pOBullet)
	{
		mType = descriptor.bulletType;
		GameObject bulletGameObject;
		if (mType == OutcastBridge.BulletTypes.PerforatorGunBullet)
		{
			// Perforator prefabs are indexed by the current weapon level, so that array needs an
			// entry for every level; other types use their enum value as an index into
			// BulletPrefabs.
			bulletGameObject = Object.Instantiate(PerforatorBulletPrefabs[CurrentPlayerWeaponLevel], descriptor.pos, descriptor.rot);
		}
		else
		{
			bulletGameObject = Object.Instantiate(BulletPrefabs[(int)descriptor.bulletType], descriptor.pos, descriptor.rot);
		}
		Bullet bullet = bulletGameObject.GetComponent<Bullet>();
		bullet.pOBullet = pOBullet;
		bullet.Id = id;
		ActiveBullets[id] = bullet;
		mTypes[id] = mType;
		BulletsNumber++;
		// Types valued 5 or below, and crossbow bullets, get the player's Actor as owner; no owner
		// is assigned here for other types.
		if ((int)mType <= 5 || mType == OutcastBridge.BulletTypes.CrossbowGunBullet)
		{
			bullet.Owner = OutcastBridge.Instance.GetPlayerTranform().GetComponent<Actor>();
		}
	}

	public void DestroyBullet(int id, float time)
	{
		// Unity's object test also treats a destroyed bullet as absent.
		if (ActiveBullets[id])
		{
			ActiveBullets[id].GetComponent<Bullet>().Terminate(true);
		}
	}

	public void UpdateBullet(int id, ref OutcastBridge.cmdBulletUpdate state)
	{
		if (ActiveBullets[id] != null && !ActiveBullets[id].IsTerminated)
		{
			// Types valued above 5 have their position passed through the Cutter's shield Snap;
			// types 5 or below take the plugin position as is.
			if ((int)mTypes[id] > 5)
			{
				ActiveBullets[id].transform.position = Actor.Cutter.LinkedShield.Snap(state.pos);
			}
			else
			{
				ActiveBullets[id].transform.position = state.pos;
			}
			ActiveBullets[id].transform.rotation = state.rot;
			ActiveBullets[id].SecondaryPosition = state.secondary_pos;
			ActiveBullets[id].OnPostOutcastBridgeUpdate();
		}
	}
}
