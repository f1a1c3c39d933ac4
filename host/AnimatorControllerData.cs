// What an actor's animator controller asset gives its Animator (the assets are not here): the default state of each layer,
// the transitions Mecanim takes on a parameter or at the end of a state, and the animation events of the states' clips.
// The layers, states and StateMachineBehaviours themselves are declared on the Animator (ActorTemplates).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OutcastHost
{
    public class AnimatorControllerData : MonoBehaviour
    {
        [Serializable]
        public class Transition
        {
            public int Layer;
            public string From;      // null: any state but the destination
            public string To;
            public string Parameter; // null: at the end of From
            public bool Value = true;
            public bool Trigger;     // a trigger is used up by its transition
        }

        [Serializable]
        public class ClipEvent
        {
            public int Layer;
            public string State;     // null: wherever the clip named Clip plays (a clip of the plugin's anims)
            public string Clip;
            public float Time;       // normalized
            public bool Loop;        // the clip loops: the event fires in each cycle while the state lasts
            public string Function;
            public int Int;
            public string String;
        }

        public List<string> Layers = new List<string>();
        public List<string> Defaults = new List<string>();
        public List<Transition> Transitions = new List<Transition>();
        public List<ClipEvent> Events = new List<ClipEvent>();

        int[] mLastState;
        float[] mLastTime;

        // Mecanim evaluates after the scripts' Update; here the scripts' LateUpdate (this component comes last) has run too.
        void LateUpdate()
        {
            Animator animator = GetComponent<Animator>();
            Actor actor = GetComponent<Actor>();
            // The check waits until the Actor's ActiveStates exist, so an actor not yet
            // initialized has no state entered and no events fired.
            if (!animator || !animator.isActiveAndEnabled || (actor && actor.ActiveStates == null))
                return;
            // The arrays are sized on the first update, so Layers must be complete before then.
            if (mLastState == null)
            {
                mLastState = new int[Layers.Count];
                mLastTime = new float[Layers.Count];
            }
            for (int layer = 0; layer < Layers.Count; layer++)
            {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(layer);
                // A hash of 0 means the layer has no state yet: the default is entered, and no
                // events or transitions run that frame.
                if (info.fullPathHash == 0)
                {
                    if (layer < Defaults.Count && Defaults[layer] != null)
                        animator.EnterState(Defaults[layer], layer);
                }
                else
                {
                    // Events come first, so the events of a state being left this frame still
                    // fire.
                    FireEvents(animator, layer, info);
                    Take(animator, layer, info);
                }
                // This is re-read after a possible EnterState, so the next frame compares against
                // the state now current.
                info = animator.GetCurrentAnimatorStateInfo(layer);
                mLastState[layer] = info.fullPathHash;
                mLastTime[layer] = info.normalizedTime;
            }
        }

        bool IsIn(int layer, AnimatorStateInfo info, string state)
        {
            return info.fullPathHash == Animator.StringToHash(Layers[layer] + "." + state);
        }

        bool Plays(Animator animator, int layer, AnimatorStateInfo info, ClipEvent e)
        {
            if (e.State != null)
                return IsIn(layer, info, e.State);
            AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(layer);
            return clips.Length > 0 && clips[0].clip != null && clips[0].clip.name == e.Clip;
        }

        void Take(Animator animator, int layer, AnimatorStateInfo info)
        {
            foreach (Transition t in Transitions)
            {
                if (t.Layer != layer || (t.From != null ? !IsIn(layer, info, t.From) : IsIn(layer, info, t.To)))
                    continue;
                bool due = t.Parameter != null ? animator.GetBool(Animator.StringToHash(t.Parameter)) == t.Value : info.normalizedTime >= 1f;
                if (!due)
                    continue;
                // The trigger is reset so the same transition is not taken again the next frame.
                if (t.Trigger)
                    animator.ResetTrigger(t.Parameter);
                animator.EnterState(t.To, layer);
                // At most one transition runs per layer per frame.
                return;
            }
        }

        void FireEvents(Animator animator, int layer, AnimatorStateInfo info)
        {
            // -1 on a changed state lets an event at Time 0 fire on entry.
            float from = info.fullPathHash == mLastState[layer] ? mLastTime[layer] : -1f;
            foreach (ClipEvent e in Events)
            {
                // For example, with Time 0.25 at normalizedTime 2.3 the cycle is floor(2.05) = 2,
                // so the event is due at 2.25. Before 0.25, floor goes negative and Max keeps the
                // cycle at 0.
                float cycle = e.Loop ? Math.Max(0f, (float)Math.Floor(info.normalizedTime - e.Time)) : 0f;
                if (e.Layer == layer && Plays(animator, layer, info, e) && e.Time + cycle > from && e.Time + cycle <= info.normalizedTime)
                    animator.FireEvent(e.Function, new AnimationEvent { intParameter = e.Int, stringParameter = e.String }, layer);
            }
        }
    }
}
