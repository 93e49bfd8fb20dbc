using UnityEngine;
using UnityEngine.UI;

// A UI image drawn as a quad whose four corners move between two poses: the boss bar's fill mask goes from its
// empty shape (LerpPose(0)) to its full shape (LerpPose(1)) with the boss's stamina.
public class DeformableImage : Image
{
    [System.Serializable]
    public struct Pose
    {
        public Vector2 BottomLeft;
        public Vector2 TopLeft;
        public Vector2 TopRight;
        public Vector2 BottomRight;
    }

    [SerializeField] private Pose _emptyPose;
    [SerializeField] private Pose _fullPose;

    // The corners the quad is drawn with.
    private Pose _currentPose;

    /// <summary>
    /// Input is clamped to 0..1, so the quad never passes either pose. For example, 0.25 puts each
    /// corner a quarter of the way from its empty position to its full position.
    /// </summary>
    public void LerpPose(float _lerp)
    {
        _lerp = Mathf.Clamp01(_lerp);
        _currentPose.BottomLeft = Vector2.Lerp(_emptyPose.BottomLeft, _fullPose.BottomLeft, _lerp);
        _currentPose.TopLeft = Vector2.Lerp(_emptyPose.TopLeft, _fullPose.TopLeft, _lerp);
        _currentPose.TopRight = Vector2.Lerp(_emptyPose.TopRight, _fullPose.TopRight, _lerp);
        _currentPose.BottomRight = Vector2.Lerp(_emptyPose.BottomRight, _fullPose.BottomRight, _lerp);
    }
}
