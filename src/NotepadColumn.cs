/*
 * Collects numbered notepad entries or word-and-definition lexicon entries into one rich-text
 * string. Reset clears the string and sets the title, the Add methods append to it, and Show
 * copies it to the text and hides the column if nothing was added.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class NotepadColumn : MonoBehaviour
{
	public Text TitleText;
	public Text ContentText;

	[HideInInspector]
	public bool IsLexicon;			// set from the parent Notepad script
	[HideInInspector]
	public OutcastBridge.NotepadTopics NotepadTopic; // filled by Notepad script
	[HideInInspector]
	public int LexiconLetter;		// filled by Notepad script

	string mContent;
	int mEntryCounter;

	public void Reset()
	{
		mContent = string.Empty;
		mEntryCounter = 0;
		// Lexicon columns are titled by letter index: 0 gives "A" and 2 gives "C".
		if (IsLexicon)
			TitleText.text = ((char)(LexiconLetter + 65)).ToString();
		else
			TitleText.text = LocalizationManager.GetTermTranslation("NotePad" + NotepadTopic.ToString());
	}

	public void AddNotepadEntry(bool dimmed, string entry)
	{
		mEntryCounter++;
		if (mEntryCounter > 1)
			mContent += "\n\n";
		// The number prefix always uses the dimmed colour; for an undimmed entry that span is
		// closed early, so only the entry text is bright.
		mContent += "<color=#ffffff88>" + mEntryCounter + ") ";
		if (!dimmed)
			mContent += "</color><color=#ffffffff>";
		mContent += entry + "</color>";
	}

	public void AddLexiconEntry(string word, string text)
	{
		mEntryCounter++;
		if (mEntryCounter > 1)
			mContent += "\n\n";
		mContent += "<color=#ffffffff>" + word + "</color>\n<color=#dddddddd>" + text + "</color>";
	}

	public void Show()
	{
		ContentText.text = mContent;
		gameObject.SetActive( ! string.IsNullOrEmpty(mContent));
	}
}
