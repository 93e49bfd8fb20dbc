/*
 * Unity component that stores one TeamType value on its GameObject.
 */
using UnityEngine;

public class Team : MonoBehaviour
{
    public TeamType TeamType;
}
