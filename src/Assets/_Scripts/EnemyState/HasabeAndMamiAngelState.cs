/*
 * Base for angel states: Enemy casts Owner with "as", giving null for non-angel owners.
 */
using UnityEngine;

namespace VALLARIA
{
  public class HasabeAndMamiAngelState : EnemyStates
  {
    protected HasabeAndMamiAngel Enemy { get { return Owner as HasabeAndMamiAngel; } }
  }
}
