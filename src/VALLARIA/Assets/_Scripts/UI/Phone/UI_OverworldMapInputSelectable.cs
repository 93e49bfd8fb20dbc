/*
 * Shows one overworld map tile by swapping its ground and building sprites between unexplored,
 * explored and hover art. Hover takes priority: ToggleExplored changes nothing while _hovering is
 * set. Ending hover first restores explored art, then falls back to unexplored art if CanExplore
 * fails.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UI_OverworldMapInputSelectable : MonoBehaviour
{
    public UI_InputSelectable Selectable;
    [SerializeField]
    private Image _groundImage;
    [SerializeField]
    private Image _buildingImage;
    [SerializeField]
    private GameObject _prompt;
    [SerializeField][ShowAssetPreview(64, 64)]
    private Sprite _groundUnexplored;
    [SerializeField][ShowAssetPreview(64, 64)]
    private Sprite _groundExplored;
    [SerializeField][ShowAssetPreview(64, 64)]
    private Sprite _groundHovering;
    [SerializeField][ShowAssetPreview(64, 64)]
    private Sprite _buildingUnexplored;
    [SerializeField][ShowAssetPreview(64, 64)]
    private Sprite _buildingExplored;
    [SerializeField][ShowAssetPreview(64, 64)]
    private Sprite _buildingHovering;
    [SerializeField]
    private RCG_Event _eventToExplore;
    private bool _hovering;


    public bool CanExplore()
    {
        // With no event assigned, the tile is always explorable; otherwise the answer is whatever
        // EventManager reports for _eventToExplore.
        if (_eventToExplore == null)
            return true;
        return EventManager.instance.GetEventCalled(_eventToExplore);
    }

    public void ToggleOnHover(bool _hovering)
    {
        // The parameter shadows the field, so this. is needed. The field must be set before
        // ToggleExplored runs so that its hover check sees the new state.
        this._hovering = _hovering;
        _groundImage.sprite = _hovering ? _groundHovering : _groundExplored;
        _buildingImage.sprite = _hovering ? _buildingHovering : _buildingExplored;
        // Example: hover ends on a tile where CanExplore is false. The sprites first switch to
        // explored art, then ToggleExplored(false) switches them to unexplored. While hovering,
        // the same call does nothing, so hover art stays.
        if (!CanExplore())
        {
            ToggleExplored(false);
        }
    }

    public void ToggleExplored(bool _explored)
    {
        if (!_hovering)
        {
            _groundImage.sprite = _explored ? _groundExplored : _groundUnexplored;
            _buildingImage.sprite = _explored ? _buildingExplored : _buildingUnexplored;
        }
    }
}
