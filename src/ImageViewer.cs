/*
 * Shows a sprite from the Images resources folder by name, loading it asynchronously while a
 * spinning wait indicator is visible. Show starts or cancels a load, and Update polls the pending
 * request, swapping the spinner for the image once it completes.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ImageViewer : MonoBehaviour
{
	public static ImageViewer Instance;

	public string[] ImageNames;

	public Image ImageView;
	public Transform WaitImage;

	ResourceRequest mResourceRequest;
	Vector3 mWaitAngles;

	void Awake()
	{
		Instance = this;
	}

	public void Show(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			// Dropping the request stops Update from showing a load that finishes later.
			mResourceRequest = null;
			ImageView.sprite = null;
			ImageView.gameObject.SetActive(false);
			WaitImage.gameObject.SetActive(false);
		}
		else
		{
			ImageView.sprite = null;
			ImageView.gameObject.SetActive(false);
			WaitImage.gameObject.SetActive(true);

			mWaitAngles = Vector3.zero;
            WaitImage.transform.eulerAngles = mWaitAngles;

            // Replacing an earlier pending request means that request's result is never shown.
            mResourceRequest = Resources.LoadAsync<Sprite>(Path.Combine("Images", name));
		}
	}

    void Update()
	{
        if (mResourceRequest != null)
        {
            if(mResourceRequest.isDone)
            {
				ImageView.sprite = mResourceRequest.asset as Sprite;
				ImageView.gameObject.SetActive(true);
				WaitImage.gameObject.SetActive(false);
				mResourceRequest = null;
            }
            else
            {
                // Spins the wait indicator one full turn per second of frame time.
                mWaitAngles.z += Time.deltaTime * 360;
                WaitImage.transform.eulerAngles = mWaitAngles;
            }
        }
    }
}
