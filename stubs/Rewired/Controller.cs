// Stand-in for Rewired.Controller and Rewired.Joystick (Rewired input plug-in): a connected device. A joystick has two
// rumble motors; every SetVibration call is kept in Vibrations and StopVibration calls are counted (nothing shakes).
using System.Collections.Generic;

namespace Rewired
{
    public class Controller
    {
        public bool enabled { get; set; }

        internal Controller()
        {
            enabled = true;
        }
    }

    public class Joystick : Controller
    {
        public struct Vibration
        {
            public int Motor;
            public float Level;
            public float Duration;
        }

        public readonly List<Vibration> Vibrations = new List<Vibration>();
        public int StopVibrationCount { get; private set; }

        internal Joystick()
        {
        }

        public bool supportsVibration
        {
            get { return true; }
        }

        public int vibrationMotorCount
        {
            get { return 2; }
        }

        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            if (motorIndex >= 0 && motorIndex < vibrationMotorCount)
            {
                Vibrations.Add(new Vibration { Motor = motorIndex, Level = motorLevel, Duration = duration });
            }
        }

        public void StopVibration()
        {
            StopVibrationCount++;
        }
    }
}
