/*
 * Empty component whose only content is the IAssetable marker interface.
 */
using UnityEngine;

public class SteamInit : MonoBehaviour, IAssetable
{
}
