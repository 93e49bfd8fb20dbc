/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaWormChiTrail : MonoBehaviour
    {
    }
}
