// Part of the Unity engine stand-in: the live components of one kind that the engine itself advances each frame
// (animators, cameras, particle systems, video players). Attached ones are kept in order, destroyed ones dropped;
// the frame hook is added when the first one attaches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class EngineSet<T> where T : Component
    {
        private readonly List<T> m_All = new List<T>();
        private readonly Action m_OnFrame;
        private bool m_Hooked;

        internal EngineSet(Action onFrame)
        {
            m_OnFrame = onFrame;
        }

        internal void Add(T component)
        {
            if (!m_Hooked)
            {
                m_Hooked = true;
                PlayerLoopDriver.FrameUpdate += m_OnFrame;
            }
            m_All.Add(component);
        }

        internal void Remove(T component)
        {
            m_All.Remove(component);
        }

        // A copy, so components may attach or go while the caller goes through them.
        internal T[] Live()
        {
            m_All.RemoveAll(c => c == null);
            return m_All.ToArray();
        }
    }
}
