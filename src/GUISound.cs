/*
 * Sends this Button's clicks and the EventSystem's select events to GUIManager's click and select
 * sounds; Start needs a Button on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GUISound : MonoBehaviour, ISelectHandler
{
	private void Start()
	{
		Button lButton = GetComponent<Button>();
		lButton.onClick.AddListener(OnClick);
	}
	
	public void OnClick()
	{
		GUIManager.Instance.PlayClickSound();
	}
	
	public void OnSelect(BaseEventData eventData)
	{
		GUIManager.Instance.PlaySelectSound();
	}
}
