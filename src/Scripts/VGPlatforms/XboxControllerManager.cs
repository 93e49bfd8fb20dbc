/*
 * Gives a chosen joystick to the first Rewired player and spreads the other joysticks over players
 * that have none. References to the players with ids 0 and 1 are fetched lazily on first use.
 */
using UnityEngine;
using Rewired;

public class XboxControllerManager : Singleton<XboxControllerManager>
{
    private Player[] _rewiredPlayers = new Player[2];

    private bool _initialized = false;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Init()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        // Fetches the players with ids 0 and 1 only once; later calls return early.
        for (int i = 0; i < _rewiredPlayers.Length; i++)
        {
            _rewiredPlayers[i] = ReInput.players.GetPlayer(i);
        }
    }

    public void AssignPlayerOne(Joystick joystick)
    {
        Init();

        RemoveAllControllers();

        // The true argument asks Rewired to drop this joystick from any other player first.
        _rewiredPlayers[0].controllers.AddController(joystick, true);
        foreach (Joystick j in ReInput.controllers.Joysticks)
        {
            if (ReInput.controllers.IsJoystickAssigned(j))
            {
                continue;
            }
            // Example: with pads A, B and C and A chosen, A goes to player 0, B goes to the first
            // listed player still without a joystick, and C goes to the next such player.
            AssignJoystickToNextOpenPlayer(j);
        }
    }

    private void RemoveAllControllers()
    {
        Init();

        for (int i = 0; i < _rewiredPlayers.Length; i++)
        {
            _rewiredPlayers[i].controllers.ClearAllControllers();
        }
    }

    private void AssignJoystickToNextOpenPlayer(Joystick j)
    {
        foreach (Rewired.Player p in ReInput.players.Players)
        {
            if (p.controllers.joystickCount > 0)
            {
                continue;
            }

            p.controllers.AddController(j, true);

            break;
        }
    }
}
