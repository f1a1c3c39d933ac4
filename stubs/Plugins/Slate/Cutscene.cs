// Stand-in for Slate.Cutscene (Slate cinematic sequencer): see README.md.
using UnityEngine;

namespace Slate
{
    // The sequence itself is an asset that is not here: it is active from Play until Stop
    // (paused or not), and nothing plays; its camera track hands the view to the director camera meanwhile.
    public class Cutscene : MonoBehaviour
    {
        bool mPlaying;

        public bool isActive
        {
            get { return mPlaying; }
        }

        public void Play()
        {
            mPlaying = true;
            DirectorCamera.current.Activate(true);
        }

        public void Stop()
        {
            mPlaying = false;
            DirectorCamera.current.Activate(false);
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }
    }
}
