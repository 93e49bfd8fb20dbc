// Stand-in for Rewired.ReInput (Rewired input plug-in): the entry to the players and the connected controllers.
// Two players (ids 0 and 1) are always ready. Their input comes from the host's or a test's pad
// (Player.SetButton / Player.SetAxis); joysticks are connected with ReInput.controllers.ConnectJoystick().
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        private const int PlayerCount = 2;

        private static readonly PlayerHelper _players = new PlayerHelper();
        private static readonly ControllerHelper _controllers = new ControllerHelper();

        static ReInput()
        {
            PlayerLoopDriver.FrameUpdate += OnFrame;
            PlayerLoopDriver.SceneReset += OnReset;
        }

        public static PlayerHelper players
        {
            get { return _players; }
        }

        public static ControllerHelper controllers
        {
            get { return _controllers; }
        }

        private static void OnFrame()
        {
            // Latch every player once a frame, so edges stay right even in frames where nobody asked.
            foreach (Player player in _players.Players)
            {
                player.Latch();
            }
        }

        private static void OnReset()
        {
            _controllers.Joysticks.Clear();
            foreach (Player player in _players.Players)
            {
                player.ClearInput();
                player.controllers.ClearAllControllers();
            }
        }

        public class PlayerHelper
        {
            private readonly List<Player> _all = new List<Player>();

            internal PlayerHelper()
            {
                for (int i = 0; i < PlayerCount; i++)
                {
                    _all.Add(new Player());
                }
            }

            public IList<Player> Players
            {
                get { return _all; }
            }

            public Player GetPlayer(int playerId)
            {
                return playerId >= 0 && playerId < _all.Count ? _all[playerId] : null;
            }
        }

        public class ControllerHelper
        {
            private readonly List<Joystick> _joysticks = new List<Joystick>();

            internal ControllerHelper()
            {
            }

            public IList<Joystick> Joysticks
            {
                get { return _joysticks; }
            }

            public IEnumerable<Controller> Controllers
            {
                get { return _joysticks; }
            }

            public bool IsJoystickAssigned(Joystick joystick)
            {
                foreach (Player player in _players.Players)
                {
                    if (player.controllers.Joysticks.Contains(joystick))
                    {
                        return true;
                    }
                }
                return false;
            }

            // Host/test side: plugs in a pad with two rumble motors and gives it to the first player without one,
            // as Rewired's auto-assignment does.
            public Joystick ConnectJoystick()
            {
                Joystick joystick = new Joystick();
                _joysticks.Add(joystick);
                foreach (Player player in _players.Players)
                {
                    if (player.controllers.joystickCount == 0)
                    {
                        player.controllers.AddController(joystick, true);
                        break;
                    }
                }
                return joystick;
            }
        }
    }
}
