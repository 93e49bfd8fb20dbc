using UnityEngine;

public class Facing
{
    private readonly GameObject _gameObject;

    /// <summary>
    /// Keeps track of what the last sign value was that was set.
    /// Used to determine what quadrant the spriteObject should be 
    /// in. Defaults to 1 since objects should spawn facing right.
    /// </summary>
    private int _lastSignChange = 1;

    public Facing(GameObject gameObject)
    {
        _gameObject = gameObject;
    }

    public int FacingSign
    {
        // Only a yaw within 0.1 degree of 0 reads as right. Any other yaw reads as left, including
        // 359.95.
        get { return Mathf.Abs(_gameObject.transform.rotation.eulerAngles.y) <= 0.1f ? 1 : -1; }
    }

    public void SetFacingFromSign(int sign)
    {
        // Only a sign of exactly 1 faces right (yaw 0); any other value, including 0, gives yaw
        // 180. X and z are kept.
        _gameObject.transform.rotation = Quaternion.Euler(new Vector3(_gameObject.transform.rotation.eulerAngles.x, Mathf.Approximately(sign, 1) ? 0 : 180, _gameObject.transform.rotation.eulerAngles.z));
        // Remembered even if an animation later rotates the object, so CheckForSignCorrection can
        // restore it.
        _lastSignChange = sign;
    }

    /// <summary>
    /// Corrects _facingSign if the sprite has the wrong sign.
    /// </summary>
    public void CheckForSignCorrection()
    {
        if (_gameObject != null && _gameObject.transform != null)
        {
            /*
                Some animations such as LadderBottomExit and LadderTopExit have a rotation that is from the quadrant we play.
                After playing the animation, the multiplication (no pun intended) affects players control.
                So we want to verify the object is facing the correct directon and correct it !
            */

            Vector3 currentRotation = _gameObject.transform.rotation.eulerAngles;

            if (_lastSignChange == 1)
            {
                if (!Mathf.Approximately(0, currentRotation.y))
                {
                    SetFacingFromSign(1);
                }
            }
            else
            {
                if (!Mathf.Approximately(180, currentRotation.y))
                {
                    SetFacingFromSign(-1);
                }
            }
        }
    }

    /// <summary>
    /// Sets the Facing direction to right.
    /// </summary>
    public void FaceRight()
    {
        SetFacingFromSign(1);
    }

    /// <summary>
    /// Sets the Facing direction to left.
    /// </summary>
    public void FaceLeft()
    {
        SetFacingFromSign(-1);
    }

    /// <summary>
    /// Returns a sign that will face x1 towards x2.
    /// </summary>
    public static int GetFacingSign(float x1, float x2)
    {
        // Example: GetFacingSign(3, 5) is -1. Equal positions give 1, since Mathf.Sign(0) is 1.
        return (int)Mathf.Sign(x1 - x2);
    }

    public void Flip()
    {
        // Flips from the current rotation, not from the last sign that was set.
        SetFacingFromSign(-FacingSign);
    }
}
