/*
 * An environment object whose interaction always reports success without running any of the
 * parent's item or quest handling.
 */
using System;
using UnityEngine;

namespace VALLARIA
{
    public class InteractEntity_EnvironmentQuestComplete : InteractEntity_Environment
    {

        [Header("Environment Entity Quest Complete Values")]
        [SerializeField] private RCG_Event _questCompleteEvent;


        public override void Interact(int _player, out bool _successfulInteract)
        {
            if (_canInteract)
            {
            }

            _successfulInteract = true;
        }

    }
}
