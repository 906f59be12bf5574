using UnityEngine;
using System;

public class MechIK : MonoBehaviour {

    public bool freeze = false;

    [RangeAttribute(0f, 1f)]
    public float weight = 1f;

    [SerializeField]
    LayerMask rootContact;            // Which layers do we cast rays against to cast the root of the mech against the ground?

    [SerializeField]
    [RangeAttribute(0f, 10f)]
    float raycastDistance = 10f;      // Distance to cast the rays

    [RangeAttribute(-45f, 45f)]
    [SerializeField]
    float raycastFocus = 10f;         // Up/down rotation of the raycasts

    [SerializeField]
    LayerMask walkable;               // Which layers do we cast rays against?

    [RangeAttribute(0f, 2f)]
    [SerializeField]
    float footRadius = 0.25f;         // Radius around the feet

    [RangeAttribute(0f, 30f)]
    [SerializeField]
    float footSpeed = 4f;             // Speed of moving the foot towards the target

    [SerializeField]
    [RangeAttribute(0f, 2f)]
    float kneeRadius = 1f;            // Radius around the knees

    [SerializeField]
    [RangeAttribute(0f, 30f)]
    float kneeSpeed = 5;              // Speed of moving the knee away from collisions

    [RangeAttribute(0f, 1f)]
    [SerializeField]
    float kneeMinHeight = 0.6f;

    [SerializeField]
    [RangeAttribute(0f, 1f)]
    float upperLegIKWeight = 0.5f;    // The weight of applying IK to the upper leg bone

    [SerializeField]
    [RangeAttribute(0f, 30f)]
    float rootPositionSpeed = 5f;     // Speed of moving the root towards the target

    [RangeAttribute(0f, 30f)]
    [SerializeField]
    float rootRotationSpeed = 5f;     // Speed of rotating the root towards the target

    public Pelvis pelvis;             // Class to store the pelvis object references and data

    public Leg[] legs;                // Classes to store the leg object references and data

    public Vector3 up { get; private set; } // Gets "up" from transform's perspective

    bool lastFreeze;

    Vector3 defaultLocalPosition;
    Quaternion defaultLocalRotation;

    RaycastHit rootHit = new RaycastHit();

    void Start() {
        // foreach leg, Initiate the leg
        foreach (Leg leg in legs) leg.Initiate(this);
        // Initiate the pelvis
        pelvis.Initiate(this);
        SetDefaults();
    }
    /// <summary>
    /// Restores the captured bone rotations before this frame's solve, so the IK rotations applied
    /// in the previous LateUpdate never compound.
    /// </summary>
    void Update() {
        if (weight <= 0) return;
        // Once frozen for more than one frame, LateUpdate holds the pose instead.
        if (freeze && lastFreeze) return;
        FixTransforms(false);
    }
    void SetDefaults() {
        defaultLocalPosition = transform.localPosition;
        defaultLocalRotation = transform.localRotation;
        foreach (Leg leg in legs) leg.SetDefaults();
        pelvis.SetDefaults();
    }

    void FixTransforms(bool fixRoot) {
        // Re-assign the default bone rotations
        if (fixRoot) {
            transform.localPosition = defaultLocalPosition;
            transform.localRotation = defaultLocalRotation;
        }
        pelvis.FixTransforms();
        foreach (Leg leg in legs) leg.FixTransforms();
    }

    void LateUpdate() {
        // Also runs on the first frozen frame (lastFreeze still false), so that frame is solved
        // before its pose is captured.
        if (weight > 0f && (!freeze || !lastFreeze)) {
            // Cached before the legs update because Leg.Update and the pelvis read mech.up.
            up = transform.up;
            // foreach leg, Update the leg
            foreach (Leg leg in legs) leg.Update();
            // Adjust Root Position and Root Rotation
            UpdateRoot();
            // Adjust the Pelvis position
            pelvis.UpdateRotation();
            pelvis.UpdatePosition();
            // foreach leg, Update the leg IK
            foreach (Leg leg in legs) leg.UpdateIK();
        }

        // Captures the just-solved pose as the defaults, so a frozen mech keeps its last IK pose.
        if (freeze && !lastFreeze) SetDefaults();
        // Holds the captured pose, root included, on every further frozen frame.
        if (freeze && lastFreeze) FixTransforms(true);
        lastFreeze = freeze;
    }

    void UpdateRoot() {
        // Move the root GameObject
        if (rootPositionSpeed > 0f) {
            rootHit.point = transform.position + Physics.gravity * Time.deltaTime;

            // The ray starts raycastDistance above the root and spans twice that, so ground within
            // ±raycastDistance is found; with 10 that is 10 above to 10 below.
            Physics.Raycast(transform.position + up * raycastDistance, -up, out rootHit, raycastDistance * 2f, rootContact);
            // Per-frame eased step: with deltaTime 0.016, speed 5 and weight 1, the root covers 8%
            // of the remaining gap.
            transform.position = Vector3.Lerp(transform.position, rootHit.point, Time.deltaTime * rootPositionSpeed * weight);
        }

        // Rotate the root GameObject
        if (rootRotationSpeed > 0f) {
            Vector3 legsRootContactPointNormal = GetLegsRootContactPointNormal();

            // Tilts the current rotation so its up axis meets the normal built from the legs'
            // contact points.
            Quaternion r = Quaternion.FromToRotation(up, legsRootContactPointNormal) * transform.rotation;
            transform.rotation = Quaternion.Lerp(transform.rotation, r, Time.deltaTime * rootRotationSpeed * weight);

        }
    }

    // Get the normal from the root to all the legs for aligning the root position respectively
    Vector3 GetLegsRootContactPointNormal() {
        // With no legs this stays as up.
        Vector3 normal = up;
        foreach (Leg leg in legs) {
            Vector3 p = leg.rootContactPoint - transform.position;
            Vector3 np = up;
            Vector3 op = p;

            // Makes op the unit direction of p flattened onto the plane perpendicular to up.
            Vector3.OrthoNormalize(ref np, ref op);
            // The tilt of this leg's contact point above or below that plane, accumulated into the
            // normal.
            Quaternion q = Quaternion.FromToRotation(op, p);
            normal = q * normal;
        }
        return normal;
    }

    // Just drawing some debug stuff
    void OnDrawGizmosSelected() {
        foreach (Leg leg in legs) leg.DrawGizmos(this);
    }

    // The class to define the IK bone chains of a leg
    [Serializable]
    public class Leg {
        public Transform bone1, bone2, bone3, bone4;  // The bone references - e.g. Thigh, Calf, Foot and Toes
        Vector3 up;                // Local Up axis of the leg

        float animatedHeight;      // Height of the GameObject from the hips to the toes

        Vector3 bone1Offset;       // Offset of shifting the upper leg bone (bone1)
        float blockDistance;       // Distance to the nearest obstacle at the knees

        MechIK mech;

        Quaternion defaultLocalRotation1, defaultLocalRotation2, defaultLocalRotation3, defaultLocalRotation4;

        RaycastHit footHit = new RaycastHit();
        RaycastHit kneeHit = new RaycastHit();
        RaycastHit rootContactHit = new RaycastHit();

        public Vector3 IKPosition { get; private set; }
        public Vector3 footOffset { get; private set; }
        public Vector3 rootContactPoint { get; private set; }

        public void DrawGizmos(MechIK mech) {
            if (!Application.isPlaying) return;

            // Drawing stuffs, mostly for debug
            if (mech.footRadius > 0f) {
                Gizmos.DrawWireSphere(bone4.position, mech.footRadius + footRadiusAdd);
            }
            if (mech.kneeRadius > 0f && mech.kneeSpeed > 0f) {
                Gizmos.DrawWireSphere(bone2.position, mech.kneeRadius);
            }

            Gizmos.DrawLine(bone4.position + up * mech.raycastDistance, bone4.position - up * mech.raycastDistance);
        }

        public void Initiate(MechIK mech) {
            this.mech = mech;
            rootContactPoint = bone4.position;
        }

        public void SetDefaults() {
            defaultLocalRotation1 = bone1.localRotation;
            defaultLocalRotation2 = bone2.localRotation;
            defaultLocalRotation3 = bone3.localRotation;
            defaultLocalRotation4 = bone4.localRotation;
        }
        public void FixTransforms() {
            bone1.transform.localRotation = defaultLocalRotation1;
            bone2.transform.localRotation = defaultLocalRotation2;
            bone3.transform.localRotation = defaultLocalRotation3;
            bone4.transform.localRotation = defaultLocalRotation4;
        }

        public void Update() {
            // Getting the height of the insteps
            animatedHeight = mech.transform.InverseTransformPoint(bone4.position).y;

            // Tips the cast axis by raycastFocus degrees about the axis perpendicular to up and
            // the knee-to-foot line; at 0 it stays mech.up.
            up = mech.raycastFocus != 0f? Quaternion.AngleAxis(-mech.raycastFocus, Vector3.Cross(mech.up, bone4.position - bone2.position)) * mech.up : mech.up;

            // Contact points only feed root rotation, so they are skipped when rootRotationSpeed
            // is 0; they ease at twice footSpeed.
            if (mech.rootRotationSpeed > 0f && Physics.Raycast(bone4.position + up * mech.raycastDistance, -up, out rootContactHit, mech.raycastDistance * 2f, mech.rootContact)) {
                rootContactPoint = Vector3.Lerp(rootContactPoint, rootContactHit.point, Time.deltaTime * mech.footSpeed * 2);
            } 

            UpdateFoot();
        }

        public void UpdateIK() {
            // Order matters: thigh bend first, then knee clearance on bone1, then the calf chain
            // last so the foot still ends on IKPosition.
            SolveUpperLegIK();
            SolveKnee();
            SolveLowerLegIK();
        }

        // Updating the target position of a foot by casting sphere against the walkable geometry hovering over the foot bone
        void UpdateFoot() {
            RaycastFoot();
            
            Vector3 targetPoint = footHit.point + up * animatedHeight;
            Vector3 direction = targetPoint - bone4.position;
            // Lerp eases by a fraction of the gap and MoveTowards adds a fixed step so the offset
            // actually arrives; footSpeed 4 at deltaTime 0.02 gives 8% plus 0.08 units.
            footOffset = Vector3.Lerp(footOffset, direction, Time.deltaTime * mech.footSpeed);
            footOffset = Vector3.MoveTowards(footOffset, direction, Time.deltaTime * mech.footSpeed);

            IKPosition = bone4.position + footOffset;
        }

        // Solving the bend direction of the upper leg bone (Thigh)
        void SolveUpperLegIK() {
            Vector3 bendDirection = GetBendDirection(IKPosition, bone1.position, bone2.position, bone4.position, bone1.up);
            ApplyBendDirection(bendDirection, bone1, bone2, bone4, mech.upperLegIKWeight * mech.weight);
        }

        // Solving the bend direction of the lower leg bone (Calf)
        void SolveLowerLegIK() {
            Vector3 bendDirection = GetBendDirection(IKPosition, bone2.position, bone3.position, bone4.position, bone2.up);
            ApplyBendDirection(bendDirection, bone2, bone3, bone4, mech.weight);
        }

        // Applying the bend direction to a bone chain
        void ApplyBendDirection(Vector3 bendDirection, Transform b1, Transform b2, Transform b3, float weight) {
            if (weight <= 0f) return;
            // Only the direction of bendDirection matters; b1 is turned so b1→b2 points along it.
            Quaternion fromTo = Quaternion.FromToRotation(b2.position - b1.position, bendDirection);

            // Partial weight blends from no rotation toward the full correction.
            if (weight < 1f) fromTo = Quaternion.Lerp(Quaternion.identity, fromTo, weight);

            b1.rotation = fromTo * b1.rotation;

            // Then b2 is turned so b2→b3 aims at the foot target.
            fromTo = Quaternion.FromToRotation(b3.position - b2.position, IKPosition - b2.position);

            if (weight < 1f) fromTo = Quaternion.Lerp(Quaternion.identity, fromTo, weight);

            b2.rotation = fromTo * b2.rotation;
        }

        // Raycast the ground using the feet
        void RaycastFoot() {
            footHit.point = bone4.position - up * mech.raycastDistance;
            Ray ray = new Ray(bone4.position + up * mech.raycastDistance, -up);
            if (mech.footRadius > 0f) {
                Physics.SphereCast(ray, mech.footRadius + footRadiusAdd, out footHit, mech.raycastDistance * 2f, mech.walkable);
            } else {
                Physics.Raycast(ray, out footHit, mech.raycastDistance * 2f, mech.walkable);
            }
        }

        // Get the bend direction from the bone lengths, the target and the bend normal
        Vector3 GetBendDirection(Vector3 target, Vector3 bone1, Vector3 bone2, Vector3 bone3, Vector3 bendNormal) {
            float sqrMagnitude1 = Vector3.SqrMagnitude(bone2 - bone1);
            float sqrMagnitude2 = Vector3.SqrMagnitude(bone3 - bone2);
            Vector3 reachToTarget = target - bone1;
            if (reachToTarget == Vector3.zero) return Vector3.zero;
            float magnitude = reachToTarget.sqrMagnitude;
            float targetDistance = (float)Math.Sqrt(magnitude);
            // Law of cosines: distance along the bone1→target line to the joint's projection. Bone
            // lengths 1 and 1, target 1.2 away: (1.44 + 1 − 1) / 2.4 = 0.6.
            float normalToIntersection = (magnitude + sqrMagnitude1 - sqrMagnitude2) / 2 / targetDistance;
            // Perpendicular offset of the joint, sqrt(1 − 0.36) = 0.8 in that example; clamped to
            // 0 when the target is out of reach, giving a straight chain.
            float toIntersection = (float)Math.Sqrt(Mathf.Clamp(sqrMagnitude1 - normalToIntersection * normalToIntersection, 0f, Mathf.Infinity));

            Vector3 cross = Vector3.Cross(reachToTarget, bendNormal);
            // Forward runs along the reach and local y along its cross with bendNormal, so the
            // joint bends within that plane.
            return Quaternion.LookRotation(reachToTarget, cross) * new Vector3(0, toIntersection, normalToIntersection);
        }

        // Add extra spacing to foot radius based on the foot offset from the ground
        float footRadiusAdd {
            get {
                // Extra radius only while the offset points up (foot rising); a zero offset gives
                // 0.
                if (Vector3.Dot(footOffset.normalized, up) < 0f) return 0f;
                // Half the offset length, capped at footRadius; offset 0.3 with radius 0.25 adds
                // 0.15, for 0.4 in all.
                return Mathf.Clamp(footOffset.magnitude * 0.5f, 0f, mech.footRadius);
            }
        }

        // Solving knees
        void SolveKnee() {
            if (mech.kneeSpeed <= 0) return;
            Vector3 origin = bone2.position;
            RaycastKnee(origin);

            Vector3 direction = Vector3.Project(kneeHit.point - origin, up);

            // The knee is raised only when ground lies within kneeMinHeight below it; ground 0.4
            // below with 0.6 gives a 0.2 lift, deeper ground gives none.
            direction += up * mech.kneeMinHeight;

            if (Vector3.Dot(direction.normalized, up) < 0f) {
                direction = Vector3.zero;
            }

            // Moves at kneeSpeed units per second toward the lift.
            bone1Offset = Vector3.MoveTowards(bone1Offset, direction, Time.deltaTime * mech.kneeSpeed);
            Vector3 kneeTarget = origin + bone1Offset;
            Vector3 tUp = bone1.up;
            Vector3 tForward = kneeTarget - bone1.position;
            // Keeps only the part of the thigh-to-target direction perpendicular to bone1.up; its
            // length is irrelevant because only the direction feeds FromToRotation.
            Vector3.OrthoNormalize(ref tUp, ref tForward);
            kneeTarget = bone1.position + tForward;
            Quaternion kneeFromTo = Quaternion.FromToRotation(origin - bone1.position, kneeTarget - bone1.position);
            if (mech.weight < 1f) kneeFromTo = Quaternion.Lerp(Quaternion.identity, kneeFromTo, mech.weight);
            bone1.rotation = kneeFromTo * bone1.rotation;
        }

        // Cast a sphere rather than just ray to avoid casting inside walkable geometry
        void RaycastKnee(Vector3 origin) {
            kneeHit.point = origin - up * mech.raycastDistance;
            Ray ray = new Ray(origin + up * mech.raycastDistance, -up);
            if (mech.kneeRadius > 0f) {
                Physics.SphereCast(ray, mech.kneeRadius, out kneeHit, mech.raycastDistance * 2f, mech.walkable);
            } else {
                Physics.Raycast(ray, out kneeHit, mech.raycastDistance * 2f, mech.walkable);
            }
        }
    }

    // The class to store pelvis bone references and data
    [Serializable]
    public class Pelvis {
        public Transform transform;

        [RangeAttribute(0f, 1f)]
        [SerializeField]
        float adjustPelvisPositionWeight = 1f;

        [SerializeField]
        [RangeAttribute(0f, 1f)]
        float adjustPelvisRotationWeight = 1f;

        [RangeAttribute(0f, 30f)]
        [SerializeField]
        float adjustPelvisPositionSpeed = 5f;

        [RangeAttribute(0f, 30f)]
        [SerializeField]
        float adjustPelvisRotationSpeed = 5f;

        [SerializeField]
        [RangeAttribute(-1f, 1f)]
        float pelvisHeightOffset;

        public Vector3 forwardAxis {
            get { return Vector3.forward; }
        }
        // up axis of the pelvis root
        public Vector3 upAxis {
            get { return -Vector3.right; }
        }
        // right axis of the pelvis root
        public Vector3 rightAxis {
            get { return Vector3.up; }
        }

        MechIK mech;

        Vector3 offset;

        Vector3 defaultLocalPosition;
        Quaternion defaultLocalRotation;
        Quaternion rotationOffset = Quaternion.identity;

        public void Initiate(MechIK mech) {
            this.mech = mech;
        }

        public void SetDefaults() {
            defaultLocalPosition = transform.localPosition;
            defaultLocalRotation = transform.localRotation;
        }
        public void FixTransforms() {
            transform.localPosition = defaultLocalPosition;
            transform.localRotation = defaultLocalRotation;
        }

        public void UpdatePosition() {
            if (adjustPelvisPositionWeight <= 0f) return;

            Vector3 targetOffset = GetLegsOffset() * adjustPelvisPositionWeight;

            offset = Vector3.Lerp(offset, targetOffset, Time.deltaTime * adjustPelvisPositionSpeed);
            // Added on top of the pose restored in Update each frame, so the offset does not
            // accumulate.
            transform.position += (offset + pelvisHeightOffset * (transform.rotation * upAxis)) * mech.weight;
        }

        public void UpdateRotation() {
            if (adjustPelvisRotationWeight <= 0f) return;

            Quaternion fromTo = Quaternion.FromToRotation(transform.rotation * upAxis, GetLegsPlaneNormal());
            if (adjustPelvisRotationWeight < 1f) fromTo = Quaternion.Lerp(Quaternion.identity, fromTo, adjustPelvisRotationWeight);

            // The correction itself is smoothed over time, then scaled by mech.weight.
            rotationOffset = Quaternion.Lerp(rotationOffset, fromTo, Time.deltaTime * adjustPelvisRotationSpeed);
            Quaternion r = rotationOffset;
            if (mech.weight < 1f) r = Quaternion.Lerp(Quaternion.identity, r, mech.weight);
            transform.rotation = r * transform.rotation;
        }

        Vector3 GetLegsOffset() {
            Vector3 pelvisOffset = Vector3.zero;
            // Average foot offset; with no legs the loop never divides and the result stays zero.
            foreach (Leg leg in mech.legs) pelvisOffset += leg.footOffset * (1f / mech.legs.Length);
            return pelvisOffset;
        }

        Vector3 GetLegsPlaneNormal() {
            Vector3 normal = mech.up;
            foreach (Leg leg in mech.legs) {
                Vector3 p = leg.IKPosition - mech.transform.position;
                Vector3 np = mech.up;
                Vector3 op = p;

                Vector3.OrthoNormalize(ref np, ref op);
                Quaternion q = Quaternion.FromToRotation(op, p);
                normal = q * normal;
            }
            return normal;
        }
    }

}
