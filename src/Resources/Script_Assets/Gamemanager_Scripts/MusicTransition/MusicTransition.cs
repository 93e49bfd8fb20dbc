/*
 * Switches level music through MusicManager when an object on the Character layer passes this
 * trigger box. Awake caches the box collider and the layer index, and both trigger callbacks rely
 * on them. A OneOff instance plays its single event on entry. A Swap instance waits for exit and
 * picks one of two events, each with its own delay, from the side of the box the object left
 * through, either horizontally or vertically.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class MusicTransition : MonoBehaviour
{
    public enum Type
    {
        OneOff,
        Swap
    }

    public enum TransitionCheck
    {
        LeftRight,
        TopBottom
    }

    [SerializeField]
    private Type m_type = Type.OneOff;

    [SerializeField]
    private TransitionCheck m_transitionCheck = TransitionCheck.LeftRight;

    [SerializeField]
    private float m_transitionDelay = 0.0f;

    [SerializeField]
    [FMODUnity.EventRef]
    private string m_oneOffMusicEvent;
    [SerializeField]
    private bool m_oneOffCanReTrigger = false;

    [SerializeField]
    [FMODUnity.EventRef]
    private string m_leftMusicEvent;
    [SerializeField]
    private float m_leftTransitionDelay = 0.0f;

    [SerializeField]
    [FMODUnity.EventRef]
    private string m_rightMusicEvent;
    [SerializeField]
    private float m_rightTransitionDelay = 0.0f;

    [SerializeField]
    [FMODUnity.EventRef]
    private string m_topMusicEvent;
    [SerializeField]
    private float m_topTransitionDelay = 0.0f;

    [SerializeField]
    [FMODUnity.EventRef]
    private string m_bottomMusicEvent;
    [SerializeField]
    private float m_bottomTransitionDelay = 0.0f;

    private BoxCollider2D m_boxCollider;
    /// <summary>
    /// Set on the first one-off trigger; after that, further entries are ignored unless
    /// m_oneOffCanReTrigger is true.
    /// </summary>
    private bool m_triggeredOneOff;
    private const string kLayerName = "Character";
    /// <summary>
    /// Holds the layer index from NameToLayer, compared directly with the layer of the colliding
    /// object.
    /// </summary>
    private LayerMask m_layerMask = -1;

    private void Awake()
    {
        m_boxCollider = GetComponent<BoxCollider2D>();
        m_layerMask = LayerMask.NameToLayer(kLayerName);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == m_layerMask && m_type == Type.OneOff)
        {
            if (m_oneOffCanReTrigger || !m_triggeredOneOff)
            {
                m_triggeredOneOff = true;
                MusicManager.instance.SwitchLevelMusic(m_oneOffMusicEvent, m_transitionDelay);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == m_layerMask && m_type == Type.Swap)
        {
            // The offset of the leaving object from the box centre decides the exit side; for
            // example, with the centre at x 10 and the character at x 8, normal.x is -2 and the
            // left event plays.
            Vector3 normal = collision.transform.position - m_boxCollider.bounds.center;
            switch (m_transitionCheck)
            {
                case TransitionCheck.LeftRight:
                    // An offset of exactly zero falls to the right branch, and likewise to the top
                    // branch below.
                    if (normal.x < 0.0f)
                    {
                        MusicManager.instance.SwitchLevelMusic(m_leftMusicEvent, m_leftTransitionDelay);
                    }
                    else
                    {
                        MusicManager.instance.SwitchLevelMusic(m_rightMusicEvent, m_rightTransitionDelay);
                    }
                    break;

                case TransitionCheck.TopBottom:
                    if (normal.y < 0.0f)
                    {
                        MusicManager.instance.SwitchLevelMusic(m_bottomMusicEvent, m_bottomTransitionDelay);
                    }
                    else
                    {
                        MusicManager.instance.SwitchLevelMusic(m_topMusicEvent, m_topTransitionDelay);
                    }
                    break;
            }
        }
    }
}
