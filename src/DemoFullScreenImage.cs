/*
 * On Awake, hides the first Image found on this object or its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoFullScreenImage : MonoBehaviour
{
    private Image mImage;
	
	private float mAlphaTarget;
	
	private void Awake()
	{
		mImage = GetComponentInChildren<Image>();
		mImage.gameObject.SetActive(false);
	}
}
