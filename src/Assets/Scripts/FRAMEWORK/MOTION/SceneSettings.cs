using UnityEngine;

namespace RalleLio
{
    // Per-scene rendering settings; the sorter takes its sort mode from the one in the loaded scene.
    public class SceneSettings : MonoBehaviour
    {
        [SerializeField]
        private Sorter.SortMode _sortMode = Sorter.SortMode.Default;

        private static SceneSettings s_active;

        private void OnEnable()
        {
            s_active = this;
        }

        private void OnDisable()
        {
            if (s_active == this)
            {
                s_active = null;
            }
        }

        public static bool TryGetSortMode(out Sorter.SortMode sortMode)
        {
            if (s_active == null)
            {
                sortMode = Sorter.SortMode.Default;
                return false;
            }

            sortMode = s_active._sortMode;
            return true;
        }
    }
}
