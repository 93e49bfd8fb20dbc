// Stand-in for UnityEngine.Plane (Unity engine): plane given by a unit normal and a distance from the origin.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Plane
    {
        [SerializeField]
        private Vector3 m_Normal;
        [SerializeField]
        private float m_Distance;

        public Plane(Vector3 inNormal, float d)
        {
            m_Normal = inNormal.normalized;
            m_Distance = d;
        }

        public Vector3 normal
        {
            get => m_Normal;
            set => m_Normal = value;
        }

        public float distance
        {
            get => m_Distance;
            set => m_Distance = value;
        }

    }
}
