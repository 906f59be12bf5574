/*
 * Moves a flying drone along a ground nav mesh while holding it at an altitude above the path. The
 * NavMeshAgent stays at ground level: UpdateNavigation puts the agent's next position below the
 * drone each tick and eases m_CurrentAltitude toward m_MaxAltitude. It then moves the drone
 * straight at the destination when the nav mesh is ignored, or takes m_WantPos from the first path
 * point and, once navigation has succeeded, moves the transform with PerformCheapMovement.
 * FixedUpdateV separately flies the Rigidbody toward m_WantPos with drag, thrust and relative
 * torques, or aims at m_Drone.m_AimPos. It also stores the direction and speed values that
 * UpdateNavigation passes to the animator. CalcTorque is the shared helper that turns an angle
 * between two vectors into a signed torque amount.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Networking;

public class StateLocomotionFlyingDrone : StateLocomotion
{   
    /// <summary>
    /// Phase for the bobbing offsets; starting it at a random value up to 100 keeps separate drones
    /// out of step.
    /// </summary>
    float m_BobTimer;

    bool m_WaitForTurn = false;
    /// <summary>
    /// Height above the nav-mesh point that the drone flies at; UpdateNavigation moves it toward
    /// m_MaxAltitude by about one unit per second.
    /// </summary>
    public float m_CurrentAltitude = 3.0f;
    public float m_MaxAltitude = 3.0f;

    /// <summary>
    /// World-space point that FixedUpdateV steers the Rigidbody toward; SetDestination,
    /// PerformDirectMovement and UpdateNavigation set it.
    /// </summary>
    Vector3 m_WantPos;
    FlyingDroneAI m_Drone;
    /// <summary>
    /// Written by FixedUpdateV and sent to the animator by UpdateNavigation, together with m_Speed.
    /// </summary>
    float m_Direction;
    float m_Speed;
    /// <summary>
    /// Current ramped speed used by PerformCheapMovement; it changes by at most 3 units per second
    /// each second toward its target speed.
    /// </summary>
    float m_FlyMoveSpeed;

    public StateLocomotionFlyingDrone(AIEntity _owner)
        : base(_owner)
    {
        // The owner must be a FlyingDroneAI; otherwise m_Drone is null and AimAtTarget,
        // FixedUpdateV and UpdateRotation would throw on it.
        m_Drone = _owner as FlyingDroneAI;
        m_BobTimer = UnityEngine.Random.value * 100.0f;
    }

    /// <summary>
    /// Sets only the goal height; the current altitude reaches it gradually in UpdateNavigation.
    /// </summary>
    public override void SetMaxAlt(float _height)
    {
        m_MaxAltitude = _height;
    }

    /// <summary>
    /// Holds the drone level and turns it to face the aim point, with no thrust, so it hovers while
    /// aiming.
    /// </summary>
    void AimAtTarget()
    {
        Vector3 aimTarget = m_Drone.m_AimPos;
        if (DebugOptions.ms_DebugNavEnabled)
        {
            SetDebugText("Aim At Target " + aimTarget, false);
        }


        Vector3 direction = aimTarget - this.transform.position;
        direction.y = 0.0f;
        direction.Normalize();

        Vector3 velocity = m_Drone.GetComponent<Rigidbody>().velocity;
        // An impulse of −velocity × m_Drag every physics step gives drag proportional to speed.
        m_AIEntity.GetComponent<Rigidbody>().AddForce(-velocity * m_Drone.m_Drag, ForceMode.Impulse);
        velocity.Normalize();

        Vector3 forward = transform.forward;
        forward.y = 0.0f;
        forward.Normalize();
        Vector3 right = transform.right;
        right.y = 0.0f;
        right.Normalize();
        Vector3 up = transform.up;
        up.y = 0.0f;
        up.Normalize();

        // Yaw amount about the drone's up axis, from its level forward to the level direction
        // toward the aim point.
        float torquex = CalcTorque(forward, ref direction, transform.up);
        Vector3 wantright = transform.right;
        wantright.y = 0.0f;
        wantright.Normalize();
        // Roll amount that brings the right axis back to its own level projection, flattening any
        // bank.
        float torquey = CalcTorque(transform.right, ref wantright, transform.forward);
        float torquez = CalcTorque(transform.forward, ref direction, transform.right);
        if (DebugOptions.ms_DebugNavEnabled)
        {
            Vector3 currentAV = m_AIEntity.GetComponent<Rigidbody>().angularVelocity;
            SetDebugText(" dotX " + torquez + " dotY " + torquex + " dotZ " + torquey + " tfy " + transform.forward.y + " currentAV " + currentAV, false);
        }

        // Relative torque axes are local right, up and forward, so the pitch amount goes on x, yaw
        // on y and roll on z, each scaled by the drone's rotation gain for that axis.
        m_AIEntity.GetComponent<Rigidbody>().AddRelativeTorque(torquez * m_Drone.m_RotX, torquex * m_Drone.m_RotY, torquey * m_Drone.m_RotZ, ForceMode.Acceleration);

        if (DebugOptions.ms_DebugNavEnabled)
        {
            VelleZo.DrawLine(transform.position, transform.position + direction * 3.0f, Color.blue, DebugLineType.Locomotion);
            VelleZo.DrawLine(transform.position, transform.position + transform.forward * 3.0f, Color.blue, DebugLineType.Locomotion);
        }
    }

    /// <summary>
    /// Kinematic move straight toward the destination at the current altitude, used while the nav
    /// mesh is ignored.
    /// </summary>
    protected override void PerformDirectMovement()
    {
        // Destinations within one unit of the world origin are logged as errors.
        if (m_NavDestination.magnitude < 1.0f)
        {
            Debug.LogError(m_Owner.name + " Flying Drone: attempt to nav to origin", m_Owner.gameObject);
        }
        m_WantPos = m_NavDestination + Vector3.up * m_CurrentAltitude;
        Vector3 dif = m_WantPos - this.transform.position;

        if (DebugOptions.ms_DebugNavEnabled)
        {
            VelleZo.DrawLine(m_NavDestination, this.transform.position, Color.blue, DebugLineType.Locomotion);
        }
        float dist = dif.magnitude;
        if (dist > 0.3f)
        {
            Vector3 flattenedDif = dif;
            flattenedDif.y = 0.0f;
            // Yaw snaps to the target only when the horizontal gap exceeds 0.3, so a target almost
            // straight above or below does not spin the drone.
            if (flattenedDif.magnitude > 0.3f)
            {
                flattenedDif.Normalize();
                Quaternion rot = Quaternion.LookRotation(flattenedDif);
                this.transform.rotation = rot;
            }
            // dif / dist is a unit vector, so the drone moves 3.5 units per second; at 60 fps that
            // is about 0.058 per frame.
            this.transform.position = this.transform.position + (dif / dist) * 3.5f * Time.deltaTime;

            m_NavAgent.nextPosition = this.transform.position - Vector3.up * m_CurrentAltitude;
        }
        else
        {
            // On arrival, clearing m_ignoreNavMesh returns UpdateNavigation to path following on
            // the next tick.
            m_NavAgent.Stop();
            Stop();
            m_ignoreNavMesh = false;
        }
    }

    /// <summary>
    /// Physics step: applies drag, lateral drag, thrust along the body's up axis and steering
    /// torques to move the Rigidbody toward m_WantPos.
    /// </summary>
    public void FixedUpdateV()
    {
        if (m_Drone.m_AimEnabled)
        {
            AimAtTarget();
            return;
        }

        if (DebugOptions.ms_DebugNavEnabled)
        {
            VelleZo.DrawSphere(m_WantPos, 0.1f, Color.red, DebugLineType.Locomotion);
            VelleZo.DrawLine(transform.position, m_WantPos, Color.red, DebugLineType.Locomotion);
        }

        Vector3 direction = m_WantPos - this.transform.position;
        float dist = direction.magnitude;
        direction.Normalize();

        Vector3 velocity = m_Drone.GetComponent<Rigidbody>().velocity;

        Vector3 directionFlat = direction;
        directionFlat.y = 0.0f;

        directionFlat.Normalize();
        Vector3 cross = Vector3.Cross(transform.forward, directionFlat);

        float dot = Vector3.Dot(transform.forward, directionFlat);
        dot = Mathf.Clamp(dot, -1.0f, 1.0f);
        float angle = Mathf.Acos(dot);

        // Same signed angle/π scheme as CalcTorque: a target 90° to the left gives −0.5.
        if (angle > 0.01f)
        {
            m_Direction = angle / Mathf.PI;
            if (cross.y < 0.0f)
            {
                m_Direction = -m_Direction;
            }
        }
        else
        {
            m_Direction = 0.0f;
        }

        float velInDir = Vector3.Dot(velocity, directionFlat);
        float flySpeed = m_Drone.m_FlySpeed;
        // The animator speed is the velocity toward the target, clamped to −1..1.
        m_Speed = Mathf.Clamp(velInDir, -1.0f, 1.0f);
        // Within 2 units the allowed speed falls linearly: at dist 1 the drone may fly at half
        // m_FlySpeed, at 0 it may not push at all.
        if (dist < 2.0f)
        {
            float speedFactor = dist / 2.0f;
            if (speedFactor < 0.0f)
            {
                speedFactor = 0.0f;
            }

            flySpeed = m_Drone.m_FlySpeed * speedFactor;
        }
        if (DebugOptions.ms_DebugNavEnabled)
        {
            SetDebugText(" velInDir " + velInDir + "delta " + direction + " vel " + velocity + " flySpeed " + flySpeed, false);
        }
        float heightDif = m_WantPos.y - this.transform.position.y;

        //air resistance
        m_AIEntity.GetComponent<Rigidbody>().AddForce(-velocity * m_Drone.m_Drag, ForceMode.Impulse);
        velocity.Normalize();

        Vector3 forward = transform.forward;
        forward.y = 0.0f;
        forward.Normalize();
        Vector3 right = transform.right;
        right.y = 0.0f;
        right.Normalize();
        Vector3 up = transform.up;
        up.y = 0.0f;
        up.Normalize();

        // up is the horizontal part of the body's up axis, so heightY is positive when the drone
        // is tilted toward the target, 1 when the tilt points straight at it. A level drone has no
        // horizontal up part, and Unity's Normalize then returns zero, making heightY 0.
        float heightY = Vector3.Dot(directionFlat, up);

        // velocity was normalized above, so this impulse grows with the share of motion that is
        // sideways, not with speed.
        float sideAmount = Vector3.Dot(right, velocity);
        m_AIEntity.GetComponent<Rigidbody>().AddForce(-right * sideAmount * m_Drone.m_DragLateral, ForceMode.Impulse);

        // Thrust is applied only below the allowed speed, farther than 0.3 from the target, and
        // while tilted toward it.
        if (velInDir < flySpeed && dist > 0.3f && heightY>0.0f)
        {
            direction.x = transform.up.x * m_Drone.m_ForceMult * heightY;
            direction.z = transform.up.z * m_Drone.m_ForceMult * heightY;
            direction.y = heightDif * m_Drone.m_ForceMultVert * transform.up.y;

            // Horizontal thrust is kept only when the tilt lines up closely with the target
            // direction (dot above 0.9); otherwise only the height correction is applied.
            if (heightY > 0.9f)
            {
                m_AIEntity.GetComponent<Rigidbody>().AddForce(direction, ForceMode.Acceleration);
            }
            else
            {
                direction.x = 0;
                direction.z = 0;
                m_AIEntity.GetComponent<Rigidbody>().AddForce(direction, ForceMode.Acceleration);
            }

            if (DebugOptions.ms_DebugNavEnabled)
            {
                VelleZo.DrawLine(m_WantPos, transform.position, Color.magenta, DebugLineType.Locomotion);
            }
        }
        // An up axis with y below 0.1 means the drone is tipped past about 84°; it torques back
        // about whichever of pitch or roll is tipped further.
        if (transform.up.y < 0.1f)
        {
            if (Math.Abs(transform.forward.y) > Math.Abs(transform.right.y))
            {
                m_AIEntity.GetComponent<Rigidbody>().AddRelativeTorque(-m_Drone.m_RotX, 0.0f, 0.0f, ForceMode.Acceleration);
            }
            else
            {
                m_AIEntity.GetComponent<Rigidbody>().AddRelativeTorque(0.0f, 0.0f, -m_Drone.m_RotZ, ForceMode.Acceleration);
            }
        }
        else
        {
            // Near the target it tilts like a helicopter: weak yaw (0.2 scale) plus pitch and roll
            // leaning toward the target.
            if (dist < m_Drone.m_DistToBeHeli)
            {
                float torquexVel = CalcTorque(forward, ref directionFlat, transform.up) * 0.2f;
                // Lean strength is between m_TiltMin/4 and 0.5; e.g. dist 1 with m_TiltMin 0.5
                // gives 0.25.
                float distFactor = Mathf.Clamp(dist, m_Drone.m_TiltMin, 2.0f ) / 4.0f;
                // Braking: if speed toward the target is above dist × m_BreakFactor, the lean
                // target is reversed so the drone tips away and slows. With a factor of 1, dist
                // 1.5 and speed 2 it brakes.
                if (velInDir > dist * m_Drone.m_BreakFactor)
                {
                    directionFlat = -directionFlat;
                }
                if (DebugOptions.ms_DebugNavEnabled)
                {
                    VelleZo.DrawLine(transform.position, transform.position + directionFlat * m_CurrentAltitude, Color.blue, DebugLineType.Locomotion);
                    VelleZo.DrawSphere(m_Owner.position, dist * m_Drone.m_BreakFactor, Color.yellow, DebugLineType.Locomotion);
                    VelleZo.DrawSphere(m_Owner.position, velInDir, Color.cyan, DebugLineType.Locomotion);

                }

                Vector3 wantright = right;
                // Dipping the wanted right axis by the sideways share of the target direction
                // rolls the drone toward a target on its side.
                wantright.y = -Vector3.Dot(transform.right, directionFlat) * distFactor;
                wantright.Normalize();

                float torquey = CalcTorque(transform.right, ref wantright, transform.forward);

                // Likewise tips the nose down toward a target ahead, or up toward one behind.
                forward.y = -Vector3.Dot(transform.forward, directionFlat) * distFactor;
                forward.Normalize();


                float torquez = CalcTorque(transform.forward, ref forward, transform.right);
                if (DebugOptions.ms_DebugNavEnabled)
                {
                    Vector3 currentAV = m_AIEntity.GetComponent<Rigidbody>().angularVelocity;
                    SetDebugText(" dotX " + torquez + " dotY " + torquexVel + " dotZ " + torquey + " tfy " + transform.forward.y + " velInDir " + velInDir + " currentAV " + currentAV, false);
                }

                m_AIEntity.GetComponent<Rigidbody>().AddRelativeTorque(torquez * m_Drone.m_RotX * m_Drone.m_TiltFactor, torquexVel * m_Drone.m_RotY, torquey * m_Drone.m_RotZ * m_Drone.m_TiltFactor, ForceMode.Acceleration);
            }
            else
            {
                // Cruise mode: full-strength yaw toward the target.
                float torquexVel = CalcTorque(forward, ref directionFlat, transform.up);
                Vector3 wantright = transform.right;
                // Banks into the turn: the wanted right axis drops by twice the yaw amount, so a
                // 90° turn (0.5) asks for a steep bank.
                wantright.y = -torquexVel * 2.0f;
                wantright.Normalize();
                float torquey = CalcTorque(transform.right, ref wantright, transform.forward);

                float forwardTorqueAmount = Mathf.Clamp(dist, 0.0f, 1.0f);
                // Nose-down pitch fixed at y = −0.4 on a unit level vector, about 22° once dist
                // reaches 1, less when closer.
                forward.y = -0.4f * forwardTorqueAmount;
                forward.Normalize();


                float torquez = CalcTorque(transform.forward, ref forward, transform.right);
                if (DebugOptions.ms_DebugNavEnabled)
                {
                    Vector3 currentAV = m_AIEntity.GetComponent<Rigidbody>().angularVelocity;
                    SetDebugText(" dotX " + torquez + " dotY " + torquexVel + " dotZ " + torquey + " tfy " + transform.forward.y + " velInDir " + velInDir + " currentAV " + currentAV, false);
                }

                m_AIEntity.GetComponent<Rigidbody>().AddRelativeTorque(torquez * m_Drone.m_RotX, torquexVel * m_Drone.m_RotY, torquey * m_Drone.m_RotZ, ForceMode.Acceleration);
            }
        }
    }

    /// <summary>
    /// Returns the angle between actual and want divided by π (0..1), negative when rotating actual
    /// onto want runs against axisOfRotation. For example, 90° gives ±0.5. The inputs need unit
    /// length for the dot to be a cosine. want is passed by ref but not changed.
    /// </summary>
    float CalcTorque(Vector3 actual, ref Vector3 want, Vector3 axisOfRotation)
    {
        float dot = Vector3.Dot(actual, want);
        dot = Mathf.Clamp(dot, -1.0f, 1.0f);
        dot = Mathf.Acos(dot);
        dot /= Mathf.PI;

        // The cross product's side of axisOfRotation gives the direction of rotation.
        Vector3 cross = Vector3.Cross(actual, want);

        //this axis could be transform.up
        if(Vector3.Dot(cross , axisOfRotation) < 0.0f)
        {
            dot = -dot;
        }
        return dot;
    }

    /// <summary>
    /// Overridden with no body, so requests to change root motion have no effect on the drone.
    /// </summary>
    protected override void SetRootMotion(bool _enable)
    {
    }

    /// <summary>
    /// Chooses the agent speed from the move type, with 3.5 for any unlisted type. It places the
    /// agent on the floor under the drone, builds the path through the base class, and sets
    /// m_WantPos from the first path point.
    /// </summary>
    public override void SetDestination(Vector3 _dest, bool _useNearestPointOnNavMesh, bool _ignoreNavMesh, State _fromState, NavMeshPath _path = null)
    {
        float moveSpeed = 3.5f;

        switch (m_MoveTypeInternal)
        {
            case MoveType.WALK:
                moveSpeed = 1.35f;
                break;
            case MoveType.RUN:
                moveSpeed = 3.4f;
                break;
            case MoveType.SPRINT:
                moveSpeed = 7.1f;
                break;
            case MoveType.SHOLDER_CHARGE:
                moveSpeed = 7.0f;
                break;
            case MoveType.NINJA_CHARGE:
                moveSpeed = 7.0f;
                break;
            default:
                break;
        }

        m_NavAgent.speed = moveSpeed;

        Vector3 startPos = m_Owner.position;
        // The start point is moved to the floor found by the raycast; a failure is only logged and
        // the unchanged position is used.
        if ( !AIEntity.GetFloorPosRayCast(ref startPos, 1.5f, 6.5f))
        {
            Debug.LogError(m_Owner.name + " failed to find floor from start pos " + m_Owner.position + " dest " + startPos, m_Owner.gameObject);
        }
        // Warping and finishing any off-mesh link come before the base call so the path is built
        // from the floor point.
        Warp(startPos);
        FinishOffMeshLink();
        base.SetDestination(_dest, _useNearestPointOnNavMesh, _ignoreNavMesh, _fromState, _path);
        // Without a path the raw destination becomes m_WantPos, with no altitude added.
        if ((null == m_NavPath) || (m_NavPath.Count == 0))
        {
            VelleZo.LogError("no nav path for setdest" + _dest, m_AIEntity.gameObject);
            m_WantPos = _dest;
            if (_dest.magnitude < 1.0f)
            {
                Debug.LogError(m_Owner.name + " Flying Drone: attempt to nav to origin" + _dest, m_Owner.gameObject);
            }
        }
        else
        {
            // The first path corner raised by the current altitude is where the physics steering
            // flies.
            m_WantPos = m_NavPath[0] + Vector3.up * m_CurrentAltitude;
            if (m_NavPath[0].magnitude < 1.0f)
            {
                Debug.LogError(m_Owner.name + " Flying Drone: attempt to nav to origin" + m_NavPath[0], m_Owner.gameObject);
            }
        }
    }

    /// <summary>
    /// Vertical-only bob, a cosine of the timer with speed and amplitude read from DebugOptions.
    /// </summary>
    Vector3 CalcBobbingPositionOffset()
    {
        return (Vector3.up * Mathf.Cos(m_BobTimer * DebugOptions.Get().m_CarBobSpeed) * DebugOptions.Get().m_CarBobAmplitude);
    }

    /// <summary>
    /// Pitch and roll sway in degrees (Euler x and z), each with its own speed and amplitude from
    /// DebugOptions; yaw stays 0.
    /// </summary>
    Quaternion CalcBobbingRotationOffset()
    {
        float pitch = Mathf.Cos(m_BobTimer * DebugOptions.Get().m_CarPitchSpeed) * DebugOptions.Get().m_CarPitchAmplitude;
        float yaw = Mathf.Cos(m_BobTimer * DebugOptions.Get().m_CarYawSpeed) * DebugOptions.Get().m_CarYawAmplitude;

        return Quaternion.Euler(pitch, 0.0f, yaw);
    }

    /// <summary>
    /// Turns the drone toward the agent's steering target, or the aim point when aiming. Yaw is
    /// rate-limited, and within 30° of the target the pitch is blended toward it as well.
    /// </summary>
    public void UpdateRotation(FaceDirection faceDir)
    {
        // Direct movement sets its own rotation, so this does nothing while the nav mesh is
        // ignored.
        if (m_ignoreNavMesh)
        {
            return;
        }
        Vector3 steeringTarget = m_NavAgent.steeringTarget;
        // The steering target is on the ground, so it is raised to 80% of the flying altitude to
        // give the nose something to look at.
        steeringTarget.y += m_CurrentAltitude * 0.8f;
        if (m_Drone.m_AimEnabled)
        {
            steeringTarget = m_Drone.m_AimPos;
        }

        Vector3 direction = steeringTarget - transform.position;
        Vector3 flattenedDir = direction;
        flattenedDir.y = 0.0f;

        // Horizontally within 0.05 the yaw angle is unstable, so the turn is skipped unless
        // aiming.
        if (!m_Drone.m_AimEnabled && flattenedDir.magnitude < 0.05f)
        {
            return;
        }

        Vector3 startDir = transform.forward;
        startDir.y = 0.0f;
        float angle = FaceDirection.GetAngleBetween(startDir, ref flattenedDir);

        float degrees = angle * 180.0f / Mathf.PI;
        // Same per-frame cap as the biped: degrees per second to radians per frame.
        float MaxTurnSpeed = m_AIEntity.m_MaxTurnPerSecond / 180.0f * Mathf.PI;
        float maxTurn = MaxTurnSpeed * Time.deltaTime;
        if (angle > maxTurn)
        {
            angle = maxTurn;
        }
        if (angle < -maxTurn)
        {
            angle = -maxTurn;
        }
        angle = angle * 180.0f / Mathf.PI;
        Quaternion rotChange = Quaternion.AngleAxis(angle, Vector3.up);
        transform.rotation = transform.rotation * rotChange;

        // degrees is the angle before capping, so pitch blending starts only once the real heading
        // error is under 30°.
        if (Mathf.Abs(degrees) < 30.0f)
        {
            Vector3 startFlat = transform.forward;
            direction = Vector3.Lerp(startFlat, direction, 0.1f);
            if (m_Drone.m_AimEnabled)
            {
                Quaternion rot = Quaternion.LookRotation(direction, Vector3.up);
                transform.rotation = rot;
            }
            else
            {
                Vector3 clampto = direction;


                // Caps the vertical part of the look direction at 0.3 before renormalizing,
                // limiting how steeply the drone pitches up or down.
                float maxHeight = 0.3f;
                clampto.Normalize();
                if (clampto.y > (maxHeight))
                {
                    clampto.y = maxHeight;
                    clampto.Normalize();
                }
                if (clampto.y < (-maxHeight))
                {
                    clampto.y = -maxHeight;
                    clampto.Normalize();
                }

                Quaternion rot = Quaternion.LookRotation(clampto, Vector3.up);
                // Moves 20% of the remaining way to the wanted rotation per call, a smoothed
                // approach rather than a snap.
                transform.rotation = Quaternion.Lerp(transform.rotation, rot, 0.2f);
            }
        }
        else
        {
            transform.rotation = transform.rotation * Quaternion.identity;
        }
    }

    /// <summary>
    /// Kinematic movement along the path at a smoothly ramped speed, holding the drone at the
    /// agent's height plus the altitude.
    /// </summary>
    protected override void PerformCheapMovement()
    {
        DirectMovementCompleteOffMeshLinkIfDoor();
        if (DebugOptions.ms_DebugEnabled)
        {
            if (m_DebugNavPath.Count > 1)
            {
                Vector3 prev = m_DebugNavPath.First.Value;
                foreach (Vector3 current in m_DebugNavPath)
                {
                    VelleZo.DrawLine(prev + new Vector3(0, 1, 0), current + new Vector3(0, 1, 0), Color.cyan, DebugLineType.Locomotion);
                    prev = current;
                }
            }
        }
        // The bob phase advances only while this movement runs.
        m_BobTimer += Time.deltaTime;
        Vector3 curMoveDir = GetDesiredDirection();
        float desiredMoveAmount = curMoveDir.magnitude;
        float speed = m_NavAgent.speed;
        Vector3 delta = m_NavDestination - transform.position;
        delta.y = 0.0f;
        // Within one unit horizontally of the destination the target speed is halved, and while
        // stopping it is zero.
        if (delta.magnitude < 1.0f)
        {
            speed = speed * 0.5f;
        }
        if (NavStatus.STOPPING == m_NavStatus)
        {
            speed = 0.0f;
        }
        // Ramping at 3 units per second means reaching 3.4 from rest takes about 1.13 seconds.
        if (m_FlyMoveSpeed < speed)
        {
            m_FlyMoveSpeed += Time.deltaTime * 3.0f;
        }
        if (m_FlyMoveSpeed > speed)
        {
            m_FlyMoveSpeed -= Time.deltaTime * 3.0f;
        }
        // Clamping to the target speed means a lower target cuts the speed at once, so only
        // speeding up is gradual.
        m_FlyMoveSpeed = Mathf.Clamp(m_FlyMoveSpeed, 0.0f, speed);

        // Stopping finishes only once the ramped speed has fallen below 0.1.
        if (m_FlyMoveSpeed < 0.1f)
        {
            if (NavStatus.STOPPING == m_NavStatus)
            {
                m_NavStatus = NavStatus.NONE;
            }
        }

        // Once the remaining desired move fits in one frame's step, it is applied unchanged so the
        // drone lands on the point.
        if (desiredMoveAmount > m_FlyMoveSpeed * Time.deltaTime)
        {
            curMoveDir.y = 0.0f;
            curMoveDir.Normalize();
            Vector3 offsetNavPos = m_NavAgent.nextPosition;
            // Vertical motion closes the gap between the drone's height and the agent's next
            // height plus altitude, scaled by the same step as the horizontal part.
            curMoveDir.y = offsetNavPos.y + m_CurrentAltitude - transform.position.y;
            curMoveDir *= m_FlyMoveSpeed * Time.deltaTime;

        }

        transform.position += curMoveDir;

    }

    /// <summary>
    /// Per-frame navigation: syncs the ground agent with the drone, handles doors and altitude, and
    /// chooses direct or path movement.
    /// </summary>
    protected override void UpdateNavigation()
    {
        if (m_AIEntity.IsStunned())
        {
            return;
        }
        // The agent is kept altitude units below the drone before any door or path check reads its
        // position.
        m_NavAgent.nextPosition = transform.position - Vector3.up * m_CurrentAltitude;
        if( CheckForUpcomingDoors() )
        {
            return;
        }  
        DistToNextDoorAndOffMeshLinkFix();
        if( m_NavAgent.isOnOffMeshLink )
        {
            if( CheckForWonkaDoors() )
            {
                return;
            }
        }
        // Altitude moves one unit per second toward the maximum from either side.
        if ( m_CurrentAltitude < m_MaxAltitude )
        {
            m_CurrentAltitude += Time.deltaTime;
        }
		if( m_CurrentAltitude > m_MaxAltitude )
		{
            m_CurrentAltitude -= Time.deltaTime;
		}
        TickNavAgent();
        // Direct movement replaces path following for the rest of the tick.
        if (m_ignoreNavMesh)
        {
            PerformDirectMovement();
            return;
        }
        // When a queued path has been processed, the flight target moves to its first corner.
        if( HandlePendingNav() )
        {
            m_WantPos = m_NavPath[0] + Vector3.up * m_CurrentAltitude;
            Vector3 flattenedPos = m_NavPath[0];
            if (flattenedPos.magnitude < 1.0f)
            {
                Debug.LogError(m_Owner.name + " Flying Drone: attempt to nav to origin" + m_NavPath[0], m_Owner.gameObject);
            }
        }

        // Animator values are skipped while time is almost stopped.
        if (UnityEngine.Time.timeScale > 0.01f)
        {
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, m_Direction, false);
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, m_Speed, false);       
        }
        if (null != m_Animator)
        {
        }     
        if( DebugOptions.ms_DebugNavEnabled )
        {
            if( DEBUG_text.ms_CurrentPageIndex == (int) DebugPage.Locomotion )
            {
                SetDebugText(" nav status " + m_NavStatus, false);
            }
        }
        Vector3 delta = transform.position - m_NavDestination;
        delta.y = 0.0f;
        float distLeft = delta.magnitude;

        // Within 0.5 units horizontally the drone counts as arrived: status NONE and move speed 0.
        if (distLeft <= 0.5f)
        {
            m_NavStatus = NavStatus.NONE;
            SetMoveSpeed(0.0f, true);
            return;
        }
    	
        if( DebugOptions.ms_DebugNavEnabled && DEBUG_text.ms_CurrentPageIndex == (int)DebugPage.Locomotion )
        {
            SetDebugText(" Nav Done ", false);
        }

        // Path movement runs only in the SUCCESS or STOPPING states; any other state only writes
        // debug text and returns.
        if ((m_NavStatus != NavStatus.SUCCESS) && (m_NavStatus != NavStatus.STOPPING))
        {
            if (DebugOptions.ms_DebugNavEnabled && DEBUG_text.ms_CurrentPageIndex == (int)DebugPage.Locomotion)
            {
                float delToDest = (transform.position - m_NavDestination).magnitude;
                AnimatorClipInfo[] clipInfo = m_Animator.GetCurrentAnimatorClipInfo(0);
                SetDebugText("dist to destination " + delToDest, false);
                foreach (AnimatorClipInfo clip in clipInfo)
                {
                    SetDebugText("Stopped? clip " + clip.clip.name + " weight " + clip.weight, false);
                }                
            }
            return;
        }

        if( null != m_Animator )
		{
            // Both complete and partial paths are followed; any other path status leaves the drone
            // in place.
            if ((NavMeshPathStatus.PathComplete == m_NavAgent.pathStatus) || (NavMeshPathStatus.PathPartial == m_NavAgent.pathStatus))
            {
                if ((NavStatus.SUCCESS == m_NavStatus) || (NavStatus.STOPPING == m_NavStatus))
                {
                    PerformCheapMovement();	
                    m_NavAgent.transform.position = transform.position -Vector3.up * m_CurrentAltitude;
                }
            }
            else
            {
                if( DebugOptions.ms_DebugNavEnabled )
                {
                    Log( transform + " path not complete no changes speed queued? " + m_NavQueued + " dest " + m_NavDestination + " queued " + m_NavDestinationQ, 0, false );
                    if( DEBUG_text.ms_CurrentPageIndex == (int) DebugPage.Locomotion )
                    {
                        VelleZo.ScreenLog("ai", "NO Movement requested  SPEED 0.0f");
                    
                        SetDebugText("navPath not complete  " + m_NavStatus, false);                    
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the navigation status and moves only the agent; the drone's transform is not moved
    /// here.
    /// </summary>
    public override void Warp(Vector3 _dest)
    {
        m_NavStatus = NavStatus.NONE;

        Vector3 prePos = this.transform.position;


        m_NavAgent.Warp(_dest);

    }
}
