/*
 * Declares two enums with the same three members: ENABLE = 0, DISABLE = 1 and IGNORE = 2.
 */
using VALLARIA;
using UnityEngine;

public enum AttackToggle
{
    ENABLE = 0,
    DISABLE = 1,
    IGNORE = 2
}

public enum ControlToggle
{
    ENABLE = 0,
    DISABLE = 1,
    IGNORE = 2
}
