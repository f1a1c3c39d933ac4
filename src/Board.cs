/*
 * Shows one timed text message on a UI panel and adds a parenthetical definition after recognised
 * words. AddMessage handles two sentinel messages, drops messages while fly mode, the full-screen
 * map or the backpack is open, and skips a OneTime repeat of the current text. It then rebuilds
 * the text word by word. Update fades the panel and clears it when the stored clear time passes,
 * or at once in fly mode, scope mode or while the full-screen map is visible. It also narrows the
 * panel while the map or the right HUD panel shows. The Awake subscription also clears the board
 * whenever a dialog ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Board : MonoBehaviour
{
    /// <summary>
    /// Bitmask of message options; only OneTime is tested in this class.
    /// </summary>
    [Flags]
    public enum Flags
    {
        OneTime = 0x01,
        FromAdvisoryManager = 0x02
    }

    /// <summary>
    /// Right anchor (anchorMax.x) of the panel: 1 normally, 0.55 while the map or the right HUD
    /// panel is visible.
    /// </summary>
    private const float MaxAnchorX = 1f;
    private const float MaxAnchorXWithMap = 0.55f;
    public Text Text;
    /// <summary>
    /// Set in Awake, so the most recently awakened board is the one other code reaches.
    /// </summary>
    public static Board Instance;

    private RectTransform mRectTransform;
    private InOutAnimation mInOutAnimation;
    private float mClearTime;
    /// <summary>
    /// Last accepted message after trailing-space trimming and before annotation; compared by the
    /// OneTime check and reset by ClearMessage.
    /// </summary>
    private string mMessage = string.Empty;
    /// <summary>
    /// Lowercase word mapped to the Time.time it was last annotated, giving each word its own
    /// cooldown.
    /// </summary>
    private Dictionary<string, float> mWordLastExplanationTime;
    private const float MinimumTimeBetweenSameWordExplanation = 60f;

    /// <summary>
    /// Keys are lowercase and looked up with the lowercased, punctuation-trimmed word; plural forms
    /// share their singular's localization key but keep separate cooldown entries.
    /// </summary>
    Dictionary<string, string> LexiconWordToKeys = new Dictionary<string, string>()
    {
        { "zorkin", "lx_zorkin_def"},
        { "helidium", "lx_helidium_def"},
        { "magwa", "lx_magwa_def"},
        { "fae", "lx_fae_fire_def"},
        { "gandha", "lx_gandha_land_def"},
        { "ka", "lx_ka_def"},
        { "eluee", "lx_eluee_water_def"},
        { "rammu", "lx_rammu_def"},
        { "hoti", "lx_hoti_def"},
        { "mool", "lx_mool_def"},
        { "krakit", "lx_krakit_def"},
        { "krakits", "lx_krakit_def"},
        { "gamor", "lx_gamor_def"},
        { "gamors", "lx_gamor_def"},
        { "twon-ha", "lx_twon_ha_def"},
        { "ventilope", "lx_ventilope_def"},
        { "ventilopes", "lx_ventilope_def"},
        { "sankaar", "lx_sankaar_def"},
        { "sankaars", "lx_sankaar_def"},
        { "sannegta", "lx_sannegta_def"},
        { "sannegtas", "lx_sannegta_def"},
        { "zeedog", "lx_zeedog_def"},
        { "zeedogs", "lx_zeedog_def"},
        { "booyat", "lx_booyat_def"},
        { "booyats", "lx_booyat_def"},
        { "daguerach", "lx_daguerach_def"},
        { "gorgor", "lx_gorgor_def"},
        { "achondar", "lx_achondar_def"},
        { "oogoobar", "lx_oogoobar_def"},
        { "oogoobars", "lx_oogoobar_def"},
        { "gwarat", "lx_gwarat_def"},
        { "faenea", "lx_faenea_def"},
        { "motazaar", "lx_motazaar_def"},
        { "okasankaar", "lx_okasankaar_def"},
        { "okaar", "lx_okaar_def"},
        { "okriana", "lx_okriana_def"},
        { "talanzaar", "lx_talanzaar_def"},
        { "cyana", "lx_cyana_def"},
        { "shamazaar", "lx_shamazaar_def"},
        { "ranzaar", "lx_ranzaar_def"},
        { "kizaar", "lx_kizaar_def"},
        { "shamaz", "lx_shamaz_def"},
        { "riss", "lx_riss_def"},
        { "essence", "lx_essence_def"},
        { "hazadess", "lx_hazadess_def"},
        { "yod", "lx_yod_def"},
        { "yods", "lx_yod_def"},
        { "kaful", "lx_kaful_def"},
        { "talan", "lx_talan_def"},
        { "talans", "lx_talan_def"},
        { "adelpha", "lx_adelpha_def"},
        { "seyat", "lx_ne_seyat_def"},
        { "lampe", "lx_lampe_def"},
        { "milea", "lx_milea_def"},
        { "sankra", "lx_sankra_def" },
        { "kazar", "lx_kazar_def"},
        { "rhan", "lx_fae_rhan_def" },
        { "zort", "lx_zort_def" },
        { "kroax", "lx_kroax_def" },
        { "daoka", "lx_daoka_def" },
        { "daokas", "lx_daoka_def" },
        { "zorkatraz", "lx_zorkatraz_def" },
        { "bok", "lx_bok_def" },
        { "boks", "lx_bok_def" },
    };

    private void Awake()
    {
        Instance = this;

        mRectTransform = GetComponent<RectTransform>();
        mInOutAnimation = GetComponent<InOutAnimation>();

        mWordLastExplanationTime = new Dictionary<string, float>();

        // Cameraman's event is static, so OnDestroy must unsubscribe or the event would keep
        // calling a destroyed board.
        Cameraman.OnShowDialogEvent += OnShowDialog;
    }

    private void OnDestroy()
    {
        Cameraman.OnShowDialogEvent -= OnShowDialog;
    }

    public void AddMessage(string message, float duration, Flags flag)
    {
		// Without a Cameraman, every message is ignored, the sentinel messages included.
		if (!Cameraman.Instance)
        {
            return;
        }

        // Sentinel messages are routed to TheEnd before the duration and visibility checks and are
        // never displayed.
        if (message == "TheEnd")
        {
            TheEnd.Instance.Show();
            return;
        }

        if (message == "CompletlyFinished")
        {
            TheEnd.Instance.CompletlyFinished();
            return;
        }

        // Enforces a 3 second minimum, e.g. a 1.5 s request is shown for 3 s.
        if (duration < 3f)
        {
            duration = 3f;            
        }

        // Trimmed before the OneTime comparison, so "Go " and "Go" count as the same text.
        message = message.TrimEnd(' ', '\t');

        // A dropped message is not stored in mMessage, so a later OneTime message with the same
        // text is still shown.
        if (Cameraman.Instance.IsInFlyMode || Map.Instance.FullScreenMapVisible || Backpack.Instance.Visible)
        {
            return;
        }

        // mMessage is updated for every accepted message, so a OneTime message is skipped only
        // when it equals the last accepted text, whatever flags that text had.
        if ((flag & Flags.OneTime) != 0 && mMessage == message)
        {
            return;
        }
        mMessage = message;

        // Splitting on single spaces means consecutive spaces yield empty words, which are emitted
        // as single spaces.
        var words = message.Split(' ');
        char[] trimeChars = new char[]{'.', ',', ';', '?', '!'};

        var needToSpaceCharacters = false;
        message = string.Empty;

        foreach (var word in words)
        {                   
            // Punctuation is trimmed only for lookup; the output keeps the original word, e.g.
            // "krakits," looks up "krakits" and is written as "krakits," followed by the
            // definition.
            string lWordWithoutTrim = word.Trim(trimeChars);
            // The role term is looked up with the word's original case plus "Role"; a non-empty
            // role takes precedence over the lexicon definition.
            string lWordRole = I2.Loc.LocalizationManager.GetTermTranslation(lWordWithoutTrim + "Role");
            string lLowercaseWord = lWordWithoutTrim.ToLower();

            // Right after an annotated word, the next word is written plainly even if it
            // qualifies, and that resets the flag.
            if (!needToSpaceCharacters)
            {
                if (LexiconWordToKeys.ContainsKey(lLowercaseWord) || !string.IsNullOrEmpty(lWordRole))
                {  
                    // Annotates only if the word was never annotated or was last annotated more
                    // than 60 s ago, e.g. annotated at t=10, plain at t=50, annotated again at
                    // t=71.
                    if (!mWordLastExplanationTime.ContainsKey(lLowercaseWord) || Time.time - mWordLastExplanationTime[lLowercaseWord] > MinimumTimeBetweenSameWordExplanation)
                    {
                        if (!string.IsNullOrEmpty(lWordRole))
                        {
                            message += word + " <color=#5CFFFFff><i><size=26>(" + lWordRole.ToLower() + ")</size></i></color> ";
                        }
                        else
                        {
                            message += word + " <color=#5CFFFFff><i><size=26>(" + OutcastBridge.Instance.Localize(LexiconWordToKeys[lLowercaseWord]).ToLower() + ")</size></i></color> ";
                        }
                        if (mWordLastExplanationTime.ContainsKey(lLowercaseWord))
                        {
                            mWordLastExplanationTime[lLowercaseWord] = Time.time;
                        }
                        else
                        {
                            mWordLastExplanationTime.Add(lLowercaseWord, Time.time);
                        }
                        needToSpaceCharacters = true;

                        continue;
                    }
                }  
            }
                            
            // Every word gets a trailing space, so the final text ends with one.
            message += word + " ";
            needToSpaceCharacters = false;
        }

        Text.text = message;

        // Read by Update; ClearMessage sets it to 0 to switch the timer off.
        mClearTime = Time.time + duration;

        mInOutAnimation.MustBeVisible = true;
    }

    public void ClearMessage()
    {
        Text.text = string.Empty;
        mMessage = string.Empty;
        mClearTime = 0f;
        mInOutAnimation.MustBeVisible = false;
    }

    /// <summary>
    /// Fade-out starts 0.5 s before the clear time: a 3 s message added at t=10 starts hiding at
    /// 12.5 and is cleared at 13.
    /// </summary>
    private void Update()
    {
        // Clears every frame while these modes last, so a message cannot survive them.
        if ((Cameraman.Instance && (Cameraman.Instance.IsInFlyMode || Cameraman.Instance.IsInScopeMode)) || Map.Instance.FullScreenMapVisible)
        {
            ClearMessage();
            return;
        }

        if (mClearTime > 0f)
        {
            if (Time.time >= mClearTime - 0.5f)
            {
                mInOutAnimation.MustBeVisible = false;
            }
            if (Time.time >= mClearTime)
            {
                ClearMessage();
            }
        }
        UpdateWidth();
    }

    private void OnEnable()
    {
        UpdateWidth();
    }

    private void UpdateWidth()
    {
        // Only the right anchor changes; anchorMin and other values stay as they are.
        if (Map.Instance && HUD.Instance)
        {
            Vector2 anchorMax = mRectTransform.anchorMax;
            anchorMax.x = Map.Instance.IsVisible || HUD.Instance.RightPanelBackgroundGameObject.activeInHierarchy ? MaxAnchorXWithMap : MaxAnchorX;
            mRectTransform.anchorMax = anchorMax;
        }
    }

    void OnShowDialog(bool isInDialog)
    {
        // Only the end of a dialog clears the board; entering one leaves the message as is.
        if (!isInDialog)
        {
            ClearMessage();
        }
    }
}
