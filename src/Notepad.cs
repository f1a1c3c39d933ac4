using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Notepad : MonoBehaviour, IDragHandler
{
    public bool IsLexicon;
	public GameObject ColumnPrefab;
	public Transform ColumnsRoot;
	public Transform Content;
	public ScrollRect ScrollRect;
	static public Notepad NotepadInstance;
	static public Notepad LexiconInstance; 	// we need two instances since the same Notepad script is used for notepad and lexicon

	NotepadColumn[] mColumns;
	OutcastBridge.NotepadTopics[] mTopicOrder = {   OutcastBridge.NotepadTopics.Snow,
													OutcastBridge.NotepadTopics.Temples,
													OutcastBridge.NotepadTopics.Marshes,
													OutcastBridge.NotepadTopics.Forest,
													OutcastBridge.NotepadTopics.Town,
													OutcastBridge.NotepadTopics.Mountain,
													OutcastBridge.NotepadTopics.General }; // this is the order of topics, from left to right

	const float ContentHeightMargin = 150f;
	const float ContentWidthMargin = 20f;
	const float VerticalScrollSpeed = 1000f;
	const float HorizontalScrollSpeed = 6000f;
	const float VerticalAutoRepeatDelay = 0.3f;

	bool mLeftInput;
	bool mRightInput;
	int mCurentColumn;
	float mLastHorizontalMove;

	bool mResetScrollingRequest;

    public void Initialize()
    {
		if (IsLexicon)
			LexiconInstance = this;
		else
			NotepadInstance = this;

		int columnsAmount = IsLexicon ? 26 : 7;
		mColumns = new NotepadColumn[columnsAmount];

		for (int i = 0; i < columnsAmount; i++)
		{
			GameObject go = GameObject.Instantiate(ColumnPrefab);
			go.transform.SetParent(ColumnsRoot, false);
			NotepadColumn column = go.GetComponent<NotepadColumn>();
			column.IsLexicon = IsLexicon;
			if (IsLexicon)
			{
				column.LexiconLetter = i;
				mColumns[i] = column;
			}
			else
			{
				column.NotepadTopic = mTopicOrder[i];
				// Columns are stored by topic value, not by display order, so AddNotepadEntry can
				// index directly by (int)topic; this needs the topic values to run from 0 to 6.
				mColumns[(int)column.NotepadTopic] = column;
			}
		}
    }

	public void Reset()
	{
		foreach (NotepadColumn column in mColumns)
			column.Reset();
	}

	public void OnShow()
	{
		foreach (NotepadColumn column in mColumns)	// always show columns even if they are empty (standard notepad)
			column.Show();

		mCurentColumn = 0;
		mResetScrollingRequest = true;
	}

	public void AddNotepadEntry(OutcastBridge.NotepadTopics topic, bool dimmed, string text)
	{
		mColumns[(int)topic].AddNotepadEntry(dimmed, text);
	}

	public void AddLexiconEntry(string word, string text)
	{
		// Maps the lowercased first letter to 0 to 25 ('a' is 97). An empty word or a first
		// character outside a to z throws.
		mColumns[word.ToLower()[0]-97].AddLexiconEntry(word, text);
	}

    void Update()
    {
		// OnShow only raises this flag, and the scroll position is reset here, on the next frame.
		if (mResetScrollingRequest)
		{
			mResetScrollingRequest = false;
			ScrollRect.verticalNormalizedPosition = 1f;
			ScrollRect.horizontalNormalizedPosition = 0f;
		}

		// compute max content height and width, taking visible columns only
		// (content height and width has size animation visual artifact otherwise)

		RectTransform scrollRectTransform = ScrollRect.transform as RectTransform;
		Vector3[] scrollRectCorners = new Vector3[4];
		scrollRectTransform.GetWorldCorners(scrollRectCorners);
		scrollRectCorners[0] = scrollRectTransform.InverseTransformPoint(scrollRectCorners[0]);	// bottom left to scroll content's local space
		scrollRectCorners[2] = scrollRectTransform.InverseTransformPoint(scrollRectCorners[2]);	// top right to scroll content's local space

		float maxHeight = float.MinValue;
		float maxWidth = float.MinValue;
		int visibleColumns = 0;

		foreach (NotepadColumn column in mColumns)
		{
			if (column.gameObject.activeInHierarchy)
			{
				visibleColumns++;
				Vector3[] columnCorners = new Vector3[4];
				(column.transform as RectTransform).GetWorldCorners(columnCorners);
				// The right edge of the rightmost visible column, in content space, sets the
				// content width.
				float width = Content.InverseTransformPoint(columnCorners[2]).x;	// top right to scroll content local space
				if (width > maxWidth)
					maxWidth = width;
				columnCorners[0] = scrollRectTransform.InverseTransformPoint(columnCorners[0]); // bottom left to scroll content's local space
				columnCorners[2] = scrollRectTransform.InverseTransformPoint(columnCorners[2]); // top right to scroll content's local space
				// Only columns overlapping the scroll view horizontally count toward the content
				// height.
				if (columnCorners[2].x >= scrollRectCorners[0].x && columnCorners[0].x <= scrollRectCorners[2].x)	// ScrollRect.horizontal == false doesn't work with animated content sizes
				{
					float height = column.ContentText.rectTransform.rect.height;
					if (height > maxHeight)
						maxHeight = height;
				}
			}
		}

		// apply size
		maxHeight += ContentHeightMargin;
		maxWidth += ContentWidthMargin;
		Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, maxHeight);
		Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth );

		// manual scroll (joypad)
		if (InputControler.Instance.IsUsingJoypad && visibleColumns > 0)
		{
			float inputX = InputControler.Instance.GetAxis(InputControler.AxisId.MenuX);
			float inputY = InputControler.Instance.GetAxis(InputControler.AxisId.MenuY);
			if (inputY < -0.5f)
				ScrollRect.verticalNormalizedPosition = Mathf.Min(ScrollRect.verticalNormalizedPosition + VerticalScrollSpeed / maxHeight * Time.deltaTime, 1f);
			if (inputY > 0.5f)
				ScrollRect.verticalNormalizedPosition = Mathf.Max(ScrollRect.verticalNormalizedPosition - VerticalScrollSpeed / maxHeight * Time.deltaTime, 0f);

			// Horizontal targets run from 0 to visibleColumns - 2; with 7 visible columns, column
			// 3 maps to 3 / 5 = 0.6.
			int lastColumn = visibleColumns - 2;
			bool wasRightInput = mRightInput;
			bool wasLeftInput = mLeftInput;
			mRightInput = inputX > 0.8f;
			mLeftInput = inputX < -0.8f;
			// A fresh press moves at once. A held direction repeats only after
			// VerticalAutoRepeatDelay, and the timer is shared with left moves.
			if (!wasRightInput || Time.time - mLastHorizontalMove > VerticalAutoRepeatDelay)
			{
				if (mRightInput && mCurentColumn < lastColumn)
				{
					mCurentColumn++;
					mLastHorizontalMove = Time.time;
					GUIManager.Instance.PlaySelectSound();
				}
			}
			if (!wasLeftInput || Time.time - mLastHorizontalMove > VerticalAutoRepeatDelay)
			{
				if (mLeftInput && mCurentColumn > 0)
				{
					mCurentColumn--;
					mLastHorizontalMove = Time.time;
					GUIManager.Instance.PlaySelectSound();
				}
			}
			// Guards against dividing by zero when lastColumn is 0 or less, which pins the view to
			// the left.
			ScrollRect.horizontalNormalizedPosition = Mathf.MoveTowards(ScrollRect.horizontalNormalizedPosition, lastColumn > 0 ? (float)mCurentColumn / lastColumn : 0f, HorizontalScrollSpeed / maxWidth * Time.deltaTime);
		}
    }

	public void OnDrag(PointerEventData data)
	{
		// hack to avoid jump from mouse pointer to selected button when released
		InputControler.Instance.IsUsingJoypad = false;
	}

}
