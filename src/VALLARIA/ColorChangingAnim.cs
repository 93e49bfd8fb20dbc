/*
 * Writes colorChange onto the referenced SpriteComponent every frame while enabled, so a new value
 * shows from the next Update.
 */
using RalleLio;
using UnityEngine;

namespace VALLARIA
{
    public class ColorChangingAnim : MonoBehaviour
    {
        [SerializeField]
        private SpriteComponent spriteComponent = null;
        public Color colorChange = Color.white;
        // Start is called before the first frame update
        void Start()
        {
            
        }

        void Update()
        {
            spriteComponent.color = colorChange;
        }
    }
}
