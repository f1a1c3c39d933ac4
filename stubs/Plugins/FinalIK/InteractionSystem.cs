// Stand-in for the FinalIK InteractionSystem and FullBodyBipedEffector (RootMotion FinalIK): see README.md.
using UnityEngine;

namespace RootMotion.FinalIK
{
    /// <summary>
    /// Only the two hands exist here, as 0 and 1, so they index mInteractions directly; FinalIK's
    /// enum also lists body, shoulder, thigh and foot effectors.
    /// </summary>
    public enum FullBodyBipedEffector
    {
        LeftHand,
        RightHand
    }

    // Each effector's interaction runs on a timer (Time.deltaTime * speed a LateUpdate) through the
    // InteractionObject's events: pickUp raises OnInteractionPickUp, pause holds the timer and raises
    // OnInteractionPause until a resume; at the object's length it stops and raises OnInteractionStop.
    public class InteractionSystem : MonoBehaviour
    {
        public delegate void InteractionDelegate(FullBodyBipedEffector effectorType, InteractionObject interactionObject);

        public float speed = 1f;
        public FullBodyBipedIK ik;
        public InteractionDelegate OnInteractionPickUp;
        public InteractionDelegate OnInteractionPause;
        public InteractionDelegate OnInteractionStop;

        readonly Interaction[] mInteractions = { new Interaction(), new Interaction() };

        class Interaction
        {
            public InteractionObject interactionObject;
            public float timer;
            public bool paused;
            public bool[] triggered;

            public bool inInteraction
            {
                get { return interactionObject != null; }
            }
        }

        public bool inInteraction
        {
            get
            {
                foreach (Interaction i in mInteractions)
                {
                    if (i.inInteraction && !i.paused)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected virtual void Start()
        {
            if (ik == null)
            {
                ik = GetComponent<FullBodyBipedIK>();
            }
        }

        /// <summary>
        /// Only the timers advance here. FinalIK blends ik's effector positions and weights toward
        /// the interaction targets, while this stub never touches ik beyond the null check.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (ik == null)
            {
                return;
            }
            for (int e = 0; e < mInteractions.Length; e++)
            {
                UpdateInteraction((FullBodyBipedEffector)e);
            }
        }

        public bool StartInteraction(FullBodyBipedEffector effectorType, InteractionObject interactionObject, bool interrupt)
        {
            Interaction i = mInteractions[(int)effectorType];
            if (ik == null || interactionObject == null || (i.inInteraction && !interrupt))
            {
                return false;
            }
            i.interactionObject = interactionObject;
            i.timer = 0f;
            i.paused = false;
            i.triggered = new bool[interactionObject.events != null ? interactionObject.events.Length : 0];
            return true;
        }

        public bool StopInteraction(FullBodyBipedEffector effectorType)
        {
            Interaction i = mInteractions[(int)effectorType];
            InteractionObject interactionObject = i.interactionObject;
            i.interactionObject = null;
            i.paused = false;
            i.timer = 0f;
            if (interactionObject == null)
            {
                return false;
            }
            if (OnInteractionStop != null)
            {
                OnInteractionStop(effectorType, interactionObject);
            }
            return true;
        }

        public void StopAll()
        {
            for (int e = 0; e < mInteractions.Length; e++)
            {
                StopInteraction((FullBodyBipedEffector)e);
            }
        }

        public void ResumeAll()
        {
            foreach (Interaction i in mInteractions)
            {
                i.paused = false;
            }
        }

        public bool IsPaused()
        {
            return IsPaused(FullBodyBipedEffector.LeftHand) || IsPaused(FullBodyBipedEffector.RightHand);
        }

        public bool IsPaused(FullBodyBipedEffector effectorType)
        {
            Interaction i = mInteractions[(int)effectorType];
            return i.inInteraction && i.paused;
        }

        public float GetProgress(FullBodyBipedEffector effectorType)
        {
            Interaction i = mInteractions[(int)effectorType];
            return i.inInteraction && i.interactionObject.length > 0f ? i.timer / i.interactionObject.length : 0f;
        }

        void UpdateInteraction(FullBodyBipedEffector effectorType)
        {
            Interaction i = mInteractions[(int)effectorType];
            InteractionObject interactionObject = i.interactionObject;
            if (interactionObject == null || i.paused)
            {
                return;
            }
            i.timer += Time.deltaTime * speed;
            bool pickUp = false;
            bool pause = false;
            InteractionObject.InteractionEvent[] events = interactionObject.events;
            for (int n = 0; n < i.triggered.Length; n++)
            {
                if (!i.triggered[n] && events[n].time < i.timer)
                {
                    i.triggered[n] = true;
                    if (events[n].pickUp || events[n].pause)
                    {
                        i.timer = Mathf.Min(i.timer, events[n].time);
                    }
                    pickUp |= events[n].pickUp;
                    pause |= events[n].pause;
                }
            }
            // A pick-up only raises the callback here; FinalIK also parents the object to the
            // hand.
            if (pickUp && OnInteractionPickUp != null)
            {
                OnInteractionPickUp(effectorType, interactionObject);
            }
            // A callback may have stopped or replaced this interaction.
            if (pause && i.interactionObject == interactionObject)
            {
                i.paused = true;
                if (OnInteractionPause != null)
                {
                    OnInteractionPause(effectorType, interactionObject);
                }
            }
            if (i.interactionObject == interactionObject && i.timer >= interactionObject.length)
            {
                StopInteraction(effectorType);
            }
        }
    }
}
