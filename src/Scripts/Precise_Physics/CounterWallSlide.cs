/*
 * Tracks which sides of a combat entity are blocked and trims its velocity so it stops pushing
 * into them. CheckTouch sets side flags from collision contacts. Each contact is confirmed by a
 * box cast, and surfaces that are too flat or lie below step height are ignored. AdjustVelocity2
 * clears the side flags and recomputes them with casts along the intended x and z motion. It
 * zeroes a blocked axis when the motion runs mostly along that axis. Colliders hit on the left or
 * right accumulate in two lists until ClearStoredTouches runs. Separate flags record thin one-way
 * colliders and the result of a fuller-sized box cast.
 */
using System.Collections.Generic;
using VALLARIA;
using UnityEngine;
using UnityEngine.Events;

public class CounterWallSlide
{
    private readonly float zExtend;

    /// <summary>
    /// Minimum absolute x or z component of a contact normal for the contact to count on that axis.
    /// A value of 0.4 admits normals up to about 66 degrees off the axis.
    /// </summary>
    private const float NormalDot = 0.4f;

    private CombatEntity _combatEntity;

    private bool _touchingLeft;
    private bool _touchingRight;
    private bool _touchingFront;
    private bool _touchingBack;

    private bool _combatEntityIsPlayer;

    /// <summary>
    /// Set only by the second, fuller box cast in AdjustVelocity2.
    /// </summary>
    private bool _touchingLeft_BigBox;
    private bool _touchingRight_BigBox;

    /// <summary>
    /// Last WallCrusher found among the parents of a left or right contact. It becomes null when
    /// such a contact has none, and it is reset when CheckTouch gets no contacts.
    /// </summary>
    private WallCrusher _wallCrusher;

    /// <summary>
    /// These lists grow with every side detection, including repeats of the same collider, until
    /// ClearStoredTouches empties them.
    /// </summary>
    List<Collider> m_LeftTouches = new List<Collider>();
    List<Collider> m_RightTouches = new List<Collider>();

    private bool _touchingLeft_OneWay;
    private bool _touchingRight_OneWay;

    /// <summary>
    /// Result buffer reused by every BoxCastNonAlloc call; hits beyond 32 are not stored.
    /// </summary>
    private RaycastHit[] _Optimize_RaycastHit = new RaycastHit[32]; 

    public CounterWallSlide(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;

        if (_combatEntity is Player) {
            _combatEntityIsPlayer = true;
        }
    }

    public WallCrusher GetWallCrusher()
    {
        return _wallCrusher;
    }

  

    public bool IsTouchingSide()
    {
        return _touchingLeft || _touchingRight;
    }

    public bool IsTouchingSideBigBox()
    {
        return _touchingLeft_BigBox || _touchingRight_BigBox;
    }

    public bool IsTouchingLeft()
    {
        return _touchingLeft;
    }

    public bool IsTouchingRight()
    {
        return _touchingRight;
    }

    public bool IsTouchingFront()
    {
        return _touchingFront;
    }

    public bool IsTouchingBack()
    {
        return _touchingBack;
    }

    /// <summary>
    /// Receiving no contacts clears the side, front/back and one-way flags and the crusher, but
    /// leaves the BigBox flags and stored lists alone.
    /// </summary>
    public void CheckTouch(Collision other)
    {
        if (other.contacts.Length == 0)
        {
            _touchingLeft = false;
            _touchingRight = false;
            _touchingFront = false;
            _touchingBack = false;
            _wallCrusher = null;

            _touchingLeft_OneWay = false;
            _touchingRight_OneWay = false;
        }
        else
        {

            // A contact with anything that has a Weapon among its parents is ignored outright, and
            // every flag keeps its previous value.
            var weapon = other.gameObject.GetComponentInParent<Weapon>();
            if (weapon != null) {
                return;
            }

            for (int i = 0; i < other.contacts.Length; i++)
            {
                RaycastHit hitX;

                Vector3 vhitDir;
                {
                    Vector3 tPos1;
                    tPos1 = _combatEntity.Collider.bounds.center;

                    vhitDir = other.contacts[i].point - tPos1;
                }
                // Lengthens the center-to-contact vector by 0.1 so the cast reaches just past the
                // contact point. For example, a contact 0.5 away is cast 0.6.
                vhitDir = vhitDir.normalized *(vhitDir.magnitude + 0.1f);


                // Shrinking x and y by 0.01 starts the box inside the entity's own bounds. Unity
                // casts do not report colliders the box already overlaps at its start.
                Vector3 HE2;
                HE2 = _combatEntity.Collider.bounds.extents;
                HE2.x -= 0.01f;
                HE2.y -= 0.01f;
                HE2.z = zExtend; 

                if (Physics.BoxCast(_combatEntity.Collider.bounds.center,
                    HE2,
                    vhitDir,
                    out hitX,
                    Quaternion.identity,
                    vhitDir.magnitude,
                    1<<LayerMask.NameToLayer("Default")))
                {
                    // A contact counts only if the cast surface is steeper than 45 degrees from up
                    // and the hit lies higher above the entity's transform than StepHeight. A
                    // 30-degree slope, or a ledge below step height, is therefore ignored.
                    bool tAngleBull;
                    tAngleBull = Vector3.Angle(hitX.normal, Vector3.up) > 45f;

                    bool tDevD = Vector3.Dot(hitX.point - _combatEntity.transform.position, Vector3.up) > _combatEntity.EntityPhysics.StepHeight;
                    if (tAngleBull && tDevD)
                    {
                        // Each qualifying contact overwrites both the left and right flags, so a
                        // later contact in this loop can clear the side an earlier contact set.
                        if (Mathf.Abs(other.contacts[i].normal.x) > NormalDot)
                        {
                            _touchingLeft = other.contacts[i].normal.x > NormalDot;
                            if (_touchingLeft)
                            {
                                m_LeftTouches.Add(other.collider);

                                _wallCrusher = other.gameObject.GetComponentInParent<WallCrusher>();
                            }

                            _touchingRight = other.contacts[i].normal.x < -NormalDot;
                            if (_touchingRight)
                            {
                                m_RightTouches.Add(other.collider);

                                _wallCrusher = other.gameObject.GetComponentInParent<WallCrusher>();
                            }
                        }

                        // A negative normal z marks front and a positive one marks back. Both
                        // flags are overwritten for each qualifying contact.
                        if (Mathf.Abs(other.contacts[i].normal.z) > NormalDot)
                        {
                            _touchingFront = other.contacts[i].normal.z < -NormalDot;
                            _touchingBack = other.contacts[i].normal.z > NormalDot;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the current flags without any casting: only motion into a touched side is zeroed.
    /// For example, x = -3 becomes 0 while the left side is touched, but x = +3 passes unchanged.
    /// </summary>
    public Vector3 AdjustVelocity(Vector3 velocity)
    {
        if ((_touchingLeft && velocity.x < 0.0f) || (_touchingRight && velocity.x > 0.0f))
        {
            velocity.x = 0.0f;
        }

        return velocity;
    }


    /// <summary>
    /// Rebuilds the side flags on every call. Left, right, one-way and BigBox flags are always
    /// cleared. Front is cleared when z &gt; 0, back when z &lt; 0, and both when z is 0. With no x
    /// and no z motion, it returns the velocity unchanged after those resets.
    /// </summary>
    public Vector3 AdjustVelocity2(Vector3 velocity)
    {
        var xDir = 0.0f;
        if (velocity.x > 0)
        {
            xDir = 1;
            _touchingLeft = false;
            _touchingLeft_OneWay = false;
        }

        if (velocity.x < 0)
        {
            xDir = -1;
            _touchingRight = false;
            _touchingRight_OneWay = false;
        }

        if (xDir == 0)
        {

            _touchingLeft = false;
            _touchingLeft_OneWay = false;

            _touchingRight = false;
            _touchingRight_OneWay = false;
        }

        _touchingLeft = false;
        _touchingLeft_OneWay = false;

        _touchingRight = false;
        _touchingRight_OneWay = false;

        _touchingRight_BigBox = false;
        _touchingLeft_BigBox = false;


        var zDir = 0.0f;
        if (velocity.z > 0)
        {
            zDir = 1;
            _touchingFront = false;
        }

        if (velocity.z < 0)
        {
            zDir = -1;
            _touchingBack = false;
        }

        if (zDir == 0)
        {
            _touchingFront = false;
            _touchingBack = false;
        }

        if (xDir == 0 && zDir == 0)
        {
            return velocity;
        }





        // Adds one-way colliders to the ground layers while the entity is flying from a knockdown,
        // so the box casts below can hit them.
        var layerMaska = GlobalSettings.instance.groundLayers;
        if (_combatEntity.IsFlyingDueToKnockDownDockback()) {
            layerMaska |= 1 << LayerMask.NameToLayer("OneWayCollision");
        }

        // Move Left || Right
        RaycastHit hit;


        var tBound = _combatEntity.Collider.bounds;
        Vector3 _akikStartPos;
        _akikStartPos = tBound.center;


        // The x-only and z-only parts are each compared with the full horizontal motion. A blocked
        // axis is zeroed only if the motion lies within 30 degrees of it. For example, (1, 0, 2)
        // is about 63 degrees from pure x, so a blocked x is kept.
        Vector3 _kikxMoveAxian = new Vector3(velocity.x, 0, velocity.z);
        Vector3 xMoveAxian = new Vector3(velocity.x, 0, 0);
        Vector3 zMoveAxian = new Vector3(0, 0, velocity.z);

        // 左右Check射线起点
        _akikStartPos.x = _combatEntity.Collider.bounds.center.x + (Mathf.Abs(tBound.extents.x) - Physics.defaultContactOffset) * xDir;
        // The ray starts on the leading x face, at the far z edge; the line below moves it to the
        // near z edge.
        _akikStartPos.z = tBound.max.z - Physics.defaultContactOffset;

        // 射线长度
        var length = Mathf.Abs(xMoveAxian.x) * Time.fixedDeltaTime + Physics.defaultContactOffset * 2f;
        // Length is one fixed step of speed plus two contact offsets, with speed clamped to 3
        // through 7. At a 0.02 s step, speed 10 gives 0.14 plus offsets and speed 1 gives 0.06
        // plus offsets.
        if (Mathf.Abs(xMoveAxian.x) > 7)
        {
            length = Mathf.Abs(7) * Time.fixedDeltaTime + Physics.defaultContactOffset * 2f;

        }
        else if (Mathf.Abs(xMoveAxian.x) < 3)
        {
            length = Mathf.Abs(3) * Time.fixedDeltaTime + Physics.defaultContactOffset * 2f;
        }

        Debug.DrawRay(_akikStartPos, xMoveAxian.normalized * length, Color.red);
        // The one-way ray runs here from the max-z edge and again further down from the min-z
        // edge, so a thin one-way collider at either edge is caught.
        OneWayHorizontalCheck(_akikStartPos, xMoveAxian, length, xDir);


        _akikStartPos.z = tBound.min.z + Physics.defaultContactOffset;
        Debug.DrawRay(_akikStartPos, xMoveAxian.normalized * length, Color.red);

        // The box is cast from the collider's center, not from the debug ray start, with x and y
        // shrunk by 0.01 and no z depth. A hit marks the side and records its collider.
        if (BoxCheck_NonAlc(xMoveAxian.normalized, out hit, length, layerMaska, -0.01f))
        {
            if (xDir > 0)
            {
                m_RightTouches.Add(hit.collider);
                _touchingRight = true;
            }
            else
            {
                m_LeftTouches.Add(hit.collider);
                _touchingLeft = true;
            }


            if (Vector3.Angle(_kikxMoveAxian, xMoveAxian) < 30)
            {
                velocity.x = 0;
            }
        }

        // The fuller box keeps full y and z extents and trims only 0.01 from x. It can catch a
        // wall the flat box misses, but it only sets the BigBox flags and never changes velocity.
        if (BoxCheck_NonAlc(xMoveAxian.normalized, out hit, length, layerMaska, 0,false))
        {
            if (xDir > 0)
            {

                _touchingRight_BigBox = true;
            }
            else
            {

                _touchingLeft_BigBox = true;
            }
        }

        OneWayHorizontalCheck(_akikStartPos, xMoveAxian, length, xDir);


        // Move Front || Back

        tBound = _combatEntity.Collider.bounds;


        // This front/back pass mirrors the side pass, but its length has no 3 to 7 clamp and it
        // makes no one-way or BigBox check.
        _akikStartPos = tBound.center;
        _akikStartPos.z = _combatEntity.Collider.bounds.center.z + (Mathf.Abs(tBound.extents.z) - Physics.defaultContactOffset) * zDir;
        _akikStartPos.x = tBound.max.x - Physics.defaultContactOffset;


        length = Mathf.Abs(zMoveAxian.z) * Time.fixedDeltaTime + Physics.defaultContactOffset * 2f;

        Debug.DrawRay(_akikStartPos, zMoveAxian.normalized * length, Color.blue);

        _akikStartPos.x = tBound.min.x + Physics.defaultContactOffset;
        Debug.DrawRay(_akikStartPos, zMoveAxian.normalized * length, Color.blue);

        if (BoxCheck_NonAlc(zMoveAxian.normalized, out hit, length, layerMaska, -0.01f))
        {
            if (zDir > 0) _touchingBack = true;
            else _touchingFront = true;

            if (Vector3.Angle(_kikxMoveAxian, zMoveAxian) < 30)
            {
                velocity.z = 0;
            }
        }

        return velocity;
    }

    /// <summary>
    /// The only place the touch lists shrink; flags are untouched.
    /// </summary>
    public void ClearStoredTouches()
    {
        m_LeftTouches.Clear();
        m_RightTouches.Clear();
    }

    /// <summary>
    /// True if that exact collider was recorded on that side since the last clear, found by linear
    /// search.
    /// </summary>
    public bool IsTouchingObject(bool left, Collider other)
    {
        if (left)
            return m_LeftTouches.Contains(other);
        else
            return m_RightTouches.Contains(other);
    }

    /// <summary>
    /// Reflects the one-way rays from the latest AdjustVelocity2 call, or false after CheckTouch
    /// receives no contacts.
    /// </summary>
    public bool IsTouchingOneWay()
    {
        return _touchingLeft_OneWay || _touchingRight_OneWay;
    }


    /// <summary>
    /// A thin ray against the OneWayCollision layer only, ignoring triggers. It can only set a flag
    /// to true.
    /// </summary>
    void OneWayHorizontalCheck(Vector3 checkPoint, Vector3 direction, float length, float xDir)
    {
        int layerMachina = 1 << LayerMask.NameToLayer("OneWayCollision");

        RaycastHit raycastHit;
        if (Physics.Raycast(checkPoint, direction, out raycastHit, length,
            layerMachina, QueryTriggerInteraction.Ignore))
        {
            if (xDir > 0)
            {

                _touchingRight_OneWay = true;
            }
            else
            {

                _touchingLeft_OneWay = true;
            }
        }
    }



    /// <summary>
    /// Casts from the bounds center with x and y half extents grown by extendAddXY. With
    /// zeroOutExtendZ the box is flat in z; otherwise x is trimmed by a further 0.01. It returns
    /// the first stored hit that is not a start-overlap, which Unity reports with zero distance and
    /// a zero point. NonAlloc results are not sorted, so this need not be the nearest hit.
    /// </summary>
    private bool BoxCheck_NonAlc(Vector3 direction, out RaycastHit hit, float length, LayerMask layers, float extendAddXY = -0.01f, bool zeroOutExtendZ = true)
    {
        Vector3 startPos = _combatEntity.Collider.bounds.center;
        Vector3 halfExt = _combatEntity.Collider.bounds.extents;
        halfExt.x += extendAddXY;
        halfExt.y += extendAddXY;

        if (zeroOutExtendZ)
        {
            halfExt.z = 0;
        }
        else
        {
            halfExt.x -= 0.01f;
        }

        int hitcount = Physics.BoxCastNonAlloc(startPos, halfExt, direction, _Optimize_RaycastHit, Quaternion.identity, length, layers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hitcount; i++)
        {
            var raycasthit = _Optimize_RaycastHit[i];
            if (raycasthit.distance == 0 && raycasthit.point == Vector3.zero) continue;

            hit = raycasthit;
            return true;
        }

        hit = new RaycastHit();
        return false;
    }
}
