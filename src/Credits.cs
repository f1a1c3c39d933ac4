/*
 * Scrolls the credits upward at 80 units per second from 1080 units below. Once they have
 * travelled their own height plus 1080, the object hides itself, closes TheEnd and returns to the
 * main menu.
 */
using UnityEngine;

public class Credits : MonoBehaviour
{
	private RectTransform mRectTransform;
	
	private void OnEnable()
	{
		mRectTransform = (RectTransform)transform;
		mRectTransform.anchoredPosition = new Vector3(0f, -1080f, 0f);
	}
	
	private void LateUpdate ()
	{
		mRectTransform.anchoredPosition += Vector2.up * Time.deltaTime * 80f;
		if (mRectTransform.anchoredPosition.y > mRectTransform.sizeDelta.y + 1080f)
		{
			gameObject.SetActive(false);
			TheEnd.Instance.Close();
            OutcastBridge.Instance.GotoMainMenu();
		}
    }
}
