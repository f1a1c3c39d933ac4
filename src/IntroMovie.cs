/*
 * Plays the intro video from StreamingAssets on the HUD camera, with a voice track chosen
 * separately and optional subtitles. Play starts asynchronous preparation, and OnPrepareCompleted
 * then starts the video, voice clip and subtitles together. Update stops everything on Cancel, or
 * when the video has ended while the voice still runs, and sets Aborted. IsPreparing covers the
 * gap before the player reports playing, so IsPlaying stays true from Play onward.
 */
using UnityEngine;
using UnityEngine.Video;
using System.IO;
using UnityEngine.UI;

public class IntroMovie : MonoBehaviour
{
    public static IntroMovie Instance;

    public AudioSource LinkedAudioSource;
    public AudioClip EnglishAudioClip;
    public AudioClip FrenchAudioClip;
    public AudioClip GermanAudioClip;

    public Material VideoMaterialXB1;
    public Material VideoMaterialPS4;
    public Renderer QuadRenderer;
    public Camera LinkedCamera;
    public GameObject SubTitles;

    [System.NonSerialized]
    public bool Aborted = false;
    [System.NonSerialized]
    public bool IsPreparing = false;
    void ActivateSubTitles()
    {
        // The audio source is handed to the subtitles before they are activated, because their
        // Update reads its playback time every frame.
        SubTitles.GetComponentInChildren<IntroSubtitles>().AudioTrack = LinkedAudioSource;
        SubTitles.SetActive(OptionsManager.Instance.GetBool("Subtitles"));
    }
    private VideoPlayer LinkedVideoPlayer;

    public bool IsPlaying
    {
        get
        {
            return LinkedVideoPlayer.isPlaying || IsPreparing;
        }
    }

    void Awake()
    {
        Instance = this;
        LinkedVideoPlayer = gameObject.AddComponent<VideoPlayer>();
        LinkedVideoPlayer.prepareCompleted += OnPrepareCompleted;
        LinkedVideoPlayer.waitForFirstFrame = true;
        LinkedVideoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
        // The video's own audio is muted; the voice comes from LinkedAudioSource so its language
        // can be chosen separately.
        LinkedVideoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        LinkedVideoPlayer.aspectRatio = VideoAspectRatio.Stretch;
        LinkedVideoPlayer.playOnAwake = false;
    }

    void OnDestroy()
    {
        Instance = null;
        LinkedVideoPlayer.prepareCompleted -= OnPrepareCompleted;
    }

    public void Play()
    {
        LinkedVideoPlayer.url = Path.Combine(Application.streamingAssetsPath, "Intro.mp4");
        LinkedVideoPlayer.targetCamera = GUIManager.Instance.HUDCamera;
        LinkedVideoPlayer.Prepare();
        IsPreparing = true;
    }

    void OnPrepareCompleted(VideoPlayer player)
    {
        LinkedVideoPlayer.Play();

        // A language outside these three leaves the source's current clip in place.
        switch ((OptionsManager.Langages)OptionsManager.Instance.GetInt("Voices"))
        {
            case OptionsManager.Langages.English:
                LinkedAudioSource.clip = EnglishAudioClip;
                break;
            case OptionsManager.Langages.French:
                LinkedAudioSource.clip = FrenchAudioClip;
                break;
            case OptionsManager.Langages.German:
                LinkedAudioSource.clip = GermanAudioClip;
                break;
        }
        LinkedAudioSource.Play();
        ActivateSubTitles();
        IsPreparing = false;
    }

    public void Stop()
    {
        LinkedVideoPlayer.Stop();
        LinkedAudioSource.Stop();
        IsPreparing = false;
        SubTitles.SetActive(false);
    }

    void Update()
    {
        // The second condition catches the video finishing while the voice clip is still playing.
        // Either case ends the intro and marks it Aborted.
        if ((InputControler.Instance.GetButtonDown(InputControler.ButtonId.Cancel) && IsPlaying) || (LinkedAudioSource.isPlaying && !LinkedVideoPlayer.isPlaying))
        {
            Stop();
            Aborted = true;
        }
    }
}
