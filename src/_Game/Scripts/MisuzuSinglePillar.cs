/*
 * Component holding a reference to a pillar's main GameObject.
 */
using UnityEngine;

public class MisuzuSinglePillar : MonoBehaviour
{
    public GameObject _MainObject;
}
