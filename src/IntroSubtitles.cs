/*
 * Shows localized intro subtitles timed against the voice track. Update compares the AudioSource
 * time with a table of start times in seconds, swaps in the next translated line, and clears it
 * after a delay that grows with its length.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroSubtitles : MonoBehaviour
{
    public Text LinkedText;

    [System.NonSerialized]
    public AudioSource AudioTrack;
    private class SubTitle
    {
        public float TimeCode;
        public string TextKey;
    }

    private int mCurrentSubTile;
    private float mStartTime;
    private float mClearTime;
    private bool mLast;

    private static readonly float[] mTimeCodes =
    {
          8f, 27f, 52f, 90f, 92f, 93f, 95f, 102f, 145f, 152f,
          153f, 161f, 162f, 164f, 167f, 176f, 177f, 182f, 187f, 201f,
          203f, 216f, 223f, 241f, 242f, 249f, 265f, 272f, 282f, 288f,
          290f, 294f, 296f, 299f, 301f, 305f, 307f, 309f, 314f, 318f,
          320f, 331f, 334f, 347f, 349f, 351f, 357f, 363f, 366f, 373f,
          378f, 382f, 394f, 396f, 403f, 411f, 412f, 414f, 417f, 419f,
          421f, 422f, 426f, 430f, 445f, 448f, 451f, 460f, 462f, 468f,
          471f, 472f, 478f
    };

    /// <summary>
    /// Resets all state each time the object is enabled, so a replay starts again from the first
    /// line.
    /// </summary>
    void OnEnable()
    {
        mCurrentSubTile = 0;
        mStartTime = Time.time;
        mLast = false;
        mClearTime = float.MaxValue;
        LinkedText.text = string.Empty;
    }

    void Update()
    {
        var time = AudioTrack.time;
        if (!mLast && time >= mTimeCodes[mCurrentSubTile])
        {
            // Term keys are one-based: index 0 loads the term IntroSub1.
            string text=I2.Loc.LocalizationManager.GetTermTranslation("IntroSub"+ (mCurrentSubTile+1));
            LinkedText.text = text;
            // A 40-character line shown at 8 s clears at 8 + 2 + 40 × 0.05 = 12 s, unless the next
            // line replaces it first.
            mClearTime = time + 2.0f + text.Length * 0.05f;

            mCurrentSubTile++;
            // Once past the last entry, mLast blocks further lookups, so the index never runs
            // beyond the table.
            if (mCurrentSubTile == mTimeCodes.Length)
            {
                mLast = true;
            }
        }

        if (time > mClearTime)
        {
            LinkedText.text = string.Empty;
        }
    }
}
