/*
 * Drives the player character between three kinds of motion: stepping along a list of Plane tiles,
 * dragging a grabbed Gimmick one tile at a time, and a physics-driven ball mode run by a separate
 * Ball component. Each frame, Update moves the player toward the current tile, moves any grabbed
 * gimmick by the same horizontal offset, and raycasts for the plane underfoot, which also records
 * the last plane allowing a safe respawn. Walks start through StartWalkPlane or
 * TryStartGrabWalkOne, and a route given mid-walk is queued until the current tile is reached.
 * StartBallMode hands control to Ball, and EndBallMode snaps the player back onto a plane, either
 * through WillEndBallMode plus a grounded frame in Update, or through Respawn.
 */
using UnityEngine;
using static PlayerDefine;
using System.Collections.Generic;

public class PlayerController : TransCacheBehaviour
{
    /// <summary>
    /// Vertical gap between the transform position and the feet: landing positions add it above a
    /// plane center, GetFootPosition subtracts it, and the ground raycast reaches 3 past it, 8
    /// units in all.
    /// </summary>
    public const float CENTER_HEIGHT = 5f;
    /// <summary>
    /// Distance per frame, not per second, before scaling by the view play speed; at a scale of 1
    /// the player covers 1.5 units each frame.
    /// </summary>
    public const float WALK_SPEED = 1.5f;
    /// <summary>
    /// Half the walking speed; grab walks pass it to StartWalkPlane, so dragging a gimmick is
    /// slower.
    /// </summary>
    public const float WALK_GRAB_SPEED = 0.75f;
    public const float CHARA_HEIGHT = 10f;
    public const float SHOOT_SPEED = 0.7f;

    /// <summary>
    /// Idle and Walking accept new routes (IsStateWalkable), Ball hands movement to the Ball
    /// component, and Goal stops route handling.
    /// </summary>
    public enum ePlayerState : int
    {
        Idle,
        Walking,
        Ball,
        Goal,
    }

    /// <summary>
    /// Null when not walking; mWalkRouteIndex points at the tile currently being walked toward.
    /// </summary>
    private List<Plane> mpWalkRoute = null;
    private int mWalkRouteIndex = 0;
    private float mTargetWalkSpeed = WALK_SPEED;
    /// <summary>
    /// Route handed in during a walk; Update swaps it in only after the current target tile is
    /// reached, so the player never stops between tiles.
    /// </summary>
    private List<Plane> mpNextWalkRoute = null;
    /// <summary>
    /// While set, the player keeps facing the gimmick, TrimmWalkRoute empties multi-tile routes,
    /// and IsCanSetWillRoute returns false.
    /// </summary>
    private Gimmick mpGrabGimmick = null;
    private eDirection mGrabDirection;
    private ePlayerState mState = ePlayerState.Idle;
    /// <summary>
    /// Frames since the last SetPlayerState call; Update uses it to send the Idle animation once, 5
    /// frames after entering Idle.
    /// </summary>
    private int mStateCount = 0;
    /// <summary>
    /// Set by WillEndBallMode; while true, Update waits for a grounded ball with a landing plane
    /// and then calls EndBallMode, which clears it.
    /// </summary>
    private bool mIsWillEndBallMode = false;
    /// <summary>
    /// Saved by WillEndBallMode so EndBallMode can turn the player the way the ball was rolling.
    /// </summary>
    private Vector3 mLastMoveVector = Vector3.zero;
    private AudioSource mStepSound;
    /// <summary>
    /// Maps each Idx name to its integer, so SetTrigger can take animation names and drive the
    /// AnimIdx parameter.
    /// </summary>
    Dictionary<string, int> mTriggerToID;
    private Plane mpGroundedPlane = null;
    /// <summary>
    /// Last plane stood on outside Ball mode that reported IsCanSafeRespawn; Respawn lands the
    /// player there.
    /// </summary>
    private Plane mpRespawnPlane = null;

    public GameObject mPushEffect = null;
    
    [SerializeField]
    private Animator mAnimator = null;
    private static PlayerController instance;

    public static PlayerController gi()
    {
        return instance;
    }

    protected void Awake()
    {
        SetPlayerState(ePlayerState.Idle);
        // gi returns null until this runs, and it returns the most recently awakened controller if
        // there are several.
        instance = this;
        mAnimator = transform.Find("HumanModel").GetComponent<Animator>();
        mIsWillEndBallMode = false;
        mStepSound = transform.Find("HumanModel").GetComponent<AudioSource>();

        mTriggerToID = new Dictionary<string, int>();
        // Fills indices 0 to Idx.Max - 1, so Idx.Max itself gets no entry; this relies on Idx
        // values running contiguously from 0.
        for (int i = 0; i < (int)Idx.Max; ++i)
        {
            mTriggerToID.Add(((Idx)i).ToString(), i);
        }
        mAnimator.SetInteger("AnimIdx", (int)Idx.Idle);
    }

    // Use this for initialization
    protected void Start()
    {
        Ball ball = GetComponent<Ball>();
        // Ball physics stays off until StartBallMode turns it on.
        ball.enabled = false;

        UpdateGroundedPlane();
        // If nothing is below at start, no plane is entered and no neighbour gimmicks are shown.
        if (mpGroundedPlane != null)
        {
            mpGroundedPlane.OnPlayerWalkIn();
            RefleshNeighberGimmicks(mpGroundedPlane);
            mpGroundedPlane.OnLandedStay(gameObject);
        }
    }

    public override bool InitCacheField()
    {
        return false;
    }

    // Update is called once per frame
    protected void Update()
    {
        if (mState == ePlayerState.Ball)
        {
            if (!mIsWillEndBallMode)
            {
                // ボール時の射撃可否の表示;
                var ball = GetComponent<Ball>();
                // Refreshed only while the ball is not moving passively; shooting is shown as
                // possible when the ball is grounded and GetVFoot of its move vector is near zero.
                if (!ball.IsPassiveMove())
                {
                    var vf = SoldanexVec.GetVFoot(ball.GetMoveVector(), Vector3.up);
                    var isGrounded = ball.IsGrounded() && SoldanexVec.NearEquals(vf, Vector3.zero);
                    ShutterUIPanel.gi().SetBallShootUI(isGrounded);
                }
            }

            if (mIsWillEndBallMode)
            {
                var ball = GetComponent<Ball>();
                // Ending is deferred until the ball has a landing plane, so on this path
                // EndBallMode always has a plane to snap to.
                if (ball.IsGrounded() && ball.mLandPlane != null)
                {
                    EndBallMode();
                }
            }
        }
        else
        {
            // Kept so the grabbed gimmick can be shifted by this frame's movement.
            var lastPosition = transform.position;
            var isStopWalking = false;

            // Fires once per Idle entry: SetPlayerState resets the counter, and it passes 5 only
            // once before the next reset.
            if (IsStateIdle() && mStateCount == 5)
            {
                SetTrigger(Idx.Idle.ToString());
            }

            if (mState == ePlayerState.Walking)
            {
				var landPosition = GetPlaneLandedPosition(mpWalkRoute[mWalkRouteIndex]);
                var tolandvec = landPosition - transform.position;
                var vFootToLand = SoldanexVec.GetVFoot(tolandvec, transform.up);
                float walkSpeed = mTargetWalkSpeed * Global.gi().GetViewPlaySpeed();
                // The step is capped at the remaining GetVFoot distance; for example, a speed of
                // 1.5 with 0.9 left gives a 0.9 step.
                float walkMag = Mathf.Min(walkSpeed, vFootToLand.magnitude);
                
                // Arrival is tested in two stages: the GetVFoot part must be within 0.5 units
                // (0.25 squared) and the full offset within 2.5 units (6.25 squared).
                if (vFootToLand.sqrMagnitude < 0.25f)
                {
                    if (tolandvec.sqrMagnitude < 6.25f)
                    {
                        UpdateGroundedPlane();
                        // A true result ends the route on this tile even if more tiles follow.
                        var willGimmickLand = mpWalkRoute[mWalkRouteIndex].OnPlayerWalkIn();
                        RefleshNeighberGimmicks(mpWalkRoute[mWalkRouteIndex]);
                        transform.position = landPosition;

                        // This branch is entered only while Walking, so Goal here means the calls
                        // just above changed the state.
                        if (IsPlayerState(ePlayerState.Goal))
                        {
                            mpWalkRoute = mpNextWalkRoute = null;
                            mWalkRouteIndex = 0;
                            SetTrigger(Idx.Idle.ToString());
                            mStepSound.Stop();
                        }
                        else if (mpNextWalkRoute != null)
                        {
                            // If the queued route's second tile is the one just reached, it
                            // resumes at index 1 rather than walking back; for example, a queued
                            // route of A, B, C arriving at B counts B as reached on the next frame
                            // and then heads for C.
                            if (mpNextWalkRoute.Count > 1 && mpWalkRoute[mWalkRouteIndex] == mpNextWalkRoute[1])
                            {
                                mWalkRouteIndex = 1;
                            }
                            else
                            {
                                mWalkRouteIndex = 0;
                            }
                            mpWalkRoute = mpNextWalkRoute;
                            mpNextWalkRoute = null;
                        }
                        else if (++mWalkRouteIndex >= mpWalkRoute.Count || willGimmickLand)
                        {
                            TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Walk);
                            mStepSound.Stop();
                            mpWalkRoute = null;
                            mWalkRouteIndex = 0;
                            SetPlayerState(ePlayerState.Idle);
                            isStopWalking = true;
                        }
                        else
                        {
                            List<Plane> hogePath;
                            // Every following step is checked again between the tile just reached
                            // and the next one; if that move is no longer allowed, the walk stops
                            // here.
                            if (!FieldManager.gi().IsCanWalkTo(mpWalkRoute[mWalkRouteIndex - 1], mpWalkRoute[mWalkRouteIndex], out hogePath))
                            {
                                TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Walk);
                                mStepSound.Stop();
                                mpWalkRoute = null;
                                mWalkRouteIndex = 0;
                                SetPlayerState(ePlayerState.Idle);
                                isStopWalking = true;
                            }
                        }
                    }
                }
                else
                {
                    var movevec = tolandvec.normalized;
                    transform.position = transform.position + movevec * walkMag;
                    // While grabbing, the rotation set by SetGrabGimmick is kept, so a pull walks
                    // backward while still facing the gimmick.
                    if (mpGrabGimmick == null)
                    {
                        transform.rotation = Quaternion.LookRotation(vFootToLand, transform.up);
                    }
                }
        }

            if (mpGrabGimmick != null)
            {
                var posDiff = transform.position - lastPosition;   
                // Y is dropped so the gimmick follows horizontally and keeps its own height.
                posDiff = new Vector3(posDiff.x, 0f, posDiff.z);
                mpGrabGimmick.transform.position += posDiff;
                if (isStopWalking)
                {
                    // The grab lasts exactly as long as the walk; releasing it also makes
                    // FieldManager refresh its edges.
                    TryReleaseGrabGimmick();
                }
            }

            UpdateGroundedPlane();
            if (mpGroundedPlane != null)
            {
                mpGroundedPlane.OnLandedStay(gameObject);
            }
         }
        // Counts in every state, including Ball.
        mStateCount++;
    }

    public void RefleshNeighberGimmicks(Plane pl)
    {
        if (pl)
        {
            ShutterUIPanel.gi().SetPlayerNeighbor(pl.GatherNeighborGimmicks());
        }
        else
        {
            Debug.LogError("pl is null.",this);
        }
    }

    public void UpdateGroundedPlane()
    {
        RaycastHit info;
        // Casts straight down in world space for up to 8 units, hitting only the plane layer mask.
        if (Physics.Raycast(new Ray(transform.position, -Vector3.up), out info, PlayerController.CENTER_HEIGHT + 3f, Global.GetPlaneLayerMask()))
        {
            // Assumes every collider on that mask carries a Plane component, since the state check
            // below calls into it.
            mpGroundedPlane = info.collider.transform.GetComponent<Plane>();
            GameUIPanel.gi().SetRelativeOriginPlane(mpGroundedPlane);
            // Ball mode never updates the respawn plane, so a respawn returns to the last plane
            // that was walked on.
            if (!IsPlayerState(PlayerController.ePlayerState.Ball) && mpGroundedPlane.IsCanSafeRespawn())
            {
                mpRespawnPlane = mpGroundedPlane;
            }
        }
        else
        {
            mpGroundedPlane = null;
        }
    }

    public Animator GetAnimator()
    {
        return mAnimator;
    }

    public Vector3 GetFootPosition()
    {
        // Uses the local up, unlike the world-up raycast in UpdateGroundedPlane.
        return this.transform.position + this.transform.up * -CENTER_HEIGHT;
    }

    public Plane GetGroundedPlane()
    {
        return mpGroundedPlane;
    }

    public bool IsStateIdle()
    {
        return this.mState == ePlayerState.Idle;
    }

    public bool IsStateWalkable()
    {
        return this.mState == ePlayerState.Idle || this.mState == ePlayerState.Walking;
    }

    /// <summary>
    /// Falseなら指定したルートは置いていかれている。
    /// </summary>
    public bool StartWalkPlane(List<Plane> route, string animTrigger = "Run",float targetWalkSpeed = WALK_SPEED)
    {
        // Returns false only in Ball or Goal state; otherwise the route is either taken now or
        // queued, and the step sound plays in both cases.
        if (IsStateWalkable())
        {
            if (mpWalkRoute == null)
            {
                // The caller's list is stored by reference, so changing it later changes the walk.
                mpWalkRoute = route;
                mWalkRouteIndex = 0;
                mTargetWalkSpeed = targetWalkSpeed;

                SetTrigger(animTrigger);
                SetPlayerState(ePlayerState.Walking);
            }
            else
            {
                // A queued route keeps the current speed and animation; animTrigger and
                // targetWalkSpeed are ignored here.
                mpNextWalkRoute = route;
            }
            mStepSound.Play();
            return true;
        }
        return false;
    }

    public bool TryReleaseGrabGimmick()
    {
        if (mpGrabGimmick != null)
        {
            mpGrabGimmick.SetUnGrabed();
            mpGrabGimmick = null;
            FieldManager.gi().UpdateAllEdge();
            return true;
        }

        return false;
    }


    public void SetGrabGimmick(Gimmick gimmick, Plane willLandPlane)
    {
        // Grabbing the gimmick already held does nothing, so its landing plane is not passed
        // again.
        if (mpGrabGimmick != gimmick)
        {
            gimmick.SetGrabed(willLandPlane);
            // Faces the gimmick horizontally and records that facing as the grab direction.
            var diff = gimmick.transform.position - transform.position;
            diff = new Vector3(diff.x, 0f, diff.z);
            var dir = diff.normalized;
            transform.rotation = Quaternion.LookRotation(dir, transform.up);
            mGrabDirection = SoldanexVec.GetDirectionXZ(SoldanexVec.GetVFoot(dir, transform.up));
            mpGrabGimmick = gimmick;
            FieldManager.gi().UpdateAllEdge();
        }
    }

    private void StartGrabWalkOneImpl(Gimmick grabGimmick, Plane toPlane,bool isPush,Plane gimmickWillLand)
    {
        // Grabbing first also turns the player toward the gimmick, which the effect rotation below
        // reads from transform.forward.
        SetGrabGimmick(grabGimmick,gimmickWillLand);   
        List<Plane> walkPath;
        if (FieldManager.gi().IsCanWalkTo(mpGroundedPlane, toPlane, out walkPath))
        {
            TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Curve);
            // The push effect points forward for a push and backward for a pull, then follows the
            // gimmick.
            var effect = EffectManager.gi().ShotCached(mPushEffect, grabGimmick.transform.position,isPush ? Quaternion.LookRotation(transform.forward) : Quaternion.LookRotation(-transform.forward));
            effect.SetTraceTransform(grabGimmick.transform, false);
            StartWalkPlane(walkPath, isPush ? Idx.GrabPush.ToString() : Idx.GrabPull.ToString(), WALK_GRAB_SPEED);
        }
    }

    public bool CanGrabWalkOne(Gimmick grabGimmick,eDirection grabDir,eDirection moveDir)
    {
        Plane hoge;
        // Same check with the landing plane discarded.
        return CanGrabWalkOne(grabGimmick,grabDir, moveDir,out hoge);
    }

    public bool CanGrabWalkOne(Gimmick grabGimmick, eDirection grabDir, eDirection moveDir,out Plane gimmickWillLandPlane)
    {
        gimmickWillLandPlane = null;
        if (!grabGimmick.IsCanGrab())
        {
            return false;
        }

        // Requires a grounded plane; the move needs a neighbour in moveDir, a passable edge toward
        // it, and no ceiling plane over either tile.
        var toPlane = mpGroundedPlane.GetDirPlane(moveDir);
        if (toPlane != null && mpGroundedPlane.IsCanThroughEdge(moveDir,true) && mpGroundedPlane.mpCeilPlane == null && toPlane.mpCeilPlane == null)
        {
            // Push: the gimmick lands on the plane past toPlane, which must accept gimmicks, hold
            // none, have nothing landed on it, and let the gimmick through from toPlane's side.
            if (grabDir == moveDir)
            {
                var gimmickWillLandCandidate = toPlane.GetDirPlane(moveDir);
                if (gimmickWillLandCandidate && gimmickWillLandCandidate.IsCanGimmickLand() &&
                    gimmickWillLandCandidate.GetLandedGimmick() == null && gimmickWillLandCandidate.mpLandedPlane == null
                    && gimmickWillLandCandidate.IsCanThroughEdge(Point2D.GetReverseDirection(moveDir),true))
                {
                    gimmickWillLandPlane = gimmickWillLandCandidate ;
                    return true;
                }
            }
            else if (mpGroundedPlane.IsCanGimmickLand() && mpGroundedPlane.GetLandedGimmick() == null 
                && toPlane.IsCanThroughEdge(Point2D.GetReverseDirection(moveDir),false)
                && mpGroundedPlane.IsCanThroughEdge(grabDir,false))
            {
                gimmickWillLandPlane = mpGroundedPlane;
                return true;
            }

            
        }

        return false;
    }
    public bool TryStartGrabWalkOne(Gimmick grabGimmick, eDirection grabDir, eDirection moveDir)
    {
        Plane willLandPlane;
        if (CanGrabWalkOne(grabGimmick,grabDir,moveDir,out willLandPlane))
        {
            var toPlane = mpGroundedPlane.GetDirPlane(moveDir);
            bool isPush = moveDir == grabDir;
            StartGrabWalkOneImpl(grabGimmick, toPlane, isPush,willLandPlane);
            return true;
        }
        
        return false;
    }

    public List<Plane> TrimmWalkRoute(List<Plane> walkRoute)
    {
        // Empties the caller's list in place, so a grab walk never takes more than a single step.
        if (walkRoute.Count > 1 && mpGrabGimmick)
        {
            walkRoute.Clear();
        }
        return walkRoute;
    }


    public Gimmick GetGrabGimmick()
    {
        return mpGrabGimmick;
    }

    public eDirection GetGrabDirection()
    {
        return mGrabDirection;
    }

    public void SetTrigger(string trigger)
    {
        // The Dictionary indexer throws KeyNotFoundException for any name that is not an Idx
        // member.
        mAnimator.SetInteger("AnimIdx",mTriggerToID[trigger]);
    }

    public void SetGoalState()
    {
        SetPlayerState(ePlayerState.Goal);
        // Clearing both routes makes the arrival logic drop any walk in progress.
        mpWalkRoute = mpNextWalkRoute = null;
        SetTrigger(Idx.Idle.ToString());
        mStepSound.Stop();
    }

    public void SetPlayerState(ePlayerState state)
    {
        this.mState = state;
        mStateCount = 0;
    }

    public bool IsPlayerState(ePlayerState state)
    {
        return this.mState == state;
    }

    public bool IsCanSetWillRoute()
    {
        // Routes can be set only outside Ball mode and while nothing is grabbed.
        return !IsPlayerState(ePlayerState.Ball) && mpGrabGimmick == null;
    }


    public void StartBallMode()
    {
        // Drops both routes and any grab before physics takes over.
        mpWalkRoute = mpNextWalkRoute = null;

        TryReleaseGrabGimmick();
        GetComponent<Rigidbody>().isKinematic = false;
        mAnimator.SetInteger("AnimIdx", (int)Idx.Ball);
        SetPlayerState(ePlayerState.Ball);
        mStepSound.Stop();
        var ball = GetComponent<Ball>();
        ball.enabled = true;

        BurstBar burstBar = null;
        // Takes the first BurstBar found within 4.5 units, trigger colliders included; if there is
        // one, its trigger handler is called with the player's collider, and otherwise the ball
        // starts at rest.
        foreach (var col in Physics.OverlapSphere(transform.position, 4.5f, Physics.AllLayers, QueryTriggerInteraction.Collide))
        {
            burstBar = col.GetComponent<BurstBar>();
            if (burstBar)
            {
                break;
            }
        }

        if (burstBar)
        {
            burstBar.OnTriggerEnter(GetComponent<Collider>());
        }
        else
        {
            ball.SetMoveVector(Vector3.zero);
        }
    }

    public bool WillEndBallMode()
    {
        var ball = GetComponent<Ball>();
        bool ballStop = false;
        // A landing plane that cannot be landed on by a human blocks ending.
        if (ball.mLandPlane)
        {
            if (!ball.mLandPlane.IsCanLandByHuman())
            {
                ballStop = true;
            }
        }

        // Returns true only when this call starts a deferred end; a repeated call while one is
        // pending returns false.
        if (ball.IsPassiveMove() || ballStop ||  mIsWillEndBallMode)
        {
            return false;
        }

        mLastMoveVector = ball.GetMoveVector();
        ball.SetMoveVector(Vector3.up * 0.02f);
        mIsWillEndBallMode = true;
        return true;
    }

    public static Vector3 GetPlaneLandedPosition(Plane plane)
    {
        return plane.GetPlaneCenter() + CENTER_HEIGHT * Vector3.up;
    }

    public void EndBallMode(Plane forceLandPlane = null)
    {
        mIsWillEndBallMode = false;
        var ball = GetComponent<Ball>();

        var movevec = mLastMoveVector;
        ball.SetMoveVector(Vector3.zero);
        ball.enabled = false;
        SetTrigger(Idx.Idle.ToString());

        // Facing falls back from the saved move direction, to the current forward, to world
        // forward, each tested for an exact zero, so LookRotation never gets a zero vector.
        movevec = SoldanexVec.GetVFoot(movevec, Vector3.up);
        if (movevec == Vector3.zero)
        {
            movevec = SoldanexVec.GetVFoot(transform.forward, Vector3.up);
            if(movevec == Vector3.zero)
            {
                movevec = Vector3.forward;
            }
        }
        transform.rotation = Quaternion.LookRotation(movevec, Vector3.up);

        GetComponent<Rigidbody>().isKinematic = true;
        SetPlayerState(ePlayerState.Idle);
        // A forced plane overrides the ball's landing plane; Respawn passes the respawn plane, and
        // if that is null the ball's plane is used.
        if (forceLandPlane)
        {
            mpGroundedPlane = forceLandPlane;
        }
        else
        {
            mpGroundedPlane = ball.mLandPlane;
        }
        // Without a plane the player stays where the ball stopped, though it is still set to Idle
        // and made kinematic.
        if (mpGroundedPlane)
        {

            transform.position = GetPlaneLandedPosition(mpGroundedPlane);
            mpGroundedPlane.OnPlayerWalkIn();
            RefleshNeighberGimmicks(mpGroundedPlane);
            mpGroundedPlane.OnLandedStay(gameObject);
        }
        else
        {
            Debug.LogError("End Ball Mode but not grounded to plane");
        }
    }

    public void LookAt(Vector3 position)
    {
        transform.LookAt(position, transform.up);
    }

    public void OnOutBounds()
    {
        // Requests a respawn only once while one is pending.
        if (!StageManager.gi().IsWillRespawn())
        {
            StageManager.gi().WillRespawn();
        }
    }

    public void Respawn()
    {
        // EndBallMode does not check the state, so this also works when the player is not in Ball
        // mode.
        EndBallMode(mpRespawnPlane);
    }
}
