/*
 * Shows either the Sabuko door or the bonus door according to bEnableBonusBoss, applying the
 * choice at Start and whenever UseDoorToBonus is set. Debug tooling reads and writes properties by
 * name through reflection, filling them from a hashtable in which entry i of _debugHashKeys
 * supplies the value for entry i of _debugProperties.
 */
using System.Collections;

using UnityEngine;

namespace VALLARIA
{
    public class LocketTriggerDoor : MonoBehaviour, IDebuggable
    {
        [NaughtyAttributes.BoxGroup("IDebuggable")] [SerializeField] private string _debugDataKey;
        [NaughtyAttributes.BoxGroup("IDebuggable")] [SerializeField] private string[] _debugHashKeys;
        [NaughtyAttributes.BoxGroup("IDebuggable")] [SerializeField] private string[] _debugProperties;

        public string DebugDataKey => _debugDataKey;
        public string[] DebugHashKeys => _debugHashKeys;
        public string[] DebugProperties => _debugProperties;

        public object GetPropertyValue(string _name, string _nestedName = null)
        {
            if (!string.IsNullOrEmpty(_nestedName))
            {
                // With a nested name, the property _nestedName is read from this object first and
                // _name is then read from that result.
                object nestedObject = GetType().GetProperty(_nestedName).GetValue(this, null);
                object propertyValue = nestedObject.GetType().GetProperty(_name).GetValue(nestedObject, null);
                return propertyValue;
            }

            return GetType().GetProperty(_name).GetValue(this, null);
        }

        public void SetPropertyValue(string _name, object _value)
        {
            if (_value is int || _value is float)
            {
                // int and float values are both converted to float before assignment.
                GetType().GetProperty(_name).SetValue(this, System.Convert.ToSingle(_value), null);

                return;
            }

            GetType().GetProperty(_name).SetValue(this, _value, null);
        }

        public void UpdatePropertyValues(System.Collections.Hashtable _data)
        {
            // Does nothing unless the table holds _debugDataKey, and expects _debugHashKeys to
            // have at least as many entries as _debugProperties.
            if (_data != null && _data.ContainsKey(_debugDataKey))
            {
                for (int i = 0; i < _debugProperties.Length; ++i)
                {
                    SetPropertyValue(_debugProperties[i], _data[_debugHashKeys[i]]);
                }

            }
        }

        /// <summary>
        /// Setting this field directly does not refresh the doors; setting UseDoorToBonus does.
        /// </summary>
        public bool bEnableBonusBoss;
        [SerializeField] private GameObject _Door_Sabuko;
        [SerializeField] private GameObject _Door_Bonus;

        public bool UseDoorToBonus
        {
            get { return bEnableBonusBoss; }
            set
            {
                bEnableBonusBoss = value;
                EnableBossFightBonus();
            }
        }
        #region UnityEventFunctions
        private void Start()
        {
            EnableBossFightBonus();
        }
        #endregion UnityEventFunctions
        #region BossFightLogic
        public void EnableBossFightBonus()
        {
            // Keeps one door active and the other inactive.
            _Door_Sabuko.SetActive(!bEnableBonusBoss);
            _Door_Bonus.SetActive(bEnableBonusBoss);
        }
        #endregion
    }
}
