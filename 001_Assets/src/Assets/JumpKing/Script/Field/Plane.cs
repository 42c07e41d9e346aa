/*
 * Holds one tile of the field and the rules for moving between tiles. InitCacheField caches the
 * child face renderers. Init, which FieldManager calls once per plane, then gives the faces random
 * meshes, creates the four neighbor slots, and records the facing direction and any Gimmick on the
 * same object. FieldManager later fills mpLandedPlane, mpCeilPlane and the neighbor slots when it
 * rebuilds edges, and IsCanWalkTo reads them. Gimmicks registered as landed or embedded decide
 * whether edges can be crossed, and they receive OnLandedStay every frame while a gimmick is
 * landed.
 */
using MelnoTix.Core.Collections;
using UnityEngine;

public class Plane : TransCacheBehaviour {
    /// <summary>
    /// Size of mPlanes: slot 0 holds the top face (child P0) and slots 1 to 4 hold the side faces
    /// (children P1 to P4).
    /// </summary>
    public const int cPlaneNum = 5;


    /// <summary>
    /// Pools that Init draws from at random, with one pick per side face and one for the top.
    /// </summary>
    public Mesh[] mpPlaneSideOrigin;
    public Mesh[] mpPlaneTopOrigin;
    public Mesh   mpCubeBottomOrigin;

    [SerializeField]
    GameObject mCubeBottom;

    [SerializeField]
    protected MeshFilter[]      mPlanes;
    [SerializeField]
    protected Renderer          mTopPreview;


    [SerializeField]
    private bool                mIsHiddenInvalidate = false;

    private int                 mPlaneIndex;
    /// <summary>
    /// FieldManager.UpdateAllEdge sets this when the next plane up in the same grid cell sits one
    /// tile size higher, and sets mpCeilPlane when it sits two tile sizes higher. Either link
    /// blocks walking and landing here.
    /// </summary>
    public Plane mpLandedPlane { get; set; }
    public Plane mpCeilPlane { get; set; }
    private Gimmick mpSelfGimmick;
    private Gimmick mpLandedGimmick;
    private Gimmick mpEmbedGimmick;
    
    /// <summary>
    /// Four slots indexed by (int)eDirection and created in Init, so every neighbor method needs
    /// Init to have run first.
    /// </summary>
    private Plane[] mpNeighborPlanes;
    protected eDirection mDirection;

    public virtual void Awake() {}

    /// <summary>
    /// Looks up faces by child name. A missing P child leaves its slot null, and Init then skips
    /// it; a child named Top is expected.
    /// </summary>
    public override bool InitCacheField() {
        mTopPreview = transform.Find("Top").GetComponent<Renderer>();

        mPlanes = new MeshFilter[cPlaneNum];
        for (int i = 1; i <= 4; i++) {
            Transform pl = transform.Find("P" + i);
            if (pl) {
                mPlanes[i] = pl.GetComponent<MeshFilter>();
            }
        }
        Transform t = transform.Find("P0");
        if (t) {
            mPlanes[0] = t.GetComponent<MeshFilter>();
        }
        return true;
    }

    /// <summary>
    /// The loop over 1 to 4 relies on mPlanes having cPlaneNum slots, as built by InitCacheField.
    /// Random.Range with int bounds excludes the upper bound, so every mesh in a pool can be
    /// chosen.
    /// </summary>
    public void Init()
    {
        if (mPlanes != null && mPlanes.Length > 0)
        {
            for (int i = 1; i <= 4; i++)
            {
                if (mPlanes[i])
                {
                    mPlanes[i].mesh = mpPlaneSideOrigin[Random.Range(0, mpPlaneSideOrigin.Length)];
                }
            }
            if (mPlanes[0])
            {
                mPlanes[0].mesh = mpPlaneTopOrigin[Random.Range(0, mpPlaneTopOrigin.Length)];
            }
        }

        mpNeighborPlanes = new Plane[4];
        Gimmick gimmick = gameObject.GetComponent<Gimmick>();
        if (gimmick!= null)
        {
            mpSelfGimmick = gimmick;
        }
        mDirection = SoldanexVec.GetDirectionXZ(transform.forward);
    }

    public void SetPlaneIndex(int planeIndex)
    {
        mPlaneIndex = planeIndex;
    }

    public int GetPlaneIndex()
    {
        return mPlaneIndex;
    }

    public void SetLandedGimmick(Gimmick landedGimmick)
    {
        // The warning fires whenever a gimmick is already stored, even when the new value is null,
        // and the store happens either way.
        if (mpLandedGimmick != null) Debug.LogWarningFormat(landedGimmick, "Gimmick[{0}] override gimmick[{1}] that is already landed Plane[{2}].", landedGimmick, mpLandedGimmick, this);
        mpLandedGimmick = landedGimmick;
    }

    public void SetEmbedGimmick(Gimmick embedGimmick)
    {
        mpEmbedGimmick = embedGimmick;
    }

    /// <summary>
    /// Unity's object truth test treats a destroyed gimmick as absent, so OnLandedStay stops once
    /// the gimmick is gone.
    /// </summary>
    void Update()
    {
        if (mpLandedGimmick)
        {
            OnLandedStay(mpLandedGimmick.gameObject);
        }
    }

    public static bool IsCanWalkTo(Plane from, Plane to)
    {
        return from.IsCanWalkTo(to);
    }

    public static float GetMoveCostTo(Plane from, Plane to)
    {
        return from.GetMoveCostTo(to);
    }

    /// <summary>
    /// The base version reports the same height for every direction, five units above the origin.
    /// It is virtual so subclasses can report a height per direction.
    /// </summary>
    public virtual float GetEdgeHeight(eDirection dir)
    {
        return transform.position.y + 5f;
    }

    public bool IsCanWalkTo(Plane to)
    {
        bool is_edge_connect;
        return IsCanWalkTo(to, out is_edge_connect);
    }

    public bool IsCanWalkTo(Plane to, out bool is_edge_connect)
    {
        // 対象planeとプレイヤーの間を計算して、
        // 対象planeへ移動出来るかどうかを判定
        Vector3 diff_pos = to.transform.position - transform.position;
        // Only targets whose offset has a squared length below 110 can connect. For example, an
        // offset 10 units long gives 100 and passes, while about 14.1 units, a diagonal cell,
        // gives about 200 and fails. The facing edges must also match in height within
        // Mathf.Epsilon.
        Vector3 diff = SoldanexVec.GetVFoot(diff_pos, transform.up);
        eDirection dir = SoldanexVec.GetDirectionXZ(diff);

        // 接続エッジの高さが一致しているか？のフラグ
        is_edge_connect = diff.sqrMagnitude < 110f ? 
            Mathf.Abs(to.GetEdgeHeight(SoldanexVec.GetInvDir(dir)) - GetEdgeHeight(dir)) < Mathf.Epsilon
            : false;

        // is_edge_connect is reported even when the walk fails, which lets FieldManager link
        // neighbors that are blocked by gimmicks or stacked planes. Walking also needs this
        // plane's gimmick to let the mover out toward dir, the target's gimmick to let it in from
        // the reverse direction, and neither plane to have a plane stacked above it.
        return is_edge_connect && IsCanThroughEdge(dir, true) && to.IsCanThroughEdge(Point2D.GetReverseDirection(dir), false)
            && mpLandedPlane == null && to.mpLandedPlane == null && mpCeilPlane == null && to.mpCeilPlane == null;
    }
    
    public bool SetNeighborPlane(Plane to)
    {
        eDirection dir = GetNeighborDirection(to);
        if (dir == eDirection.wrong)
        {
            return false;
        }
        else
        {
            mpNeighborPlanes[(int)dir] = to;
            return true;
        }
    }

    public eDirection GetNeighborDirection(Plane to)
    {
        Vector3 diff_pos = to.transform.position - transform.position;
        // Measures the offset against world up rather than the plane's own up, which IsCanWalkTo
        // uses.
        Vector3 diff = SoldanexVec.GetVFoot(diff_pos, Vector3.up);
        return SoldanexVec.GetDirectionXZ(diff);
    }

    public float GetSlipAccelRate() {
        return 1.0f;
    }

    public float GetMoveCostTo(Plane to) {
        return 1.0f;
    }

    /// <summary>
    /// With no landed gimmick every edge is open. Otherwise the gimmick decides per direction and
    /// by whether the mover is leaving or entering.
    /// </summary>
    public bool IsCanThroughEdge(eDirection dir, bool isToOut){
        return mpLandedGimmick == null || mpLandedGimmick.IsCanWalkInOut(dir, isToOut);
    }

    public void OnLandedStay(GameObject landObject) {
        if (mpEmbedGimmick)
        {
            mpEmbedGimmick.OnLandedStay(landObject);
        }
        if (mpSelfGimmick != null) {
            mpSelfGimmick.OnLandedStay(landObject);
        }
    }

    public Gimmick GetLandedGimmick(){
        return mpLandedGimmick;
    }

    public Gimmick GetEmbedGimmick()
    {
        return mpEmbedGimmick;
    }

    // return true if the handle is succeded.

    public bool OnPlayerWalkIn()
    {
        // A landed gimmick takes precedence: when one exists the embedded gimmick is not asked,
        // even if the landed one returns false.
        if (mpLandedGimmick)
        {
            return mpLandedGimmick.OnPlayerWalkIn();
        }
        else if (mpEmbedGimmick)
        {
            return mpEmbedGimmick.OnPlayerWalkIn();
        }
        return false;
    }

    public Gimmick[] GatherNeighborGimmicks() {
        // Builds a fresh array on each call, indexed like mpNeighborPlanes. Empty slots and
        // neighbors without a landed gimmick both give null.
        Gimmick[] gimmicks = new Gimmick[4];
        for (int i = 0; i < 4; i++) {
            if (mpNeighborPlanes[i] != null)
            {
                gimmicks[i] = mpNeighborPlanes[i].GetLandedGimmick();
            }
            else {
                gimmicks[i] = null;
            }
        }
        return gimmicks;
    }

    public Plane GetDirPlane(eDirection dir)
    {
        return mpNeighborPlanes[(int)dir];
    }

    public virtual Vector3 GetPlaneCenter(){
        return this.transform.position + transform.up * Global.scTileSize * 0.5f;
    }

    public virtual bool IsCanGimmickLand() {
        return true;
    }

    public void ClearNeighborPlanes() {
        for (int i = 0; i < 4; i++) {
            mpNeighborPlanes[i] = null;
        }
    }

    /// <summary>
    /// Returns the live internal array, so changes made by the caller alter this plane's neighbor
    /// links.
    /// </summary>
    public Plane[] GetNeighborPlanes() {
        return mpNeighborPlanes;
    }

    public void SetPreviewVisible(bool isVisible) {
        mTopPreview.enabled = isVisible;
    }

    public void SetBottomVisible(bool isVisible) {
        GameObject go = mCubeBottom;
        if (go)
            go.SetActive(isVisible);
    }

    public void Translate(Vector3 move) {
        // playerが乗っている床を移動するときの座標挙動ケア
        if (PlayerController.gi().GetGroundedPlane() == this) {
            // The player is shifted first when standing here, then the plane, then whatever has
            // landed on it. A landed gimmick that is itself a Plane goes through its own
            // Translate, so a whole stack moves together along with a player on top of it. Without
            // a Space argument, Transform.Translate moves each object along its local axes.
            PlayerController.gi().transform.Translate(move);
        }

        transform.Translate(move);

        if(mpLandedGimmick) {
            Plane p = mpLandedGimmick.GetComponent<Plane>();
            if (p) {
                p.Translate(move);
            }
            else {
                mpLandedGimmick.transform.Translate(move);
            }
        }
    }

    public bool IsCanLandByHuman() {
        if (this.mpCeilPlane != null || this.mpLandedPlane != null) return false;
        Gimmick grounded = GetLandedGimmick();
        if (grounded != null && grounded.IsCanLandWithHuman() == false) return false;
        return true;
    }

    public bool IsCanSafeRespawn() {
        if (!IsCanLandByHuman()) return false;
        // Besides the landing check, this rules out hills and planes carrying a Box, Kanban or
        // TenbinSide component as respawn points.
        if (this as Hill ||
            this.transform.GetComponent<Box>() ||
            this.transform.GetComponent<Kanban>() ||
            this.transform.GetComponent<TenbinSide>()
            ) return false;
        return true;
    }

    public bool IsMeshEachPlane() {
        if (this as Hill ||
            this.transform.GetComponent<Box>() ||
            this.transform.GetComponent<Kanban>() ||
            this.transform.GetComponent<TenbinSide>()
            ) return false;
        return true;
    }

}
