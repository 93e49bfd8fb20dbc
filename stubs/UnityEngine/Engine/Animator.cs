// Stand-in for UnityEngine.Animator (Unity engine): parameters, Play by state name, per-layer current state whose normalized time
// advances each frame (a state lasts as long as the controller's clip of that name, else 1s), speed and layer weights; with
// applyRootMotion, the base layer's clip moves the transform by its root motion (the clip's averageSpeed, in local space).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_Short;
        internal int m_Full;
        internal float m_Time;
        internal float m_Length;

        public int shortNameHash => m_Short;
        public int fullPathHash => m_Full;
        public float normalizedTime => m_Time;
        public float length => m_Length;

        // Unity accepts the state's short name or its "Layer.State" path.
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return m_Short != 0 && (hash == m_Short || hash == m_Full);
        }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;

        public AnimationClip clip => m_Clip;
        /// <summary>
        /// Fixed at 1 in this stub, unlike Unity, where the weight is the clip's share of the
        /// current blend.
        /// </summary>
        public float weight => 1f;
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; internal set; }
        public AnimatorControllerParameterType type { get; internal set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public class Animator : Behaviour
    {
        private class Layer
        {
            public string state;
            public float time;
            public float weight;
        }

        private static readonly EngineSet<Animator> s_All = new EngineSet<Animator>(Advance);
        private static readonly uint[] s_Crc = BuildCrc();
        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        // Play state and the parameters this animator has been given (there is no controller asset to declare them);
        // a clone starts afresh, as in Unity.
        [NonSerialized] private readonly Dictionary<string, AnimatorControllerParameterType> m_Types = new Dictionary<string, AnimatorControllerParameterType>();
        [NonSerialized] private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        [NonSerialized] private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        [NonSerialized] private readonly List<Layer> m_Layers = new List<Layer>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>
        /// Counts only the layers this stub has created on first access, and is never below 1. In
        /// Unity the count comes from the controller's layers.
        /// </summary>
        public int layerCount => Mathf.Max(1, m_Layers.Count);

        // Unity hashes names with CRC32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (char ch in name)
            {
                crc = s_Crc[(crc ^ (byte)ch) & 0xFF] ^ (crc >> 8);
            }
            int hash = (int)(crc ^ 0xFFFFFFFFu);
            s_Names[hash] = name;
            return hash;
        }

        private static uint[] BuildCrc()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<string, AnimatorControllerParameterType> p in m_Types)
                {
                    list.Add(new AnimatorControllerParameter { name = p.Key, type = p.Value });
                }
                return list.ToArray();
            }
        }

        // Triggers stay set until reset: no transitions consume them.
        public void SetTrigger(string name) => SetBool(name, true, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(string name) => SetBool(name, false, AnimatorControllerParameterType.Trigger);
        public void SetBool(string name, bool value) => SetBool(name, value, AnimatorControllerParameterType.Bool);
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out bool v) && v;

        public void SetFloat(string name, float value)
        {
            m_Types[name] = AnimatorControllerParameterType.Float;
            m_Floats[name] = value;
        }

        private void SetBool(string name, bool value, AnimatorControllerParameterType type)
        {
            m_Types[name] = type;
            m_Bools[name] = value;
        }

        // Without a normalized time the state restarts unless it is already playing.
        // A "Layer.State" path names the same state as its last part.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            stateName = stateName.Substring(stateName.LastIndexOf('.') + 1);
            Layer l = GetLayer(layer < 0 ? 0 : layer);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (l.state == stateName)
                {
                    return;
                }
                normalizedTime = 0f;
            }
            l.state = stateName;
            l.time = normalizedTime;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // A hash that StringToHash has never produced here plays a state named by the hash's
            // decimal digits. Unity matches the hash against the controller's own states instead.
            Play(s_Names.TryGetValue(stateNameHash, out string name) ? name : stateNameHash.ToString(), layer, normalizedTime);
        }

        public void Update(float deltaTime)
        {
            foreach (Layer l in m_Layers)
            {
                if (l.state != null)
                {
                    l.time += deltaTime * speed / StateLength(l.state);
                }
            }
            AnimationClip root = applyRootMotion && m_Layers.Count > 0 && m_Layers[0].state != null ? FindClip(m_Layers[0].state) : null;
            if (root != null)
            {
                transform.position += transform.rotation * (root.averageSpeed * (deltaTime * speed));
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = GetLayer(layerIndex);
            AnimatorStateInfo info = new AnimatorStateInfo();
            // Before any Play, the layer has no state, so the info stays all zeros and IsName is
            // false. In Unity, a layer starts in the controller's default state.
            if (l.state != null)
            {
                info.m_Short = StringToHash(l.state);
                info.m_Full = StringToHash(LayerName(layerIndex) + "." + l.state);
                info.m_Time = l.time;
                info.m_Length = StateLength(l.state);
            }
            return info;
        }

        // No transitions are simulated: there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            Layer l = GetLayer(layerIndex);
            if (l.state == null)
            {
                return new AnimatorClipInfo[0];
            }
            AnimationClip clip = FindClip(l.state);
            if (clip == null)
            {
                // Where no clip of the state's name exists, this stub makes up a new clip with
                // that name and the default 1s length. Unity lists only the clips the controller
                // holds.
                clip = new AnimationClip();
                clip.name = l.state;
            }
            return new AnimatorClipInfo[] { new AnimatorClipInfo { m_Clip = clip } };
        }

        public int GetLayerIndex(string layerName)
        {
            for (int i = 0; i < layerCount; i++)
            {
                if (LayerName(i) == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public float GetLayerWeight(int layerIndex) => GetLayer(layerIndex).weight;
        public void SetLayerWeight(int layerIndex, float weight) => GetLayer(layerIndex).weight = weight;

        // A controller without clips is taken to hold any state; otherwise a state is a clip of that name.
        public bool HasState(int layerIndex, int stateID)
        {
            AnimationClip[] clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
            if (clips == null || clips.Length == 0)
            {
                return true;
            }
            foreach (AnimationClip clip in clips)
            {
                if (clip != null && StringToHash(clip.name) == stateID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fixed names: "Base Layer" for 0 and "Layer n" for the rest. Unity takes layer names from
        /// the controller asset.
        /// </summary>
        private static string LayerName(int layer) => layer == 0 ? "Base Layer" : "Layer " + layer;

        private Layer GetLayer(int index)
        {
            while (m_Layers.Count <= index)
            {
                m_Layers.Add(new Layer { weight = m_Layers.Count == 0 ? 1f : 0f });
            }
            return m_Layers[index];
        }

        private AnimationClip FindClip(string state)
        {
            AnimationClip[] clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
            if (clips != null)
            {
                foreach (AnimationClip clip in clips)
                {
                    if (clip != null && clip.name == state)
                    {
                        return clip;
                    }
                }
            }
            return null;
        }

        private float StateLength(string state)
        {
            AnimationClip clip = FindClip(state);
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }

        internal override void OnAttached()
        {
            s_All.Add(this);
        }

        internal override void OnDetached()
        {
            s_All.Remove(this);
        }

        private static void Advance()
        {
            foreach (Animator a in s_All.Live())
            {
                if (a.isActiveAndEnabled)
                {
                    a.Update(Time.deltaTime);
                }
            }
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public Vector3 averageSpeed { get; set; }
    }

    public class AnimationState
    {
        public string name { get; set; }
    }

    public class AnimationEvent
    {
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public AnimationState animationState { get; set; }
    }
}
