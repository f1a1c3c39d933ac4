/*
 * Pulses the color of Images, and optionally of child Texts, between BaseColor and BlinkingColor
 * each frame, and restores BaseColor on disable. The targets are gathered once in Start, so
 * children added later are not affected.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkImagesColor : MonoBehaviour
{
    private const float RotationSpeed = 10f;

    public Color BaseColor;
    public Color BlinkingColor;
    public bool BlinkText;
    public bool ApplyToChildrens = true;

    private Image[] mImages;
    private Text[] mTextes;
    private float mRotation;

    private void Start()
    {
        if (ApplyToChildrens)
        { 
            mImages = GetComponentsInChildren<Image>();
        }
        else
        {
            // With ApplyToChildrens off, only the first Image found on this object or its children
            // blinks.
            mImages = new Image[] { GetComponentInChildren<Image>() };
        }
        if (BlinkText)
        {
            mTextes = GetComponentsInChildren<Text>();
        }
    }

    private void OnEnable()
	{
        // Resetting the phase makes every enable start from BaseColor.
        mRotation = 0f;
    }

    private void OnDisable()
	{
        if (mImages != null)
        {
            foreach (var lImage in mImages)
            {
                lImage.color = BaseColor;
            }
        }
        if (mTextes != null)
        {
            foreach (var lText in mTextes)
            {
                lText.color = BaseColor;
            }
        }
    }

    private void Update ()
    {
        mRotation += RotationSpeed * Time.deltaTime;
        // Color.Lerp clamps t to 0..1, so the negative half of the sine holds BaseColor; at speed
        // 10 one cycle lasts about 0.63 s, about half of it tinted.
        Color lColor = Color.Lerp(BaseColor, BlinkingColor, Mathf.Sin(mRotation));

        if (mImages != null)
        {
            foreach (var lImage in mImages)
            {
                lImage.color = lColor;
            }
        }
        if (mTextes != null)
        {
            foreach (var lText in mTextes)
            {
                lText.color = lColor;
            }
        }

    }
}
