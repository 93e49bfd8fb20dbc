/*
 * Subclass of InteractableEntityCollider with no members of its own; it behaves exactly as the
 * base.
 */
using UnityEngine;

namespace VALLARIA
{
public class InteractableEntityCollider_EnemyWeapon : InteractableEntityCollider
{

}
}
