/*
 * Holds a player's level and experience, starting at level 1 with 0 EXP. AddEXP adds points and
 * forwards the gain to the UI_TestBed singleton without checking ExpPerLevel.
 */
using System;
using UnityEngine;
using VALLARIA;
namespace VALLARIA
{
    [Serializable]
    public class PlayerStatSystem
    {

        Player _player;
        public int Level;
        public int EXP;
        public int[] ExpPerLevel;

        public PlayerStatsPerLevelUp StatsPerLevel;

        public PlayerStatSystem(Player player)
        {
            _player = player;

            Level = 1;
            EXP = 0;
        }

        public void AddEXP(int inEXP)
        {
            EXP += inEXP;
            UI_TestBed.Instance.AddEXP(inEXP);
        }
    }
}
