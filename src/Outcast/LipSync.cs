using System;
using UnityEngine;

namespace Outcast
{
    public class SAPIResult
    {
        /// <summary>
        /// List of all phonemes and their times.
        /// </summary>
        public PhonemeMarker[] phonemes;

        /// <summary>
        /// The number of results in this entire session. 
        /// Value -1 if the result is not a phoneme recognition.
        /// </summary>
        public Int32 numResults;

        /// <summary>
        /// The number of times we recognized the phrase in this entire session. 
        /// Value -1 if the result is not a phoneme recognition.
        /// </summary>
        public Int32 numRecognitions;

        /// <summary>
        /// The number of times we recognized a partial phrase in this entire session. 
        /// Value -1 if the result is not a phoneme recognition.
        /// </summary>
        public Int32 numHypothesis;

        /// <summary>
        /// The number of times we did NOT recognize the phrase in this entire session. 
        /// Value -1 if the result is not a phoneme recognition.
        /// </summary>
        public Int32 numFailures;

        /// <summary>
        /// The start of the recognized phrase in milliseconds
        /// </summary>
        public Int32 msStart;

        /// <summary>
        /// The end of the recognized phrase in milliseconds
        /// </summary>
        public Int32 msEnd;

        public SAPIResult()
        {
            phonemes = new PhonemeMarker[0];
            //The following are not relevant for Audio, so they are set to display not available
            numResults = 0;
            numRecognitions = 0;
            numHypothesis = 0;
            numFailures = 0;
            msStart = -1;
            msEnd = -1;
        }
    }

    [Serializable]
    public struct PhonemeMarker
    {
        [SerializeField]
        public Phoneme phoneme;
        [SerializeField]
        public float time;

        public PhonemeMarker(Phoneme ePhoneme, float eTime)
        {
            phoneme = ePhoneme;
            time = eTime;
        }
    }

    [Serializable]
    public class LipSyncData
    {
        [SerializeField]
        public string name;
        [SerializeField]
        public PhonemeMarker[] phonemes;

        public LipSyncData()
        {
        }

        public LipSyncData(string aName, PhonemeMarker[] aMarkers)
        {
            name = aName;
            phonemes = aMarkers;
        }
    }

    [AddComponentMenu("Outcast/LipSync")]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class LipSync : MonoBehaviour
    {
        public AudioSource audioSource;
        public LipSyncData lipSyncData;
        public Animator animator;
        public float restTime = 0.2f;
        public float restHoldTime = 0.1f;
        /// <summary>
        /// This table is indexed by the Phoneme enum value, so its order must follow that enum.
        /// </summary>
        public static Viseme[] PhonemeToViseme = new Viseme[]
        {
            Viseme.Rest,//None,   ///< no specific phoneme
            Viseme.E,//AE,     ///< cat
            Viseme.AI,//AX,     ///< about
            Viseme.E,//AA,     ///< odd
            Viseme.AI,//AO,     ///< ought 
            Viseme.U,//AW,     ///< cout
            Viseme.O,//AY,     ///< hide
            Viseme.U,//B,      ///< be
            Viseme.AI,//CH,     ///< cheese
            Viseme.AI,//D,      ///< dee
            Viseme.AI,//DH,     ///< thee
            Viseme.AI,//EH,     ///< Ed
            Viseme.O,//ER,     ///< earth
            Viseme.AI,//EY,     ///< ate
            Viseme.O,//F,      ///< fee
            Viseme.U,//G,      ///< green
            Viseme.L,//H,      ///< he
            Viseme.CDGKNRSThYZ,//IH,     ///< it
            Viseme.CDGKNRSThYZ,//IY,     ///< eat
            Viseme.WQ,//JH,     ///< gee
            Viseme.MBP,//K,      ///< key
            Viseme.CDGKNRSThYZ,//L,      ///< lee
            Viseme.CDGKNRSThYZ,//M,      ///< me
            Viseme.CDGKNRSThYZ,//N,      ///< knee
            Viseme.CDGKNRSThYZ,//NG,     ///< ping
            Viseme.CDGKNRSThYZ,//OW,     ///< oat
            Viseme.MBP,//OY,     ///< toy
            Viseme.CDGKNRSThYZ,//P,      ///< pee
            Viseme.CDGKNRSThYZ,//R,      ///< read
            Viseme.MBP,//S,      ///< sea
            Viseme.CDGKNRSThYZ,//SH,     ///< she	
            Viseme.CDGKNRSThYZ,//T,      ///< tea
            Viseme.CDGKNRSThYZ,//TH,     ///< theta
            Viseme.CDGKNRSThYZ,//UH,     ///< hood
            Viseme.FV,//UW,     ///< two
            Viseme.FV,//V,      ///< vee
            Viseme.CDGKNRSThYZ,//W,      ///< we
            Viseme.CDGKNRSThYZ,//Y,      ///< yield
            Viseme.CDGKNRSThYZ,//Z,      ///< zee
            Viseme.CDGKNRSThYZ,//ZH     ///< seizure
            Viseme.CDGKNRSThYZ
        };

        public bool isPlaying { get; private set; }
        private int lipsyncLayer;
        private int eyebrowsLayer;
        private static int[] visemeParams;
        private int curViseme = 0;
        private int nextViseme = 0;
        private float curBlending = 1.0f;
        private static int eyebrowXParam = 0;
        private static int eyebrowYParam = 0;
        private float eyebrowX = 0;
        private float eyebrowY = 0;
        private float eyebrowXTarget = 0;
        private float eyebrowYTarget = 0;
        private const float eyebrowXSpeed = 7.0f;
        private const float eyebrowYSpeed = 9.0f;
        private const float eyebrowXReleaseSpeed = 5.0f;
        private const float eyebrowYReleaseSpeed = 7.0f;
        private float lastEyebrowRandomTime = 0.0f;
        private static Vector2 eyebrowXRange = new Vector2(-10, 10);
        private static Vector2 eyebrowYRange = new Vector2(-10, 10);

        /// <summary>
        /// Awake disables the component, so it only updates after Play enables it.
        /// </summary>
        void Awake()
        {
            // Disable the component until playing starts.
            // This is important since multiple face may share the same animation channel.
            enabled = false;
        }

        void Start()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            if (animator == null)
            {
                animator = gameObject.GetComponentInChildren<Animator>();
            }
        }

        private void UpdateAnimator(float time)
        {
            // Lazily look up the params
            if (visemeParams == null)
            {
                // Viseme indices 0 to 9 must fit this array. The hashes are static and shared by
                // every instance.
                visemeParams = new int[10];
                for (int i = 0; i < 10; i++)
                {
                    visemeParams[i] = Animator.StringToHash("Viseme" + i.ToString());
                }
                eyebrowXParam = Animator.StringToHash("EyebrowX");
                eyebrowYParam = Animator.StringToHash("EyebrowY");
            }

            // Zero last frame's pair before picking a new one, so only the current pair of viseme
            // parameters carries any weight.
            animator.SetFloat(visemeParams[curViseme], 0);
            animator.SetFloat(visemeParams[nextViseme], 0);
            curViseme = 0;
            nextViseme = 0;
            curBlending = 1;

            if (lipSyncData.phonemes.Length < 1)
            {
                return;
            }

            // Before the first marker the mouth blends from viseme 0 into the first marker's
            // viseme. For example, with the first marker at 0.2 and time 0.05, curBlending = 1 -
            // 0.15 / 0.2 = 0.25. A first marker at 0 skips the division and gives full weight.
            if (time <= lipSyncData.phonemes[0].time)
            {
                curBlending = lipSyncData.phonemes[0].time > 0 ? 1.0f - (lipSyncData.phonemes[0].time - time) / lipSyncData.phonemes[0].time : 1.0f;
                curViseme = 0;
                nextViseme = (int)PhonemeToViseme[(int)lipSyncData.phonemes[0].phoneme];
            }
            else
            {
                // Markers are expected in ascending time order. Past the last marker no pair
                // matches, so the result stays at viseme 0 with full weight.
                for (int i = 0; i < lipSyncData.phonemes.Length - 1; i++)
                {
                    if (time >= lipSyncData.phonemes[i].time && time <= lipSyncData.phonemes[i + 1].time)
                    {
                        float phonemeLength = lipSyncData.phonemes[i + 1].time - lipSyncData.phonemes[i].time;
                        // This is the fraction of the way from marker i to marker i+1. For
                        // example, markers at 0.4 and 0.6 with time 0.45 give 0.05 / 0.2 = 0.25.
                        curBlending = (time - lipSyncData.phonemes[i].time) / phonemeLength;
                        curViseme = (int)PhonemeToViseme[(int)lipSyncData.phonemes[i].phoneme];
                        nextViseme = (int)PhonemeToViseme[(int)lipSyncData.phonemes[i + 1].phoneme];
                        break;
                    }
                }
            }

            // With one shared parameter, two writes would leave only curBlending, so that
            // parameter is given full weight instead.
            if (curViseme == nextViseme)
            {
                curBlending = 1.0f;
                animator.SetFloat(visemeParams[curViseme], curBlending);
            }
            else
            {
                animator.SetFloat(visemeParams[curViseme], 1.0f - curBlending);
                animator.SetFloat(visemeParams[nextViseme], curBlending);
            }

            // Procural animation for eyebrows
            if (eyebrowXParam != 0)
            {
                // Viseme 0 is the rest pose, so the eyebrows relax back to neutral.
                if (curViseme == 0)
                {
                    eyebrowXTarget = 0;
                    eyebrowYTarget = 0;
                    eyebrowX = Mathf.MoveTowards(eyebrowX, eyebrowXTarget, eyebrowXReleaseSpeed * Time.deltaTime);
                    eyebrowY = Mathf.MoveTowards(eyebrowY, eyebrowYTarget, eyebrowYReleaseSpeed * Time.deltaTime);
                }
                else
                {
                    // A new random eyebrow target is picked at most once per second while
                    // speaking.
                    if (Time.time - lastEyebrowRandomTime > 1.0f)
                    {
                        lastEyebrowRandomTime = Time.time;
                        eyebrowXTarget = UnityEngine.Random.Range(eyebrowXRange.x, eyebrowXRange.y);
                        eyebrowYTarget = UnityEngine.Random.Range(eyebrowYRange.x, eyebrowYRange.y);
                    }
                    eyebrowX = Mathf.MoveTowards(eyebrowX, eyebrowXTarget, eyebrowXSpeed * Time.deltaTime);
                    eyebrowY = Mathf.MoveTowards(eyebrowY, eyebrowYTarget, eyebrowYSpeed * Time.deltaTime);
                }
                animator.SetFloat(eyebrowXParam, eyebrowX);
                animator.SetFloat(eyebrowYParam, eyebrowY);
            }
        }

        void LateUpdate()
        {
            if (isPlaying)
            {
                // Fade in animation layers
                float layerWeight = animator.GetLayerWeight(lipsyncLayer);
                // At 4 per second, a layer at weight 0 reaches full weight in 0.25 s.
                if (layerWeight < 1.0f)
                {
                    layerWeight = Mathf.MoveTowards(layerWeight, 1.0f, Time.deltaTime * 4.0f);
                    animator.SetLayerWeight(lipsyncLayer, layerWeight);
                    if (eyebrowsLayer != 0)
                    {
                        animator.SetLayerWeight(eyebrowsLayer, layerWeight);
                    }
                }

                // Abort if audio source is null
                if (audioSource == null || audioSource.clip == null)
                {
                    Stop(false);
                    return;
                }

                // Run the phoneme graph and update animators
                Single normalizedTime = 0f;
                 // Marker times are fractions of the clip length, not seconds. For example, 1.5 s
                 // into a 3 s clip gives 0.5.
                 normalizedTime = audioSource.time / audioSource.clip.length;

                UpdateAnimator(normalizedTime);

                // Stop the update loop when the animation is over?
                if (!audioSource.isPlaying || normalizedTime >= 1.0f)
                {
                    Stop(false);
                }
            }
            else
            {
                // Layer 0 is the base layer and a missing layer is -1. visemeParams is null until
                // UpdateAnimator has run, so nothing fades before the first playback.
                if (lipsyncLayer > 0 && visemeParams != null)
                {
                    // At 0.5 per second, a full-weight layer fades out in 2 s, and then the
                    // component disables itself.
                    float layerWeight = Mathf.MoveTowards(animator.GetLayerWeight(lipsyncLayer), 0, 0.5f * Time.deltaTime);
                    if (layerWeight < Mathf.Epsilon)
                    {
                        animator.SetFloat(eyebrowXParam, 0);
                        animator.SetFloat(eyebrowYParam, 0);
                        layerWeight = 0;
                        enabled = false;
                    }
                    animator.SetLayerWeight(lipsyncLayer, layerWeight);
                    if (eyebrowsLayer != 0)
                    {
                        animator.SetLayerWeight(eyebrowsLayer, layerWeight);
                    }

                    curBlending = Mathf.MoveTowards(curBlending, 1, 0.5f * Time.deltaTime);

                    if (curViseme == nextViseme)
                    {
                        animator.SetFloat(visemeParams[curViseme], curBlending);
                    }
                    else
                    {
                        animator.SetFloat(visemeParams[curViseme], 1.0f - curBlending);
                        animator.SetFloat(visemeParams[nextViseme], curBlending);
                    }

                    if (eyebrowXParam != 0)
                    {
                        eyebrowX = Mathf.MoveTowards(eyebrowX, eyebrowXTarget, eyebrowXReleaseSpeed * Time.deltaTime);
                        eyebrowY = Mathf.MoveTowards(eyebrowY, eyebrowYTarget, eyebrowYReleaseSpeed * Time.deltaTime);
                        animator.SetFloat(eyebrowXParam, eyebrowX);
                        animator.SetFloat(eyebrowYParam, eyebrowY);
                    }
                }
            }
        }

        /** Play the lipsync data.
         */
        public void Play(LipSyncData dataFile, AudioSource aAudioSource, bool playAudio = true)
        {
            audioSource = aAudioSource;
            // If the animator is not initialized, lipsync does not start, but the audio still
            // plays when playAudio is true.
            if (animator.isInitialized)
            {
                enabled = true;
                // Layers are looked up once. A layer that was not found stays at -1 and is looked
                // up again on the next Play.
                if (lipsyncLayer <= 0)
                {
                    lipsyncLayer = animator.GetLayerIndex("Lipsync");
                    eyebrowsLayer = animator.GetLayerIndex("Eyebrows");
                }
                lipSyncData = dataFile;
                isPlaying = true;
                // Converts seconds into the same normalized clip time as the markers. For example,
                // 0.2 s of a 4 s clip gives 0.05. This needs a clip on the audio source.
                restTime = 0.2f / audioSource.clip.length;
                restHoldTime = 0.1f / audioSource.clip.length;
            }
            if (playAudio)
            {
                audioSource.Play();
            }
        }


        /** Stop the lipsync.
         */
        public void Stop(bool stopAudio)
        {
            // Acts only while playing and enabled, so repeat calls do nothing.
            if (isPlaying && enabled)
            {
                isPlaying = false;
                // Freezes the last pair as current-to-rest so the fade in LateUpdate blends it
                // toward viseme 0.
                curViseme = nextViseme;
                nextViseme = 0;
                if (stopAudio)
                {
                    audioSource.Stop();
                }
            }
        }

        /// <summary>
        /// time is normalized clip time, as in LateUpdate. Nothing happens while the component is
        /// disabled.
        /// </summary>
        public void PreviewAtTime(float time)
        {
            if (enabled)
            {
                UpdateAnimator(time);
            }
        }
    }

    /// <summary>
    /// Asset holding several LipSyncData entries.
    /// </summary>
    public class LipSyncDataPak : ScriptableObject
    {
        [SerializeField]
        public LipSyncData[] lipsyncData;
    }
}
