/*
 * Drives a touch-controlled swimming character in Unity. Each frame, Update eases the current
 * rotation, roll, direction and position toward their targets, picks which child mesh animation is
 * visible, and then writes the results to three nested transforms and a bubble particle system.
 * Touch callbacks and the public Move, Snap, Trap, Release, Chomp and Trick calls only set targets
 * and state; the per-frame steps do the actual easing. Direction is a float that both selects
 * animation frames and scales movement speed, so the character barely moves until a turn animation
 * has progressed. Awake's init calls depend on each other: animators, position and bubbles are
 * found under the transforms that InitTransforms looks up.
 */
using UnityEngine;
using CalterelTouch;
using CalterelEngine;

namespace App.Game.Players
{
    /// <summary>
    /// Receives single-touch callbacks while enabled and tracks at most one touch at a time; a
    /// non-null m_Touch marks an active gesture.
    /// </summary>
    public class PlayerController : MonoBehaviour, ISingleTouchObserver
    {
        #region Members

        private GameController m_GameController;
        private MeshAnimator m_ChompAnimator;
        /// <summary>
        /// The only animator whose renderer is enabled after SetCurrentAnimator; null while
        /// trapped, which hides every mesh.
        /// </summary>
        private MeshAnimator m_CurrentAnimator;
        private MeshAnimator m_IdleAnimator;
        private MeshAnimator m_IdleBubblesAnimator;
        private MeshAnimator m_IdleToMoveOtherSideAnimator;
        private MeshAnimator m_IdleToMoveSameSideAnimator;
        private MeshAnimator m_IdleWaveAnimator;
        private MeshAnimator m_MoveAnimator;
        private MeshAnimator m_MoveToIdleAnimator;
        private MeshAnimator m_RollAnimator;
        private MeshAnimator m_TrickAnimator;
        /// <summary>
        /// Seconds spent in the plain idle animation since the last animator switch;
        /// SetCurrentAnimator resets it to zero.
        /// </summary>
        private float m_IdleAccumulatedTime;
        /// <summary>
        /// Alternates between 0 and 1 to choose the next idle variation.
        /// </summary>
        private int m_IdleIndex;
        /// <summary>
        /// Together with m_MoveFrame, times the looping frame inside the current move segment at 24
        /// frames per second.
        /// </summary>
        private float m_MoveAccumulatedTime;
        private int m_MoveFrame;
        private float m_MoveInterval;
        private Touch m_Touch;
        /// <summary>
        /// Offset from the character's centre to the grabbed point, so a drag doesn't make the
        /// character jump under the finger; UpdateTouchOffset decays it.
        /// </summary>
        private Vector3 m_TouchOffset;
        /// <summary>
        /// Direction values run from -1 to 1. The target is set from whole numbers, while the
        /// current value steps toward it each frame and the previous value records the step before.
        /// </summary>
        private float m_DirectionCurrent;
        private float m_DirectionPrevious;
        private float m_DirectionTarget;
        /// <summary>
        /// Roll progress from 0 to 1, which is mapped onto the roll animation's frames.
        /// </summary>
        private float m_RollCurrent;
        private float m_RollTarget;
        /// <summary>
        /// Facing as a unit vector in the xy plane; UpdateTransforms turns it into the Rotate
        /// child's z angle.
        /// </summary>
        private Vector3 m_RotationCurrent;
        /// <summary>
        /// OtherSide while a turn toward a direction behind the current facing is in progress,
        /// otherwise SameSide.
        /// </summary>
        private PlayerRotationMode m_RotationMode;
        private Vector3 m_RotationTarget;
        private Vector3 m_PositionCurrent;
        private Vector3 m_PositionDefault;
        private Vector3 m_PositionTarget;
        /// <summary>
        /// Displacement applied to the position once per Update, with no Time.deltaTime scaling.
        /// </summary>
        private Vector3 m_VelocityCurrent;
        private bool m_IsDragging;
        private bool m_IsAllowedToSnap;
        private PlayerState m_State;
        /// <summary>
        /// Called once when a snap finishes and then cleared; Move and Release discard it, so an
        /// interrupted snap never reports completion.
        /// </summary>
        private CompletionHandler m_CompletionHandler;
        /// <summary>
        /// The blocking being snapped into or trapped in; its EnterDirection decides the facing on
        /// arrival.
        /// </summary>
        private PlayerBlocking m_Blocking;
        /// <summary>
        /// Hierarchy of root (position), "Rotate" (angle and scale) and "Flip" (mirror about x,
        /// parent of the animated meshes).
        /// </summary>
        private Transform m_FlipTransform;
        private Transform m_PositionTransform;
        private Transform m_RotationTransform;
        private Color m_BubbleColorDefault;
        /// <summary>
        /// Rainbow colours indexed by m_BubbleColorIndex; m_BubbleColorCount must equal the array
        /// length because the index wraps with it.
        /// </summary>
        private Color[] m_BubbleColorArray;
        private int m_BubbleColorIndex;
        private int m_BubbleColorCount;
        private PlayerBubbleMode m_BubbleMode;
        private ParticleSystem m_BubbleParticleSystem;
        private Transform m_BubbleTransform;
        private Camera m_Camera;
        private Transform m_CameraTransform;

        #endregion

        #region Properties

        public GameController GameController {
            get {
                // Looks up the parent GameController on first use and caches it; later calls
                // return the cached value.
                this.m_GameController = this.m_GameController ?? GetComponentInParent<GameController>();
                return this.m_GameController;
            }
        }

        public bool IsAllowedToSnap {
            // Snapping needs the flag set, an Idle or Move state, and no finger currently tracked.
            get { return this.m_IsAllowedToSnap && (this.m_State == PlayerState.Idle || this.m_State == PlayerState.Move) && this.m_Touch == null; }
        }

        public Vector3 PositionTarget {
            get { return this.m_PositionTarget; }
        }

        public PlayerState State {
            get { return this.m_State; }
        }

        #endregion

        #region Methods (Snapping)

        /// <summary>
        /// Blocks snapping briefly after a release, so the character isn't snapped straight back
        /// into the blocking it just left.
        /// </summary>
        private void PreventSnapUntilNextUpdate()
        {
            this.m_IsAllowedToSnap = false;
            StartCoroutine(PreventSnapUntilNextUpdateCoroutine());
        }

        private System.Collections.IEnumerator PreventSnapUntilNextUpdateCoroutine()
        {
            // Two fixed-update waits keep the flag false for at least two physics steps before it
            // is restored.
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            this.m_IsAllowedToSnap = true;
        }

        #endregion

        #region Methods (Animation)

        /// <summary>
        /// Each child under Flip is looked up by name; a missing child makes Find return null and
        /// GetComponent then throws.
        /// </summary>
        private void InitAnimators()
        {
            m_ChompAnimator = this.m_FlipTransform.Find("Chomp").GetComponent<MeshAnimator>();
            m_IdleAnimator = this.m_FlipTransform.Find("Idle").GetComponent<MeshAnimator>();
            m_IdleBubblesAnimator = this.m_FlipTransform.Find("IdleBubbles").GetComponent<MeshAnimator>();
            m_IdleToMoveOtherSideAnimator = this.m_FlipTransform.Find("IdleToOtherSide").GetComponent<MeshAnimator>();
            m_IdleToMoveSameSideAnimator = this.m_FlipTransform.Find("IdleToSameSide").GetComponent<MeshAnimator>();
            m_IdleWaveAnimator = this.m_FlipTransform.Find("IdleWave").GetComponent<MeshAnimator>();
            m_MoveAnimator = this.m_FlipTransform.Find("Move").GetComponent<MeshAnimator>();
            m_MoveToIdleAnimator = this.m_FlipTransform.Find("MoveToIdle").GetComponent<MeshAnimator>();
            m_RollAnimator = this.m_FlipTransform.Find("Roll").GetComponent<MeshAnimator>();
            m_TrickAnimator = this.m_FlipTransform.Find("Trick").GetComponent<MeshAnimator>();

            // m_CurrentAnimator starts null, so this call passes the equality guard, hides every
            // mesh and shows only idle.
            SetCurrentAnimator(m_IdleAnimator);
        }

        /// <summary>
        /// Switching stops and rewinds every child MeshAnimator and hides its renderer, then shows
        /// the chosen one, so only one mesh is visible at a time.
        /// </summary>
        private void SetCurrentAnimator(MeshAnimator animator)
        {
            // Asking for the animator that is already current is a no-op, so repeated calls each
            // frame don't restart its playback.
            if (animator == m_CurrentAnimator) {
                return;
            }

            foreach (var item in GetComponentsInChildren<MeshAnimator>()) {
                item.Stop();
                item.Jump(0);
                item.GetComponent<MeshRenderer>().enabled = false;
            }

            m_CurrentAnimator = animator;

            // A null animator is allowed (Trap uses it) and leaves every mesh hidden.
            if (m_CurrentAnimator) {
                m_CurrentAnimator.GetComponent<MeshRenderer>().enabled = true;
            }

            this.m_IdleAccumulatedTime = 0;

            // Applied at once so the new mesh shows the correct frame in the same frame it becomes
            // visible.
            UpdateCurrentAnimator();
        }

        /// <summary>
        /// Move and turn animations are scrubbed by the current direction rather than played. For
        /// example, with m_RollCurrent 0.5 and LastIndex 20 the roll shows frame 10. Every other
        /// animator simply plays.
        /// </summary>
        private void UpdateCurrentAnimator()
        {
            if (IsMoveAnimator(m_CurrentAnimator) || IsTurnAnimator(m_CurrentAnimator)) {
                m_CurrentAnimator.Jump(GetFrame(m_CurrentAnimator, m_DirectionCurrent));
            }
            else if (m_CurrentAnimator == m_RollAnimator) {
                m_CurrentAnimator.Jump(Mathf.RoundToInt(m_RollCurrent * m_RollAnimator.LastIndex));
            }
            else if (m_CurrentAnimator) {
                m_CurrentAnimator.Play();
            }
        }

        /// <summary>
        /// The animation state machine, run after every direction change and once per Update
        /// through UpdateCurrentDirection. It moves from idle into a turn when a target direction
        /// appears, plays an idle variation after more than 3 seconds of plain idle, returns chomp
        /// and trick to idle when they finish, and picks idle, move-to-idle or move by comparing
        /// the current and target directions.
        /// </summary>
        private void CheckCurrentAnimator()
        {
            if (m_CurrentAnimator == null) {
                return;
            }

            if (m_CurrentAnimator == m_RollAnimator) {
                if (Approximately(m_RollTarget, m_RollCurrent)) {
                    // The roll has reached its target frame, so swimming resumes.
                    SetCurrentAnimator(m_MoveAnimator);
                }
                return;
            }

            if (m_CurrentAnimator == m_IdleAnimator) {
                if (m_DirectionTarget > 0) {
                    SetCurrentAnimator(m_IdleToMoveSameSideAnimator);
                }
                else if (m_DirectionTarget < 0) {
                    SetCurrentAnimator(m_IdleToMoveOtherSideAnimator);
                }
                else if (m_IdleAnimator.CurrentFrame == m_IdleAnimator.LastFrame && m_IdleAccumulatedTime > 3) {
                    switch (m_IdleIndex) {
                        case 0:
                            SetCurrentAnimator(m_IdleBubblesAnimator);
                            break;
                        case 1:
                            SetCurrentAnimator(m_IdleWaveAnimator);
                            break;
                    }
                    m_IdleIndex++;
                    m_IdleIndex %= 2;
                }
                else {
                    // Time only accumulates while plain idle continues.
                    m_IdleAccumulatedTime += Time.deltaTime;
                }
            }
            else if (m_CurrentAnimator == m_IdleBubblesAnimator || m_CurrentAnimator == m_IdleWaveAnimator) {
                if (m_CurrentAnimator.IsComplete) {
                    SetCurrentAnimator(m_IdleAnimator);
                }
                // A new target direction cuts the variation short. Assigning the field directly,
                // without SetCurrentAnimator, lets the recursive call take the idle branch, which
                // then switches to a turn animation and hides every other mesh.
                if (Mathf.Abs(m_DirectionTarget) > 0) {
                    m_CurrentAnimator = m_IdleAnimator;
                    CheckCurrentAnimator();
                }
            }
            else if (m_CurrentAnimator == m_ChompAnimator) {
                if (m_CurrentAnimator.IsComplete) {
                    // Direction 1 makes GetFrame start move-to-idle at frame 0, and the Idle state
                    // lets touches through again.
                    m_DirectionCurrent = 1;
                    m_State = PlayerState.Idle;
                    SetCurrentAnimator(m_MoveToIdleAnimator);
                }
            }
            else if (m_CurrentAnimator == m_TrickAnimator) {
                if (m_CurrentAnimator.IsComplete) {
                    m_DirectionCurrent = 1;
                    m_State = PlayerState.Idle;
                    SetCurrentAnimator(m_MoveToIdleAnimator);
                }
            }
            else if (Mathf.Abs(m_DirectionTarget) < 1) {
                if (Approximately(m_DirectionTarget, m_DirectionCurrent)) {
                    SetCurrentAnimator(m_IdleAnimator);
                }
                else {
                    SetCurrentAnimator(m_MoveToIdleAnimator);
                }
            }
            else if (Approximately(m_DirectionTarget, m_DirectionCurrent)) {
                SetCurrentAnimator(m_MoveAnimator);
            }
            else if (m_DirectionPrevious <= 0 && m_DirectionCurrent > 0 && m_DirectionTarget > 0 && m_CurrentAnimator == m_IdleToMoveOtherSideAnimator) {
                SetCurrentAnimator(m_IdleToMoveSameSideAnimator);
            }
            else if (m_DirectionPrevious >= 0 && m_DirectionCurrent < 0 && m_DirectionTarget < 0 && (m_CurrentAnimator == m_IdleToMoveSameSideAnimator || m_CurrentAnimator == m_MoveToIdleAnimator)) {
                SetCurrentAnimator(m_IdleToMoveOtherSideAnimator);
            }
        }

        /// <summary>
        /// Compares against the target truncated to an int; setting the same value again changes
        /// nothing and skips the state machine.
        /// </summary>
        private void SetTargetDirection(int direction)
        {
            if (direction != (int)m_DirectionTarget) {
                m_DirectionTarget = direction;
                CheckCurrentAnimator();
            }
        }

        /// <summary>
        /// The step size depends on the animation. The move animation steps 0.125 per frame, so
        /// going from -1 to 1 takes 16 frames. Turn animations step 0.4/LastFrame, so with
        /// LastFrame 20 that is 0.02 per frame. Any other animator gives a step of 0, which freezes
        /// the direction. When the remaining gap is smaller than one step, the value lands exactly
        /// on the target so the Approximately checks can succeed.
        /// </summary>
        private void UpdateCurrentDirection()
        {
            var inc = 0f;
            if (IsMoveAnimator(m_CurrentAnimator)) {
                inc = 0.125f;
            }
            else if (IsTurnAnimator(m_CurrentAnimator)) {
                inc = 1f / m_CurrentAnimator.LastFrame * 0.4f;
            }
            var dif = m_DirectionTarget - m_DirectionCurrent;
            if (Mathf.Abs(dif) < inc) {
                m_DirectionPrevious = m_DirectionCurrent;
                m_DirectionCurrent = m_DirectionTarget;
            }
            else {
                m_DirectionPrevious = m_DirectionCurrent;
                m_DirectionCurrent += inc * Mathf.Sign(dif);
            }
            CheckCurrentAnimator();
        }

        /// <summary>
        /// Advances only while the roll animation is showing, using the same 0.4/LastFrame step and
        /// exact landing as the turn animations.
        /// </summary>
        private void UpdateCurrentRoll()
        {
            if (m_CurrentAnimator != m_RollAnimator) {
                return;
            }

            var inc = 1f / m_RollAnimator.LastFrame * 0.4f;
            var dif = m_RollTarget - m_RollCurrent;
            if (Mathf.Abs(dif) < inc) {
                m_RollCurrent = m_RollTarget;
            }
            else {
                m_RollCurrent += inc * Mathf.Sign(dif);
            }
        }

        #endregion

        #region Methods (Positioning)

        private void InitPosition()
        {
            // Every position the character takes is pinned to this z depth.
            this.m_PositionDefault = new Vector3(0, 0, -0.002f);
            // The current position keeps the transform's z, so UpdateCurrentPosition eases it onto
            // the default depth.
            this.m_PositionTarget = this.m_PositionCurrent = this.m_PositionTransform.position;
            this.m_PositionTarget.z = this.m_PositionDefault.z;
        }

        private void SetTargetPosition(Vector3 position)
        {
            this.m_PositionTarget = position;
            // Callers may pass any z, such as a screen-to-world result; it is replaced by the
            // default depth.
            this.m_PositionTarget.z = this.m_PositionDefault.z;
        }

        /// <summary>
        /// Eases the position toward the target and settles states on arrival. Within 0.01 the
        /// character lands exactly: Move becomes Idle, and Snapping becomes Snapped once the facing
        /// and direction have also settled, firing the completion handler once. Otherwise the
        /// velocity is derived from the remaining distance, scaled by how far the turn or move
        /// animation has progressed.
        /// </summary>
        private void UpdateCurrentPosition()
        {
            var dif = this.m_PositionTarget - this.m_PositionCurrent;
            if (dif.magnitude <= 0.01f) {
                this.m_VelocityCurrent = Vector3.zero;
                this.m_PositionCurrent = this.m_PositionTarget;
                if (this.m_State == PlayerState.Move) {
                    this.m_State = PlayerState.Idle;
                }
                else if (this.m_State == PlayerState.Snapping) {
                    // With a blocking the character faces left for a negative EnterDirection and
                    // right otherwise. Without one it keeps its current facing, and a turn is
                    // requested only if the target differs by more than one degree.
                    var snapRotation = m_Blocking ? (m_Blocking.EnterDirection < 0 ? Vector3.left : Vector3.right) : m_RotationCurrent;
                    if (Vector3.Angle(this.m_RotationTarget, snapRotation) > 1) {
                        SetTargetRotation(snapRotation);
                    }
                    if (Vector3.Angle(this.m_RotationTarget, this.m_RotationCurrent) < 1 && Approximately(this.m_DirectionTarget, this.m_DirectionCurrent)) {
                        this.m_State = PlayerState.Snapped;
                        if (this.m_CompletionHandler != null) {
                            this.m_CompletionHandler();
                            this.m_CompletionHandler = null;
                        }
                    }
                }
            }
            else {
                // progressVelocity = dif × progress × decelleration. For the move, chomp and roll
                // animations with target 1: direction 0.25 gives (0.25+0.5)/1.5 = 0.5, direction 1
                // gives 1, and direction -0.5 or below gives 0. Idle, trick and null animators
                // leave decelleration at 0, so the velocity becomes zero.
                const float velocity = 0.1f;
                var progress = m_IsDragging ? 0.5f : 0.1f;
                const float velocityMax = 0.2f;
                var decelleration = 0f;
                if (IsMoveAnimator(m_CurrentAnimator) || m_CurrentAnimator == m_ChompAnimator || m_CurrentAnimator == m_RollAnimator) {
                    if (m_DirectionTarget > 0) {
                        decelleration = (Mathf.Clamp(m_DirectionCurrent, -0.5f, 1f) + 0.5f) / 1.5f;
                    }
                    else if (m_DirectionTarget < 0) {
                        decelleration = (Mathf.Clamp(m_DirectionCurrent, -1f, 0.5f) - 0.5f) / -1.5f;
                    }
                }
                else if (IsTurnAnimator(m_CurrentAnimator)) {
                    // Move-to-idle and other stopping turns move at full rate. For a turn toward
                    // ±1 the rate grows once less than 0.75 of the turn remains; for example,
                    // direction 0.625 gives (0.625-0.25)/0.75 = 0.5. Before that it is 0.
                    if (Mathf.Abs(m_DirectionTarget) < 1) {
                        decelleration = 1;
                    }
                    else if (Mathf.Abs(m_DirectionTarget - m_DirectionCurrent) < (0.25f + 0.5f)) {
                        decelleration = Mathf.Clamp(Mathf.Abs(m_DirectionCurrent) - 0.25f, 0f, 0.75f) / 0.75f;
                    }
                }
                var progressVelocity = dif * progress * decelleration;
                // For large steps the velocity accelerates by 0.1 per frame along the step, capped
                // at 0.2. For example, while dragging (progress 0.5) with a gap of 2 and
                // decelleration 1 the raw step is 1.0, so the velocity goes 0.1, then 0.2. Small
                // steps are used as they are, so the approach slows smoothly.
                if (progressVelocity.magnitude > velocityMax) {
                    this.m_VelocityCurrent += progressVelocity.normalized * velocity;
                    if (this.m_VelocityCurrent.magnitude > velocityMax) {
                        this.m_VelocityCurrent = this.m_VelocityCurrent.normalized * velocityMax;
                    }
                }
                else {
                    this.m_VelocityCurrent = progressVelocity;
                }
                this.m_PositionCurrent += this.m_VelocityCurrent;
            }

            // Near the target (within 0.1 of the pre-move distance) with no finger down, outside
            // snapping and not mid other-side turn, the facing is squared to pure left or right
            // and the direction target is set to 0, so the animation eases back to idle.
            if (m_State != PlayerState.Snapping && m_State != PlayerState.Snapped && m_Touch == null && m_RotationMode != PlayerRotationMode.OtherSide && Mathf.Abs(m_DirectionTarget) > 0 && dif.magnitude < 0.1f) {
                m_RotationTarget = Vector3.Dot(m_RotationCurrent, Vector3.right) < 0 ? Vector3.left : Vector3.right;
                SetTargetDirection(0);
            }
        }

        /// <summary>
        /// A target more than 90 degrees from the current facing starts an other-side turn that
        /// drives the direction to -1; otherwise the direction goes to 1.
        /// </summary>
        private void SetTargetRotation(Vector3 rotation)
        {
            if (IsOnOtherSide(rotation)) {
                m_RotationMode = PlayerRotationMode.OtherSide;
                SetTargetDirection(-1);
            }
            else {
                m_RotationMode = PlayerRotationMode.SameSide;
                SetTargetDirection(1);
            }
            m_RotationTarget = rotation;
        }

        private void UpdateCurrentRotation()
        {
            // In OtherSide mode the facing turns toward the negated target until the turn reaches
            // -1, and is flipped at that point.
            var targetRotation = m_RotationTarget * (m_RotationMode == PlayerRotationMode.SameSide ? 1 : -1);
            var rotationAngle = Vector2.Angle(targetRotation, m_RotationCurrent) * Mathf.Deg2Rad;
            var rotationDirection = Mathf.Sign(m_RotationCurrent.x);
            // Turns 10% of the remaining angle per frame (measured in xy only); for example, 90
            // degrees remaining turns 9 degrees.
            m_RotationCurrent = Vector3.RotateTowards(m_RotationCurrent, targetRotation, rotationAngle * 0.1f, 1);
            // When the facing's x sign flips during a full-speed swim, the character passes
            // vertical. The roll target toggles between 0 and 1 and the roll animation is scrubbed
            // toward it.
            if (m_CurrentAnimator == m_MoveAnimator && Approximately(Mathf.Abs(m_DirectionCurrent), 1) && Mathf.Sign(m_RotationCurrent.x) != rotationDirection) {
                m_RollTarget = m_RollTarget > 0 ? 0 : 1;
                SetCurrentAnimator(m_RollAnimator);
            }
            // When the other-side turn completes, the mode and direction return to SameSide and 1.
            // Negating the facing keeps it consistent with the target, which is no longer negated.
            if (m_RotationMode == PlayerRotationMode.OtherSide && Approximately(m_DirectionCurrent, -1)) {
                m_RotationMode = PlayerRotationMode.SameSide;
                m_DirectionCurrent = 1;
                m_DirectionTarget = 1;
                m_RotationCurrent *= -1;
            }
        }

        #endregion

        #region Methods (TransformHandling)

        private void InitTransforms()
        {
            this.m_PositionTransform = GetComponent<Transform>();
            // Find returns null if "Rotate" or "Flip" is missing, and later accesses then fail.
            this.m_RotationTransform = this.m_PositionTransform.Find("Rotate");
            this.m_FlipTransform = this.m_RotationTransform.Find("Flip");
        }

        /// <summary>
        /// Converts the facing to a z angle; for example, (-1,0) gives 180 degrees. A negative
        /// cosine adds a 180-degree flip about x so the mesh isn't shown upside down. Scale moves
        /// halfway toward 1.25 while dragging (1, 1.125, 1.1875, …) and halfway back toward 1
        /// otherwise.
        /// </summary>
        private void UpdateTransforms()
        {
            var rotation = Mathf.Atan2(m_RotationCurrent.y, m_RotationCurrent.x);
            var angles = new Vector3(0, 0, rotation * Mathf.Rad2Deg);
            var flipAngle = Mathf.Cos(rotation) < 0 ? 180f : 0f;
            var flipAngles = new Vector3(flipAngle, 0, 0);
            var scale = m_IsDragging ? 1.25f : 1;
            var scaleProgress = m_RotationTransform.localScale.x + (scale - m_RotationTransform.localScale.x) * 0.5f;
            var scales = Vector3.one * scaleProgress;
            // Flip's angles are left untouched while the roll animation shows.
            if (m_CurrentAnimator != m_RollAnimator) {
                m_FlipTransform.localEulerAngles = flipAngles;
            }
            this.m_PositionTransform.position = this.m_PositionCurrent;
            this.m_RotationTransform.localEulerAngles = angles;
            this.m_RotationTransform.localScale = scales;
        }

        #endregion

        #region Methods (Bubbles)

        public PlayerBubbleMode BubbleMode {
            get { return m_BubbleMode; }
            set { m_BubbleMode = value; }
        }

        /// <summary>
        /// Moves the emitter to the given x and y (keeping its z), bursts 3 to 6 particles in the
        /// default colour (Random.Range's int maximum is exclusive), then restores the current
        /// rainbow colour and the emitter's local position.
        /// </summary>
        public void EmitBubblesAtWorldPosition(Vector3 position)
        {
            var localPosition = m_BubbleTransform.localPosition;
            m_BubbleTransform.position = new Vector3(position.x, position.y, m_BubbleTransform.position.z);
            m_BubbleParticleSystem.Stop();
            m_BubbleParticleSystem.startColor = m_BubbleColorDefault;
            m_BubbleParticleSystem.Emit(Random.Range(3, 7));
            m_BubbleParticleSystem.startColor = m_BubbleColorArray[m_BubbleColorIndex];
            m_BubbleParticleSystem.Play();
            m_BubbleTransform.localPosition = localPosition;
        }

        public void InitBubbles()
        {
            // init properties
            m_BubbleMode = PlayerBubbleMode.Default;
            m_BubbleColorDefault = new Color32(206, 237, 234, 127);
            m_BubbleColorCount = 7;
            m_BubbleColorIndex = 0;

            // init color array
            m_BubbleColorArray = new Color[m_BubbleColorCount];
            m_BubbleColorArray[0] = new Color32(115, 101, 144, 255);
            m_BubbleColorArray[1] = new Color32(67, 104, 141, 255);
            m_BubbleColorArray[2] = new Color32(58, 172, 193, 255);
            m_BubbleColorArray[3] = new Color32(114, 190, 68, 255);
            m_BubbleColorArray[4] = new Color32(201, 173, 2, 255);
            m_BubbleColorArray[5] = new Color32(242, 111, 33, 255);
            m_BubbleColorArray[6] = new Color32(217, 74, 53, 255);

            // init particle system
            m_BubbleTransform = m_FlipTransform.Find("Particles/Bubbles");
            m_BubbleParticleSystem = m_BubbleTransform.GetComponent<ParticleSystem>();
            // A rate of zero keeps the system from emitting until UpdateBubbles derives a rate
            // from the velocity.
            m_BubbleParticleSystem.emissionRate = 0;
            m_BubbleParticleSystem.Play();
        }

        public void UpdateBubbles()
        {
            // update bubble colors
            if (m_BubbleMode == PlayerBubbleMode.Rainbow) {
                // Rainbow mode steps one colour per frame and wraps; for example, index 6 goes to
                // 0.
                m_BubbleColorIndex++;
                m_BubbleColorIndex %= m_BubbleColorCount;
                m_BubbleParticleSystem.startColor = m_BubbleColorArray[m_BubbleColorIndex];
            }
            else {
                m_BubbleParticleSystem.startColor = m_BubbleColorDefault;
            }

            // update bubble position
            var position = Vector3.left * m_DirectionCurrent * 0.3f;
            // The z offset switches between -0.005 and 0.005 depending on whether Flip carries any
            // rotation.
            position.z = m_FlipTransform.localEulerAngles != Vector3.zero ? -0.005f : 0.005f;
            m_BubbleTransform.localPosition = position;

            // update bubble emission
            var emission = Mathf.Clamp(m_VelocityCurrent.magnitude / 0.1f, 0, 1) * 10;
            m_BubbleParticleSystem.emissionRate = emission;

            // Restarts the system if it is not playing while the rate is positive.
            if (m_BubbleParticleSystem.emissionRate > 0 && !m_BubbleParticleSystem.isPlaying) {
                m_BubbleParticleSystem.Play();
            }
        }

        #endregion

        #region Methods (Helper)

        private void InitCamera()
        {
            // The camera is reached through the parent GameController; ScreenToWorldPoint needs
            // it, so this must run before any touch is handled.
            this.m_Camera = this.GameController.CameraController.GetComponent<Camera>();
            this.m_CameraTransform = this.m_Camera.GetComponent<Transform>();
        }

        private Vector3 ScreenToWorldPoint(Vector2 screenPosition)
        {
            var screenPositionVector3 = (Vector3)screenPosition;
            // The depth given to ScreenToWorldPoint is the z distance from camera to character, so
            // the result lands in the character's z plane for a camera looking along z.
            screenPositionVector3.z = this.m_PositionTransform.position.z - this.m_CameraTransform.position.z;
            return this.m_Camera.ScreenToWorldPoint(screenPositionVector3);
        }

        /// <summary>
        /// Starts a swim toward a point. It discards any pending snap completion and caps y at the
        /// water surface.
        /// </summary>
        public void Move(Vector3 position)
        {
            m_State = PlayerState.Move;
            m_CompletionHandler = null;

            position.y = Mathf.Min(position.y, Game.WaterSurfaceInMeters);

            // A point within 0.01 of the current target keeps the facing, so a finger held still
            // doesn't retrigger turns.
            if (!IsInDeadZone(position)) {
                SetTargetRotation(GetRotation(position));
            }

            SetTargetPosition(position);
        }

        public void Snap(Vector3 position, CompletionHandler completionHandler)
        {
            m_State = PlayerState.Snapping;
            // With no blocking, arrival keeps the current facing.
            m_Blocking = null;
            m_CompletionHandler = completionHandler;
            SetTargetRotation(GetRotation(position));
            SetTargetPosition(position);
        }

        /// <summary>
        /// Swims to the blocking's InPosition; on arrival the character turns to its EnterDirection
        /// and then completes.
        /// </summary>
        public void Snap(PlayerBlocking blocking, CompletionHandler completionHandler)
        {
            m_State = PlayerState.Snapping;
            m_Blocking = blocking;
            m_CompletionHandler = completionHandler;
            SetTargetRotation(GetRotation(blocking.InPosition));
            SetTargetPosition(blocking.InPosition);
        }

        /// <summary>
        /// Places the character inside the blocking at once, facing right with zero direction and
        /// velocity, and hides all meshes. Trapped isn't Idle or Move, so touches are refused, and
        /// the null animator makes CheckCurrentAnimator return early.
        /// </summary>
        public void Trap(PlayerBlocking blocking)
        {
            m_State = PlayerState.Trapped;
            m_BubbleMode = PlayerBubbleMode.Default;
            m_Blocking = blocking;
            m_RotationCurrent = Vector3.right;
            m_RotationMode = PlayerRotationMode.SameSide;
            m_RotationTarget = Vector3.right;
            m_DirectionCurrent = 0;
            m_DirectionTarget = 0;
            m_PositionCurrent = blocking.InPosition;
            m_PositionCurrent.z = m_PositionDefault.z;
            m_PositionTarget = blocking.InPosition;
            m_PositionTarget.z = m_PositionDefault.z;
            m_VelocityCurrent = Vector3.zero;
            SetCurrentAnimator(null);
        }

        /// <summary>
        /// Places the character at OutPosition facing the exit side and swimming at full direction.
        /// The (int) cast truncates a fractional ExitDirection toward zero. Any tracked finger is
        /// dropped, snapping is paused, and Update runs once so the transforms show the new
        /// placement immediately.
        /// </summary>
        public void Release(PlayerBlocking blocking)
        {
            m_RotationCurrent = blocking.ExitDirection < 0 ? Vector3.left : Vector3.right;
            m_RotationMode = PlayerRotationMode.SameSide;
            m_RotationTarget = blocking.ExitDirection < 0 ? Vector3.left : Vector3.right;
            m_DirectionCurrent = (int)blocking.ExitDirection;
            m_DirectionTarget = (int)blocking.ExitDirection;
            m_PositionCurrent = blocking.OutPosition;
            m_PositionCurrent.z = m_PositionDefault.z;
            m_PositionTarget = blocking.OutPosition;
            m_PositionTarget.z = m_PositionDefault.z;
            m_VelocityCurrent = Vector3.zero;
            m_State = PlayerState.Idle;
            m_Blocking = null;
            m_CompletionHandler = null;
            m_Touch = null;
            PreventSnapUntilNextUpdate();
            SetCurrentAnimator(m_MoveAnimator);
            Update();
        }

        /// <summary>
        /// Chomp and Trick leave the Idle/Move states, so touches are refused until
        /// CheckCurrentAnimator sees the animation complete and restores Idle.
        /// </summary>
        public void Chomp() {
            m_State = PlayerState.Chomp;
            SetCurrentAnimator(m_ChompAnimator);
        }

        public void Trick() {
            m_State = PlayerState.Trick;
            SetCurrentAnimator(m_TrickAnimator);
        }

        /// <summary>
        /// Shifts both the current and target x by the world width, so the easing doesn't pull the
        /// character back, and moves the transform at once. Live bubble particles get the same
        /// shift so the trail moves with the character.
        /// </summary>
        public void Wrap(int direction)
        {
            m_PositionCurrent.x += Game.WidthInMeters * direction;
            m_PositionTarget.x += Game.WidthInMeters * direction;
            m_PositionTransform.position = m_PositionCurrent;
            var particles = new ParticleSystem.Particle[m_BubbleParticleSystem.particleCount];
            var numParticlesAlive = m_BubbleParticleSystem.GetParticles(particles);
            for (var i = 0; i < numParticlesAlive; i++) {
                var particlePosition = particles[i].position;
                particlePosition.x += Game.WidthInMeters * direction;
                particles[i].position = particlePosition;
            }
            m_BubbleParticleSystem.SetParticles(particles, numParticlesAlive);
        }

        #endregion

        #region Methods (Events)

        /// <summary>
        /// InitCamera needs the parent GameController. The other steps must follow InitTransforms,
        /// because they look up children of Rotate and Flip.
        /// </summary>
        private void Awake()
        {
            InitCamera();
            InitTransforms();
            InitAnimators();
            InitPosition();
            InitBubbles();
            this.m_State = PlayerState.Idle;
        }

        private void OnEnable()
        {
            // Registers only if a dispatcher instance exists; OnDisable unregisters under the same
            // check.
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Add(this, -1, true);
            }
        }

        private void OnDisable()
        {
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Remove(this);
            }
        }

        /// <summary>
        /// Rotation runs first because it may start a roll. Direction runs next because it also
        /// runs the state machine, then position, which reads the direction for its rate.
        /// Transforms and bubbles run last so they reflect this frame's values.
        /// </summary>
        private void Update()
        {
            UpdateCurrentRotation();
            UpdateCurrentRoll();
            UpdateCurrentDirection();
            UpdateCurrentPosition();
            UpdateCurrentAnimator();
            UpdateTouchOffset();
            UpdateTransforms();
            UpdateBubbles();
        }

        #endregion

        #region Methods (Input)

        public bool OnTouchBegan(Touch touch)
        {
            // Refuses touches outside Idle/Move and while another finger is tracked.
            if (this.m_State != PlayerState.Idle && this.m_State != PlayerState.Move) {
                return false;
            }

            if (this.m_Touch != null) {
                return false;
            }

            var touchPosition = this.ScreenToWorldPoint(touch.Position);

            // A tap more than 1 unit above the water surface while idle performs a trick and
            // tracks no finger.
            if (this.m_State == PlayerState.Idle && touchPosition.y > Game.WaterSurfaceInMeters + 1) {
                Trick();
                return true;
            }

            // A touch within 0.5 of the character grabs it. The offset makes Move's target equal
            // the current transform position, so nothing jumps. Otherwise the character swims
            // toward the tap with no offset, and bubbles appear there.
            if (IsInDragZone(touchPosition)) {
                this.m_IsDragging = true;
                this.m_Touch = touch;
                this.m_TouchOffset = (Vector2)touchPosition - (Vector2)this.m_PositionTransform.position;
                Move(touchPosition - m_TouchOffset);
            }
            else {
                this.m_Touch = touch;
                this.m_TouchOffset = Vector3.zero;
                Move(touchPosition - m_TouchOffset);
                EmitBubblesAtWorldPosition(touchPosition);
            }

            return true;
        }

        /// <summary>
        /// Only the tracked finger steers. Dragging switches on once the finger comes within 0.5
        /// and stays on until the touch ends.
        /// </summary>
        public void OnTouchMoved(Touch touch)
        {
            if (this.m_Touch != touch) {
                return;
            }

            if (this.m_State != PlayerState.Idle && this.m_State != PlayerState.Move) {
                return;
            }

            if (this.m_Touch != touch) {
                return;
            }

            var touchPosition = this.ScreenToWorldPoint(this.m_Touch.Position);

            if (IsInDragZone(touchPosition)) {
                this.m_IsDragging = true;
            }

            Move(touchPosition - this.m_TouchOffset);
        }

        /// <summary>
        /// Only the tracked finger clears the drag; the target position is kept, so the character
        /// finishes swimming to the last point.
        /// </summary>
        public void OnTouchEnded(Touch touch)
        {
            if (this.m_Touch == touch) {
                this.m_IsDragging = false;
                this.m_Touch = null;
                this.m_TouchOffset = Vector3.zero;
            }
        }

        public void OnTouchCancelled(Touch touch)
        {
            OnTouchEnded(touch);
        }

        /// <summary>
        /// While the character moves, the grab offset shrinks 10% per frame (0.4, 0.36, …) and is
        /// zeroed below 0.01, so the grabbed point drifts to the centre.
        /// </summary>
        private void UpdateTouchOffset()
        {
            if (this.m_VelocityCurrent.magnitude > 0.0001f) {
                if (this.m_TouchOffset.magnitude > 0.01f) {
                    this.m_TouchOffset *= 0.9f;
                }
                else {
                    this.m_TouchOffset = Vector3.zero;
                }
            }
        }

        #endregion

        #region Methods (Queries)

        /// <summary>
        /// Tolerance of 0.001, used for both directions and roll.
        /// </summary>
        private bool Approximately(float a, float b)
        {
            return Mathf.Abs(a - b) < 0.001f;
        }

        /// <summary>
        /// Maps direction to a frame. For move-to-idle, LastFrame 20 with direction 0.5 gives frame
        /// 10, and direction 1 gives 0. Turns use the reverse mapping. Move has 9 segments of 24
        /// frames chosen by m_DirectionCurrent: -1 gives segment 0, 0 gives 4 (base 96), and 1
        /// gives 8 (base 192). The result is -1 for other animators, which UpdateCurrentAnimator
        /// never passes here.
        /// </summary>
        private int GetFrame(MeshAnimator animator, float direction)
        {
            if (animator == m_MoveToIdleAnimator) {
                return Mathf.FloorToInt((1 - Mathf.Abs(direction)) * animator.LastFrame);
            }
            if (animator == m_IdleToMoveSameSideAnimator || animator == m_IdleToMoveOtherSideAnimator) {
                return Mathf.FloorToInt(Mathf.Abs(direction) * animator.LastFrame);
            }
            if (animator == m_MoveAnimator) {
                const int framesPerSegment = 24;
                const int segments = 9;
                var normalizedProgress = Mathf.Clamp((m_DirectionCurrent + 1) / 2, 0, 1);
                var segmentIndex = Mathf.FloorToInt(normalizedProgress * (segments - 1));
                var segmentFrame = segmentIndex * framesPerSegment;

                var interval = 1.0f / 24.0f;
                // At most one frame advances per call, once more than 1/24 s has accumulated; the
                // loop wraps at 24.
                if (this.m_MoveAccumulatedTime > interval) {
                    this.m_MoveFrame += 1;
                    this.m_MoveFrame %= framesPerSegment;
                    this.m_MoveAccumulatedTime = this.m_MoveAccumulatedTime % interval;
                }
                else {
                    this.m_MoveAccumulatedTime += Time.deltaTime;
                }

                return segmentFrame + this.m_MoveFrame;
            }
            return -1;
        }

        private Vector3 GetRotation(Vector3 position)
        {
            // Unity's normalized gives a zero vector when the point equals the current position.
            return (position - m_PositionCurrent).normalized;
        }

        private bool IsInDeadZone(Vector3 position)
        {
            return (position - this.m_PositionTarget).magnitude < 0.01f;
        }

        private bool IsInDragZone(Vector3 position)
        {
            return (position - this.m_PositionCurrent).magnitude < 0.5f;
        }

        private bool IsInTouchZone(Vector3 position)
        {
            return (position - this.m_PositionTarget).magnitude < 0.5f;
        }

        private bool IsIdleAnimator(MeshAnimator animator)
        {
            return (animator == m_IdleAnimator || animator == m_IdleBubblesAnimator || animator == m_IdleWaveAnimator);
        }

        private bool IsMoveAnimator(MeshAnimator animator)
        {
            return (animator == m_MoveAnimator);
        }

        private bool IsOnOtherSide(Vector3 rotation)
        {
            // A negative dot product means the rotation is more than 90 degrees away from the
            // current facing.
            return Vector3.Dot(m_RotationCurrent, rotation) < 0;
        }

        private bool IsTurnAnimator(MeshAnimator animator)
        {
            return (animator == m_IdleToMoveSameSideAnimator || animator == m_IdleToMoveOtherSideAnimator || animator == m_MoveToIdleAnimator);
        }

        public bool IsFacingPoint(Vector3 position)
        {
            var rotation = position - m_PositionCurrent;
            // A point at the character's own position counts as faced; otherwise the facing must
            // be within 1 degree.
            if (rotation.magnitude < 0.001f) {
                return true;
            }
            return Vector3.Angle(m_RotationCurrent, rotation) < 1;
        }

        #endregion
    }
}
