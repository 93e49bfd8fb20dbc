// Stand-in for FMODUnity.RuntimeUtils (FMOD for Unity): turns Unity positions and transforms into FMOD 3D attributes.
using FMOD;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(Vector3 vec)
        {
            VECTOR result;
            result.x = vec.x;
            result.y = vec.y;
            result.z = vec.z;
            return result;
        }

        public static ATTRIBUTES_3D To3DAttributes(Vector3 pos)
        {
            ATTRIBUTES_3D attributes = new ATTRIBUTES_3D();
            attributes.position = ToFMODVector(pos);
            attributes.forward = ToFMODVector(Vector3.forward);
            attributes.up = ToFMODVector(Vector3.up);
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(Transform transform, Rigidbody rigidbody = null)
        {
            ATTRIBUTES_3D attributes = To3DAttributes(transform.position);
            attributes.forward = ToFMODVector(transform.forward);
            attributes.up = ToFMODVector(transform.up);
            if (rigidbody != null)
            {
                attributes.velocity = ToFMODVector(rigidbody.velocity);
            }
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(GameObject go, Rigidbody rigidbody = null)
        {
            return To3DAttributes(go.transform, rigidbody);
        }

        internal static ATTRIBUTES_3D To3DAttributes2D(Transform transform, Rigidbody2D rigidbody)
        {
            ATTRIBUTES_3D attributes = To3DAttributes(transform);
            if (rigidbody != null)
            {
                attributes.velocity = ToFMODVector(rigidbody.velocity);
            }
            return attributes;
        }
    }
}
