// Stand-in for Rewired.Player (Rewired input plug-in): one player's actions read by name, and the controllers it owns.
// The input is a pad the host or a test sets: SetButton(action, down), SetAxis(action, value), ClearInput().
// The pad is read once a frame; Down/Up are edges against the previous frame. An axis action also acts as a
// positive button (value > 0.5) and a negative button (value < -0.5). A double press is a second press of the same
// button within 0.3 s; its "hold" lasts while that second press is held.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        private const float ButtonThreshold = 0.5f;
        private const float DoublePressSpeed = 0.3f;

        private class ButtonState
        {
            public bool Now;
            public bool Before;
            public bool DoubleDown;
            public bool DoubleHeld;
            public float LastPress = float.NegativeInfinity;

            public void Roll(bool pressed)
            {
                Before = Now;
                Now = pressed;
                DoubleDown = false;
                if (Now && !Before)
                {
                    float now = Time.realtimeSinceStartup;
                    DoubleDown = now - LastPress <= DoublePressSpeed;
                    DoubleHeld = DoubleDown;
                    LastPress = DoubleDown ? float.NegativeInfinity : now;
                }
                if (!Now)
                {
                    DoubleHeld = false;
                }
            }
        }

        private class ActionState
        {
            public float Value;
            public readonly ButtonState Positive = new ButtonState();
            public readonly ButtonState Negative = new ButtonState();
        }

        private readonly Dictionary<string, float> _pad = new Dictionary<string, float>();
        private readonly Dictionary<string, ActionState> _actions = new Dictionary<string, ActionState>();
        private int _latchedFrame = -1;

        internal Player()
        {
            controllers = new ControllerHelper(this);
        }

        public ControllerHelper controllers { get; private set; }

        // Host/test side: the pad.
        public void SetButton(string action, bool down)
        {
            _pad[action] = down ? 1f : 0f;
        }

        public void SetAxis(string action, float value)
        {
            _pad[action] = Mathf.Clamp(value, -1f, 1f);
        }

        public void ClearInput()
        {
            _pad.Clear();
            _actions.Clear();
            _latchedFrame = -1;
        }

        public float GetAxis(string actionName)
        {
            return Action(actionName).Value;
        }

        public bool GetButton(string actionName)
        {
            return Action(actionName).Positive.Now;
        }

        public bool GetButtonDown(string actionName)
        {
            ButtonState b = Action(actionName).Positive;
            return b.Now && !b.Before;
        }

        public bool GetButtonUp(string actionName)
        {
            ButtonState b = Action(actionName).Positive;
            return !b.Now && b.Before;
        }

        public bool GetNegativeButtonUp(string actionName)
        {
            ButtonState b = Action(actionName).Negative;
            return !b.Now && b.Before;
        }

        public bool GetButtonDoublePressDown(string actionName)
        {
            return Action(actionName).Positive.DoubleDown;
        }

        public bool GetNegativeButtonDoublePressDown(string actionName)
        {
            return Action(actionName).Negative.DoubleDown;
        }

        public bool GetButtonDoublePressHold(string actionName)
        {
            return Action(actionName).Positive.DoubleHeld;
        }

        public bool GetNegativeButtonDoublePressHold(string actionName)
        {
            return Action(actionName).Negative.DoubleHeld;
        }

        private ActionState Action(string actionName)
        {
            Latch();
            ActionState state;
            if (!_actions.TryGetValue(actionName, out state))
            {
                // First asked this frame: it had no earlier state, so it starts from rest.
                state = new ActionState();
                _actions[actionName] = state;
                Roll(actionName, state);
                state.Positive.Before = false;
                state.Negative.Before = false;
            }
            return state;
        }

        // Takes the pad's state for this frame, once, the previous frame's becoming "before".
        internal void Latch()
        {
            int frame = Time.frameCount;
            if (frame == _latchedFrame)
            {
                return;
            }
            _latchedFrame = frame;
            foreach (string action in _pad.Keys)
            {
                if (!_actions.ContainsKey(action))
                {
                    _actions[action] = new ActionState();
                }
            }
            foreach (KeyValuePair<string, ActionState> pair in _actions)
            {
                Roll(pair.Key, pair.Value);
            }
        }

        private void Roll(string actionName, ActionState state)
        {
            float value;
            state.Value = _pad.TryGetValue(actionName, out value) ? value : 0f;
            state.Positive.Roll(state.Value > ButtonThreshold);
            state.Negative.Roll(state.Value < -ButtonThreshold);
        }

        public class ControllerHelper
        {
            private readonly Player _owner;
            private readonly List<Joystick> _joysticks = new List<Joystick>();

            internal ControllerHelper(Player owner)
            {
                _owner = owner;
            }

            public IList<Joystick> Joysticks
            {
                get { return _joysticks; }
            }

            public int joystickCount
            {
                get { return _joysticks.Count; }
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                // Only joysticks are taken: any other controller returns here without being
                // assigned, whereas Rewired's AddController assigns keyboards, mice and custom
                // controllers as well.
                Joystick joystick = controller as Joystick;
                if (joystick == null)
                {
                    return;
                }
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.players.Players)
                    {
                        if (other != _owner)
                        {
                            other.controllers._joysticks.Remove(joystick);
                        }
                    }
                }
                if (!_joysticks.Contains(joystick))
                {
                    _joysticks.Add(joystick);
                }
            }

            public void ClearAllControllers()
            {
                _joysticks.Clear();
            }
        }
    }
}
