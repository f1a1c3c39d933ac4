// Stand-in for UnityEngine.Coroutine, YieldInstruction and WaitForSeconds (Unity engine): see README.md.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        // A yielded IEnumerator is pushed and runs to its end before the one below resumes.
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        private int m_ResumeFrame;
        private double m_ResumeTime;
        private AsyncOperation m_WaitOperation;
        private Coroutine m_WaitCoroutine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal bool IsReady
        {
            get
            {
                return PlayerLoop.s_Frame >= m_ResumeFrame && Time.s_Time + 1e-6 >= m_ResumeTime
                    && (m_WaitOperation == null || m_WaitOperation.isDone)
                    && (m_WaitCoroutine == null || m_WaitCoroutine.m_Done);
            }
        }

        internal void Step()
        {
            m_WaitOperation = null;
            m_WaitCoroutine = null;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    m_Done = m_Stack.Count == 0;
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                Wait(yielded);
                return;
            }
        }

        // null, a number or anything else: the next frame.
        private void Wait(object yielded)
        {
            // Unlike Unity, where a yielded WaitForEndOfFrame resumes later in the same frame,
            // every yielded value other than an IEnumerator waits here at least until the next
            // frame.
            m_ResumeFrame = PlayerLoop.s_Frame + 1;
            m_ResumeTime = 0;
            WaitForSeconds seconds = yielded as WaitForSeconds;
            if (seconds != null)
            {
                m_ResumeTime = Time.s_Time + seconds.m_Seconds;
            }
            m_WaitOperation = yielded as AsyncOperation;
            Coroutine coroutine = yielded as Coroutine;
            m_WaitCoroutine = coroutine != this ? coroutine : null;
        }
    }
}
