/*
 * Vibrates or stops game controllers through Rewired. The per-player methods walk that player's
 * joysticks and drive each vibration motor. The all-controller methods repeat this for every
 * non-null player in PlayerManager. Enabled gates only starting rumble; stopping always runs.
 */
using UnityEngine;

// used to rumble controllers in different contexts
public static class Rumble
{

    /// <summary>
    /// Set false to make RumbleController and RumbleAllControllers return without vibrating
    /// anything.
    /// </summary>
    public static bool Enabled = true;

    #region RUMBLE SINGLE
    public static void RumbleController(int playerId, RumbleAttachmentData rumbleData)
    {
        if (!Enabled)
            return;

        Rewired.Player player = Rewired.ReInput.players.GetPlayer(playerId);

        foreach (Rewired.Joystick j in player.controllers.Joysticks)
        {
            if (!j.supportsVibration)
                continue;

            // Every motor gets the same intensity and duration; the other RumbleAttachmentData
            // fields are not read here.
            float intensity = rumbleData.intensity;

            for (int i = 0; i < j.vibrationMotorCount; i++)
            {
                j.SetVibration(i, intensity, rumbleData.duration);
            }
        }
    }
    #endregion

    #region RUMBLE ALL
    public static void RumbleAllControllers(RumbleAttachmentData rumbleData)
    {
        foreach (VALLARIA.Player p in PlayerManager.Instance.Players)
        {
            if (p == null) continue;
            RumbleController(p.PlayerID, rumbleData);
        }
    }
    #endregion

    #region STOP
    public static void StopRumble(int playerId)
    {
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(playerId);

        foreach (Rewired.Joystick j in player.controllers.Joysticks)
        {
            if (!j.supportsVibration)
                continue;

            for (int i = 0; i < j.vibrationMotorCount; i++)
            {
                j.StopVibration();
            }
        }
    }
    public static void StopRumbleAllControllers()
    {
        foreach (VALLARIA.Player p in PlayerManager.Instance.Players)
        {
            if (p == null) continue;
            StopRumble(p.PlayerID);
        }
    }
    #endregion
}
