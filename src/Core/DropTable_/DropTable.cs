/*
 * A weighted random loot table stored as an asset. Editing the entries or the drop chance
 * refreshes each entry's percentage and label in the inspector. At runtime IsDropProvided rolls
 * whether anything drops, and GetDrop picks a prefab in proportion to its weight.
 */
using System;
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "new DropTable", menuName = "Assets/DropTable", order = 0)]
public class DropTable : ScriptableObject
{
    [Serializable]
    public struct DropEntry
    {
        /// <summary>
        /// Name and probability are computed display values, rebuilt by UpdateDropEntries rather
        /// than edited.
        /// </summary>
        [HideInInspector]
        public string name;
        public GameObject prefab;
        [MinValue(0f)]
        public float weight;
        [HideInInspector]
        public float probability;
    }

    [OnValueChanged("UpdateDropEntries")]
    [BoxGroup("Table")]
    [SerializeField]
    private DropEntry[] m_dropEntries;

    [OnValueChanged("UpdateDropEntries")]
    [SerializeField]
    [Range(0f, 100f)]
    private float m_chanceToDrop = 100f;

    // Updates the names and probabilities in the DropEntries.
    private void UpdateDropEntries()
    {
        var totalWeight = CalculateTotalWeight();

        for (int i = 0; i < m_dropEntries.Length; ++i)
        {
            // Example: weights 1 and 3 give 25% and 75%; a zero total shows 0% for every entry.
            m_dropEntries[i].probability = totalWeight != 0 ? (m_dropEntries[i].weight / totalWeight) * 100f : 0f;
            if (m_dropEntries[i].prefab != null)
                m_dropEntries[i].name = m_dropEntries[i].prefab.name + " <" + m_dropEntries[i].probability.ToString("0.00") + "%>";
            else
                m_dropEntries[i].name = null;
        }
    }

    // Calculates and returns the total weight of all drop entries.
    private float CalculateTotalWeight()
    {
        float totalWeight = 0f;

        for (int i = 0; i < m_dropEntries.Length; ++i)
        {
            totalWeight += m_dropEntries[i].weight;
        }

        return totalWeight;
    }

    public bool IsDropProvided(VALLARIA.Player _target)
    {
        // The chance is scaled by the player's luck; e.g. 50 with LuckModifier 1.5 needs a roll
        // under 75.
        return UnityEngine.Random.Range(0f, 100f) < m_chanceToDrop * _target.LuckModifier;
    }

    // Returns the selected drop prefab from the drop table based on probability.
    public GameObject GetDrop(VALLARIA.Player _target)
    {
        var totalWeight = CalculateTotalWeight();
        // The roll lands in 0..total. For example, with weights 1 and 3, a roll of 2.5 passes the
        // first entry (2.5 > 1), leaves 1.5, and picks the second.
        var selectedWeight = UnityEngine.Random.Range(0f, totalWeight);

        for (int i = 0; i < m_dropEntries.Length; ++i)
        {
            if (selectedWeight <= m_dropEntries[i].weight)
            {
                return m_dropEntries[i].prefab;
            }

            selectedWeight -= m_dropEntries[i].weight;
        }

        // Returned when the table is empty; an entry with no prefab can also yield null above.
        return null;
    }
}
