/*
 * Shows pickup icons in a row along the x axis, adding each new icon and laying the row out again.
 * Items remove themselves from the list when destroyed, and OnO2Used is one case that adds an icon
 * along with an effect and a message.
 */
using UnityEngine;

public class PickupHUD : MonoBehaviour
{
	private const float ItemSpacing = 130f;

	public GameObject ItemPrefab;

	public static PickupHUD Instance;

	private System.Collections.Generic.List<PickupHUDItem> mItems;

	private void Awake()
	{
		Instance = this;
		mItems = new System.Collections.Generic.List<PickupHUDItem>();
	}

	public void AddItem(string representationName)
	{
		PickupHUDItem newItem = Object.Instantiate(ItemPrefab).GetComponent<PickupHUDItem>();
		newItem.transform.SetParent(base.transform, false);
		newItem.Initialize(representationName);
		mItems.Add(newItem);
		// All items are laid out again from x = 0 in steps of 130, so the third item lands at x =
		// 260; removals do not shift the others until the next add.
		Vector3 position = Vector3.zero;
		foreach (PickupHUDItem item in mItems)
		{
			item.transform.localPosition = position;
			position.x += ItemSpacing;
		}
	}

	public void RemoveItem(PickupHUDItem item)
	{
		mItems.Remove(item);
	}

	public void RemoveAllItems()
	{
		// Goes over a copy, because each destroyed item's OnDestroy calls RemoveItem, which
		// changes mItems.
		foreach (PickupHUDItem item in new System.Collections.Generic.List<PickupHUDItem>(mItems))
		{
			Object.Destroy(item.gameObject);
		}
	}

	public void OnO2Used()
	{
		AddItem("0O2");
		Object.Instantiate(EffectManager.Instance.PropDesintegrationEffectPrefab, Actor.Cutter.HeadTransform.position, Quaternion.identity);
		// The message shows for 3 seconds.
		Board.Instance.AddMessage(I2.Loc.LocalizationManager.GetTermTranslation("O2Used"), 3f, Board.Flags.FromAdvisoryManager);
	}
}
