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
		GameObject gameObject = Object.Instantiate(ItemPrefab);
		PickupHUDItem component = gameObject.GetComponent<PickupHUDItem>();
		component.transform.SetParent(base.transform, false);
		component.Initialize(representationName);
		mItems.Add(component);
		Vector3 vector = Vector3.zero;
		foreach (PickupHUDItem mItem in mItems)
		{
			mItem.transform.localPosition = vector;
			vector.x += 130f;
		}
	}

	public void RemoveItem(PickupHUDItem item)
	{
		mItems.Remove(item);
	}

	public void RemoveAllItems()
	{
		System.Collections.Generic.List<PickupHUDItem> list = new System.Collections.Generic.List<PickupHUDItem>(mItems);
		foreach (PickupHUDItem item in list)
		{
			Object.Destroy(item.gameObject);
		}
	}

	public void OnO2Used()
	{
		AddItem("0O2");
		Object.Instantiate(EffectManager.Instance.PropDesintegrationEffectPrefab, Actor.Cutter.HeadTransform.position, Quaternion.identity);
		Board.Instance.AddMessage(I2.Loc.LocalizationManager.GetTermTranslation("O2Used"), 3f, Board.Flags.FromAdvisoryManager);
	}
}
