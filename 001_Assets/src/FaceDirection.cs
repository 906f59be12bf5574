/*
 * Turns a GameObject about the vertical axis in two separate ways. One is a fixed relative
 * rotation by a stored angle, stepped at the AIEntity's turn rate after an optional delay. The
 * other is a forced facing toward a direction or point, stepped at m_FaceDirTurnRate until the
 * facing dot product exceeds m_FaceDirWithin. The Set methods only record requests. Update applies
 * the fixed rotation first, then the forced facing, depending on the locomotion status. Start and
 * Update read an AIEntity on the same object, and angles stay in radians until they are converted
 * to degrees for quaternions.
 */
using UnityEngine;

public class FaceDirection : MonoBehaviour
{
    [HideInInspector] public Vector3 m_FaceDir;
    /// <summary>
    /// Cosine threshold for ending a forced facing; 0.9999 is about 0.8 degrees.
    /// </summary>
    [HideInInspector] public float m_FaceDirWithin;
    /// <summary>
    /// Target of the fixed rotation in signed radians; 0 means none is pending.
    /// </summary>
    [HideInInspector] public float m_RotAngle;
    [HideInInspector] public float m_RotAngleDelay;
    [HideInInspector] public float m_RotAngleTotal;
    [HideInInspector] public Vector3 m_RotPoint;
    /// <summary>
    /// Degrees per second for forced facing; SetForceFaceDir overwrites it for later requests too.
    /// </summary>
    public float m_FaceDirTurnRate = 360.0f;
    [HideInInspector] public bool m_ForceFaceDir = false;
    /// <summary>
    /// Degrees per second, copied from AIEntity in Start and used only for fixed rotations.
    /// </summary>
    private float m_MaxTurnPerSecond;

    // anim stuff
    [HideInInspector] public float m_MinAngleHandledByAnim;
    /// <summary>
    /// Signed radians, compared with GetAngleBetween results.
    /// </summary>
    public float m_MaxAngleHandledByAnim;

    public void Log(string _str, int _lvl = 0)
    {
        if (DebugOptions.ms_DebugEnabled == false)
            return;

        // Logging is skipped when there is no AIEntity.
        AIEntity e = GetComponent<AIEntity>();
        if (e != null)
            e.Log( _str, _lvl );
    }

    public void SetDebugText(string str, bool _force = false)
    {
        GetComponent<AIEntity>().SetDebugText(str, _force);
    }

    public void SetForceFaceDir(Vector3 _dir, float _turnRate)
    {
        if (DebugOptions.ms_DebugEnabled == true)
        {
            Log("SetForceFaceDir " + _dir.x + "," + _dir.z + " tr " + _turnRate);
            VelleZo.DrawLine(transform.position + Vector3.up, transform.position + Vector3.up + _dir, Color.cyan, DebugLineType.DesiredDirection);
        }

        m_ForceFaceDir = true;
        m_FaceDir = _dir;
        // Unlike SetForceFacePosWithin, this fixes a tight threshold and also replaces the turn
        // rate.
        m_FaceDirWithin = 0.9999f;
        m_FaceDirTurnRate = _turnRate;
    }

    public void SetForceFacePosWithin(Vector3 _pos, float _withinCOA)
    {
        Vector3 dir = _pos - transform.position;
        dir.Normalize();

        // ignore any turn that could be handled by the anims
        float angle = GetAngleBetween(transform.forward, ref dir);
        // Strict bounds on a signed angle: with a window of 0 to 0.5, a turn of 0.3 rad is skipped
        // but one of -0.3 rad is applied.
        if (angle > m_MinAngleHandledByAnim && angle < m_MaxAngleHandledByAnim)
        {
            return;
        }

        m_ForceFaceDir = true;
        m_FaceDir = dir;
        m_FaceDirWithin = _withinCOA;
    }

    public void SetForceFacePos(Vector3 _pos)
    {
        // Any height difference is dropped later, when FaceDirectionGradual flattens the
        // direction.
        Vector3 dir = _pos - transform.position;
        dir.Normalize();

        m_ForceFaceDir = true;
        m_FaceDir = dir;
        m_FaceDirWithin = 0.9999f;
    }

    public void SetFixedRotationTo(Vector3 dir)
    {
        // Sets a new target but keeps any leftover m_RotAngleDelay.
        float angle = GetAngleBetween(transform.forward, ref dir);

        if (angle == 0)
            return;

        m_RotAngle = angle;
        m_RotAngleTotal = 0.0f;
        m_RotPoint = dir;
    }

    /// <summary>
    /// Signed yaw from forward to dir on the XZ plane, positive toward the right; forward (0,0,1)
    /// and dir (1,0,0) give +π/2.
    /// </summary>
    public static float GetAngleBetween(Vector3 forward, ref Vector3 dir)
    {
        Vector3 a = forward;
        Vector3 b = dir;
        a.y = 0;
        b.y = 0;
        a.Normalize();
        b.Normalize();

        // The clamp keeps rounding error from pushing Acos outside its domain.
        float dot = Mathf.Clamp(Vector3.Dot(a, b), -1.0f, 1.0f);
        if (dot > 0.99999f)
        {
            return 0;
        }

        Vector3 perp = Vector3.Cross(a, b);

        float angle = Mathf.Acos(dot);
        if (perp.y < 0.0f)
        {
            angle = -angle;
        }

        return angle; // in radians
    }

    public void SetFixedRotationBy(float _angleRad, float _delay)
    {
        m_RotAngleDelay = _delay;
        m_RotAngle = _angleRad;
        m_RotAngleTotal = 0.0f;
    }

    /// <summary>
    /// Stops only the forced facing; a pending fixed rotation continues.
    /// </summary>
    public void Clear()
    {
        m_ForceFaceDir = false;
    }

    void Start()
    {
        m_MaxTurnPerSecond = GetComponent<AIEntity>().m_MaxTurnPerSecond;
    }

    public void FaceDirectionGradual(Vector3 dir)
    {
        // Converts degrees per second into radians for this frame: 360°/s at 1/60 s gives about
        // 0.105 rad.
        float maxTurn = m_FaceDirTurnRate / 180.0f * Mathf.PI * Time.deltaTime;

        if (DebugOptions.ms_DebugEnabled)
        {
            VelleZo.DrawLine(transform.position, transform.position + dir, Color.magenta, DebugLineType.Locomotion);
        }

        Vector3 forward = transform.forward;
        forward.y = 0.0f;
        forward.Normalize();

        Vector3 desired = dir;
        desired.y = 0.0f;
        desired.Normalize();

        float dot = Mathf.Clamp(Vector3.Dot(forward, desired), -1.0f, 1.0f);
        // Reaching the threshold ends the request.
        if ( dot > m_FaceDirWithin)
        {
            // we're close
            // end the request
            m_ForceFaceDir = false;
            return;
        }

        Vector3 perp = Vector3.Cross(forward, desired);
        // For opposite directions the cross product is near zero, so up is used to pick a turning
        // direction.
        if (dot < -0.99999f)
        {
            perp = Vector3.up;
        }
        perp.Normalize();

        // The angle has no sign; the turning direction comes from the axis perp.
        float angle = Mathf.Acos(dot);

        if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 2)
        {
            SetDebugText("Force face dir change remaining " + (angle * 180.0f / Mathf.PI), false);
        }

        if (angle > maxTurn)
        {
            angle = maxTurn;
        }

        // Quaternion.AngleAxis takes degrees.
        angle = angle * Mathf.Rad2Deg;

        Quaternion q = Quaternion.AngleAxis(angle, perp);

        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(DebugPage.Locomotion, transform, "FaceDirection:gradual " + angle, true, 0);
        }
        // Multiplying on the right applies q in the object's local frame, which matches world yaw
        // only while the object stays upright.
        transform.rotation = transform.rotation * q;

        if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 2)
        {
            SetDebugText("physical rotation " + angle, false);
        }
    }

    public void ApplyFixedRotation()
    {
        if (m_RotAngleDelay > 0.0f)
        {
            // Counts down each frame and may go below zero.
            m_RotAngleDelay -= Time.deltaTime;
        }

        if (m_RotAngle != 0.0f && m_RotAngleDelay <= 0.0f)
        {
            // The remaining angle is limited to ±maxTurn each frame; a 1 rad target at 90°/s and
            // 0.02 s per frame takes about 32 frames.
            float turn = m_RotAngle - m_RotAngleTotal;

            float maxTurn = m_MaxTurnPerSecond / 180.0f * Mathf.PI * Time.deltaTime;

            if (turn > maxTurn)
                turn = maxTurn;
            else if (turn < -maxTurn)
                turn = -maxTurn;

            m_RotAngleTotal += turn;

            turn = turn * 180.0f / Mathf.PI;

            Quaternion q = Quaternion.AngleAxis(turn, Vector3.up);
            if (DebugOptions.ms_DebugEnabled)
            {
                DEBUG_text.SetText(DebugPage.Locomotion, transform, "FaceDirection:Fixed Rotate " + turn, true, 0);
            }
            transform.rotation = transform.rotation * q;

            // Ends once the total reaches the target; each step is limited to the remaining angle.
            if (Mathf.Abs(m_RotAngleTotal) >= Mathf.Abs(m_RotAngle))
            {
                m_RotAngle = 0.0f;
            }
        }
    }

    public bool isTurning()
    {
        // Returns false while a fixed rotation is still waiting out its delay.
        if (m_ForceFaceDir == true)
            return true;

        if (m_RotAngle != 0.0f && m_RotAngleDelay <= 0.0f)
            return true;

        return false;
    }

    // Update is called once per frame
    void Update()
    {
        ApplyFixedRotation();
        if (m_ForceFaceDir == true)
        {
            // While the status is SUCCESS, or STOPPING for a non-controllable entity, the request
            // stays pending without turning.
            if (GetComponent<AIEntity>().m_Locomotion.GetNavStatus() != NavStatus.SUCCESS)
            {
                // character controller seems to be doing a once over spin on the spot at the end of moving 
                // which makes it stop which makes paper characters wobble on the spot
                // for now a really lame fix is to stop face dir during the sliding
                if (GetComponent<AIEntity>().m_Locomotion.GetNavStatus() != NavStatus.STOPPING
                    || GetComponent<AIEntity>().m_IsControllable == true
                    )
                {
                    FaceDirectionGradual(m_FaceDir);
                }
            }
        }
    }
}
