/*
 * Lays out backpack items in a grid six wide and lets a joypad move a cursor over them, showing
 * the selected item's name and, for listed items, a localized description. Initialize must run
 * before AddItem. Reset clears the items and cursor state between fills. OnShow, which also runs
 * on enable, scrolls to the top, recounts lines and redraws the cursor. Items are stored row by
 * row in one list, so cell (x, y) is at index x + 6 * y.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class Backpack : MonoBehaviour
{
	/// <summary>
	/// Row width of the grid; GetItem, the line count and the bound checks in Update all derive
	/// from it.
	/// </summary>
	private const int MaximumItemsPerLine = 6;

	/// <summary>
	/// An axis value past this counts as a press, and one below the negative threshold releases the
	/// lock, giving hysteresis between the two.
	/// </summary>
	private const float InputAxisPositiveTreshold = 0.7f;

	private const float InputAxisNegativeTreshold = 0.3f;

	private const float MinimumIntervalBetweenCursorChange = 0.3f;

	public GameObject ItemPrefab;

	public ScrollRect ScrollRect;

	public GameObject ItemsRoot;

	public Text InformationText;

	/// <summary>
	/// Set whenever the cursor moves, and cleared by Update once three seconds have passed since
	/// the last move.
	/// </summary>
	[HideInInspector]
	public bool CursorChanged;

	public static Backpack Instance;

	private List<BackpackItem> mItems;

	private int mLineNumber;

	private int mCursorX;

	private int mCursorY;

	private int mPreviousCursorX;

	private int mPreviousCursorY;

	private bool mCursorInputLockX;

	private bool mCursorInputLockY;

	private float mLastCursorChanged;

	private int mItemIds;

	/// <summary>
	/// Keyed by the item's displayed name, with a localization term as the value; two of the names
	/// share one term.
	/// </summary>
	public static Dictionary<string, string> ItemsWithDescriptions;

	public bool Visible
	{
		get
		{
			return OnboardComputer.Instance.Visible && OnboardComputer.Instance.Mode == OnboardComputer.Modes.Backpack;
		}
	}

	public void Initialize()
	{
		Instance = this;
		mItems = new List<BackpackItem>();
	}

	public void Reset()
	{
		if (mItems != null)
		{
			foreach (BackpackItem item in mItems)
			{
				Object.Destroy(item.gameObject);
			}
			mItems.Clear();
		}
		mCursorX = 0;
		mCursorY = 0;
		mLineNumber = 0;
		// -1 means there is no previous cell, so the next UpdateCursor does not touch an item that
		// was just destroyed.
		mPreviousCursorX = -1;
		mPreviousCursorY = -1;
		mCursorInputLockX = false;
		mCursorInputLockY = false;
		mLastCursorChanged = float.MinValue;
		mItemIds = 0;
	}

	public void AddItem(ref OutcastBridge.cmdBackpackScreenAddEntry descriptor, string representationName, string helpText)
	{
		GameObject itemObject = Object.Instantiate(ItemPrefab);
		itemObject.transform.SetParent(ItemsRoot.transform, false);
		BackpackItem item = itemObject.GetComponent<BackpackItem>();
		mItems.Add(item);
		item.Initialize(ref descriptor, representationName, helpText);
		// Ids count up from zero in insertion order, restarting at each Reset.
		item.Id = mItemIds++;
	}

	private void UpdateCursor()
	{
		if (mItems.Count <= 0)
		{
			return;
		}
		// Redraws only when the cell has changed, so the repeat timer restarts only on real moves.
		if (mCursorX != mPreviousCursorX || mCursorY != mPreviousCursorY)
		{
			if (mPreviousCursorX != -1)
			{
				GetItem(mPreviousCursorX, mPreviousCursorY).ShowCursor(false);
			}
			BackpackItem item = GetItem(mCursorX, mCursorY);
			item.ShowCursor(true);
			string text = item.NameText.text;
			if (ItemsWithDescriptions.ContainsKey(text))
			{
				text = text + " - " + LocalizationManager.GetTermTranslation(ItemsWithDescriptions[text]);
			}
			InformationText.text = text;
			mPreviousCursorX = mCursorX;
			mPreviousCursorY = mCursorY;
			CursorChanged = true;
			mLastCursorChanged = Time.time;
		}
	}

	private BackpackItem GetItem(int x, int y)
	{
		return mItems[x + y * MaximumItemsPerLine];
	}

	private void OnEnable()
	{
		OnShow();
	}

	public void OnShow()
	{
		ScrollRect.normalizedPosition = new Vector2(0f, 1f);
		if (mItems.Count == 0)
		{
			mLineNumber = 0;
			return;
		}
		// Ceiling division: 14 items give 1 + 13 / 6 = 3 lines.
		mLineNumber = 1 + (mItems.Count - 1) / MaximumItemsPerLine;
		UpdateCursor();
	}

	private void Update()
	{
		if (!Visible || !InputControler.Instance.IsUsingJoypad)
		{
			return;
		}
		float menuX = InputControler.Instance.GetAxis(InputControler.AxisId.MenuX);
		float menuY = InputControler.Instance.GetAxis(InputControler.AxisId.MenuY);
		// A held stick moves the cursor once, then again only after 0.3 seconds have passed since
		// the last change; bringing the stick near the centre unlocks it at once.
		if (!mCursorInputLockX || Time.time - mLastCursorChanged > MinimumIntervalBetweenCursorChange)
		{
			// Moving right stops at the row end and at the last item of a partial row.
			if (menuX > InputAxisPositiveTreshold && mCursorX < MaximumItemsPerLine - 1 && mCursorX + 1 + mCursorY * MaximumItemsPerLine < mItems.Count)
			{
				mCursorX++;
				mCursorInputLockX = true;
				UpdateCursor();
			}
			if (menuX < -InputAxisPositiveTreshold && mCursorX > 0)
			{
				mCursorX--;
				mCursorInputLockX = true;
				UpdateCursor();
			}
		}
		if (!mCursorInputLockY || Time.time - mLastCursorChanged > MinimumIntervalBetweenCursorChange)
		{
			if (menuY > InputAxisPositiveTreshold && mCursorY < mLineNumber - 1)
			{
				mCursorY++;
				// Moving down into a shorter last row clamps to its last item. With 14 items,
				// cursor (4, 1) moves to y 2, index 16, so x drops by 16 - 14 + 1 = 3 to 1, which
				// is index 13.
				if (mCursorX + mCursorY * MaximumItemsPerLine >= mItems.Count)
				{
					mCursorX -= mCursorX + mCursorY * MaximumItemsPerLine - mItems.Count + 1;
				}
				mCursorInputLockY = true;
				UpdateCursor();
			}
			if (menuY < -InputAxisPositiveTreshold && mCursorY > 0)
			{
				mCursorY--;
				mCursorInputLockY = true;
				UpdateCursor();
			}
		}
		if (Mathf.Abs(menuX) < InputAxisNegativeTreshold)
		{
			mCursorInputLockX = false;
		}
		if (Mathf.Abs(menuY) < InputAxisNegativeTreshold)
		{
			mCursorInputLockY = false;
		}
		if (Time.time - mLastCursorChanged > 3f)
		{
			CursorChanged = false;
		}
	}

	static Backpack()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("HK-P12", "HK-P12");
		dictionary.Add("UZA-SH1", "UZA-SH1");
		dictionary.Add("SLNT-B", "SLNT-B");
		dictionary.Add("HAWK", "HAWK");
		dictionary.Add("LN-DUO", "LN-DUO");
		dictionary.Add("FT 74-X", "FT 74-X");
		dictionary.Add("F-LINK", "F-LINK");
		dictionary.Add("O2K-MINI", "O2K-MINI");
		dictionary.Add("EVD", "E.V.D.");
		dictionary.Add("E.V.D.", "E.V.D.");
		dictionary.Add("PROXI-130 HF", "PROXI-130 HF");
		dictionary.Add("UBIK-0A", "UBIK-0A");
		dictionary.Add("PPS", "PPS");
		dictionary.Add("MON", "MON");
		dictionary.Add("CLAPR-T", "CLAPR-T");
		dictionary.Add("THNDR-STP33", "THNDR-STP33");
		ItemsWithDescriptions = dictionary;
	}
}
