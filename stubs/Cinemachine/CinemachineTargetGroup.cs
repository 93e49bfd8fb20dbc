// Stand-in for Cinemachine.CinemachineTargetGroup (Cinemachine): a list of weighted targets; each frame the group's
// transform moves to the weighted average of the members' positions.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
        }

        public Target[] m_Targets = new Target[0];

        void LateUpdate()
        {
            UpdateGroupPosition();
        }

        internal void UpdateGroupPosition()
        {
            Vector3 sum = Vector3.zero;
            float totalWeight = 0f;
            foreach (Target member in m_Targets)
            {
                if (member.target != null && member.weight > 0f)
                {
                    sum += member.target.position * member.weight;
                    totalWeight += member.weight;
                }
            }
            if (totalWeight > 0f)
            {
                transform.position = sum / totalWeight;
            }
        }
    }
}
