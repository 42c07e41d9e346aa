/*
 * Builds a walking graph over every Plane in the scene and finds routes on it. InitFieldObjects
 * buckets planes into XZ cells of 10 world units, shifted so the lowest cell is index 0. It then
 * initializes planes and gimmicks, computes the bounds and calls UpdateAllEdge. UpdateAllEdge
 * links each plane to the plane stacked on it and stores the walkable edges to the four side cells
 * for each node. Nodes are integers that pack cell and stack position, and IsCanWalkTo runs A*
 * over them. gi returns the last constructed instance.
 */
using UnityEngine;
using System.Collections.Generic;
using MelnoTix.Core.Collections;
using System.Linq;

public class FieldManager {
    /// <summary>
    /// Stride of the stack index in node numbers. Node numbers stay unique only while a cell holds
    /// fewer than this many planes.
    /// </summary>
    public const int MAX_GRID_OBJ = 100;    // 座標最大登録数

    /// <summary>
    /// Indexed [x][z] by shifted cell. Each list is the stack of planes in that cell.
    /// </summary>
    List<List<List<Plane>>>          mpFieldGridPlanes;
    List<Plane>          mpFieldPlanes;
    int                             mGridX, mGridZ;
    int                             mShiftX, mShiftZ;

    /// <summary>
    /// Maps a node number to its outgoing edges as (target node, move cost) pairs. UpdateAllEdge
    /// rebuilds it from scratch.
    /// </summary>
    Dictionary<int, List<KeyValuePair<int, float>>> mFieldEdges;

    Bounds   mFieldBounds;
    Bounds   mLookBounds;

    public Plane mpTestFrom, mpTestTo;

    static FieldManager instance;
    public FieldManager() {
        instance = this;
    }

    public static FieldManager gi() {
        return instance;
    }

    public void InitFieldObjects(Transform stageRoot) {
        int grid_max_x = -100000, grid_max_z = -100000;
        int grid_min_x = 100000, grid_min_z = 100000;
        Plane[] planes = Object.FindObjectsOfType<Plane>();
        Gimmick[] gimmicks = Object.FindObjectsOfType<Gimmick>();

        this.mpFieldPlanes = new List<Plane>();
        // スケール10でステージを作成した時にグリッド上の最大と最小を予め計算しておく
        for (int i = 0; i < planes.Length; i++) {
            Plane p1 = planes[i];
            Transform pt = p1.transform;
            // The cell comes from the world position: x of 23 rounds 2.3 to 2, and x of -14 rounds
            // -1.4 to -1.
            int grid_x = Mathf.RoundToInt(pt.position.x * 0.1f);
            int grid_z = Mathf.RoundToInt(pt.position.z * 0.1f);
            grid_max_x = Mathf.Max(grid_max_x, grid_x);
            grid_max_z = Mathf.Max(grid_max_z, grid_z);
            grid_min_x = Mathf.Min(grid_min_x, grid_x);
            grid_min_z = Mathf.Min(grid_min_z, grid_z);

            p1.SetPlaneIndex(i);
            this.mpFieldPlanes.Add(p1);
        }
        // スケール10でステージを作成した時にグリッド上の最大は負の値にならないように計算しておく
        // ミスでオブジェクトの座標が負の値のところに存在した時には負の値にならないようにシフトする
        mShiftX = grid_min_x;
        // Subtracting the minimum makes cell indices start at 0. For example, cells -1, 0 and 3
        // become 0, 1 and 4, giving an mGridX of 5.
        mShiftZ = grid_min_z;

        // 2次元グリッドの大きさを計算、これで全体のサイズが分かるようになる
        mGridX = grid_max_x - grid_min_x + 1;
        mGridZ = grid_max_z - grid_min_z + 1;
        mpFieldGridPlanes = new List<List<List<Plane>>>(mGridX);
        for (int i = 0; i < mGridX; i++) {
            mpFieldGridPlanes.Add(new List<List<Plane>>(mGridZ));
            for (int j = 0; j < mGridZ; j++) {
                mpFieldGridPlanes[i].Add(new List<Plane>());
            }
        }

        float min = planes[0].transform.position.y, max = min;
        foreach (var plane_trans in planes) {
            Plane pl = plane_trans.GetComponent<Plane>();
            // Init runs here, before any edge work, because it creates the neighbor slots that
            // UpdateEdge fills.
            pl.Init();
            Transform plane_tr = plane_trans.transform;
            Point2D grid = GetGridXZ(plane_tr.position);
            mpFieldGridPlanes[grid.x][grid.z].Add(plane_tr.GetComponent<Plane>());
            min = Mathf.Min(min, plane_tr.position.y);
            max = Mathf.Max(max, plane_tr.position.y);
        }

        foreach (var gimmick_trans in gimmicks) {
            Transform gimmick_tr = gimmick_trans.transform;
            gimmick_tr.GetComponent<Gimmick>().Init();
            min = Mathf.Min(min, gimmick_tr.position.y);
            max = Mathf.Max(max, gimmick_tr.position.y);
        }

        // The eForth skin skips the sorting block, so its cells keep the FindObjectsOfType order
        // and no bottoms are shown here.
        switch (StageManager.gi().GetStageSkin()) {
            case eStageSkin.eForth:
                break;

            default:
                // 底のPlaneのみ表示をオンにする。
                // 同じ位置にあるPlaneをソート
                for (int i = 0; i < mGridX; i++) {
                    for (int r = 0; r < mGridZ; r++) {
                        // Orders each cell lowest first. The comparer never returns 0, so planes
                        // of equal height get no fixed order. UpdateAllEdge reads adjacent entries
                        // as stacked planes, and only the lowest plane shows its bottom.
                        mpFieldGridPlanes[i][r].Sort((a, b) => {
                            float aY = a.transform.position.y;
                            if (aY < b.transform.position.y)
                                return -1;
                            else
                                return 1;
                        });
                        if (mpFieldGridPlanes[i][r].Count > 0)
                            mpFieldGridPlanes[i][r][0].SetBottomVisible(true);
                    }
                }
                break;
        }

        // 活性化可能範囲計算
        Bounds bounds = new Bounds();
        // The look bounds span the outermost cells plus half a tile on each side, scaled by
        // Global.scTileSize, and the height range of planes and gimmicks.
        Vector3 min_p = new Vector3((grid_min_x - 0.5f) * Global.scTileSize, min, (grid_min_z - 0.5f) * Global.scTileSize);
        Vector3 max_p = new Vector3((grid_max_x + 0.5f) * Global.scTileSize, max, (grid_max_z + 0.5f) * Global.scTileSize);
        bounds.SetMinMax(min_p, max_p);
        mLookBounds = bounds;
        // Bounds.Expand grows the size, so 50 adds 25 on each side. The top is then raised by
        // 10000 so positions far above the field still count as inside.
        bounds.Expand(new Vector3(50.0f, 50.0f, 50.0f));
        bounds.SetMinMax(bounds.min, new Vector3(bounds.max.x, bounds.max.y + 10000f, bounds.max.z));
        this.mFieldBounds = bounds;

        UpdateAllEdge();
    }

    public Bounds GetLookBounds() {
        return mLookBounds;
    }

    public Vector3 GetOverlookTargetPos() {
        return this.mLookBounds.center;
    }

    /// <summary>
    /// No clamping is done: positions off the grid give indices below 0 or past the end, which
    /// IsInFieldBounds must catch before indexing.
    /// </summary>
    Point2D GetGridXZ(Vector3 pos) {
        return
            new Point2D(
                Mathf.RoundToInt(pos.x * 0.1f) - mShiftX,
                Mathf.RoundToInt(pos.z * 0.1f) - mShiftZ
            );
    }

    /// <summary>
    /// Rebuilds the edges and logs the node route between mpTestFrom and mpTestTo, or logs false.
    /// </summary>
    public void DebugCalculate() {
        UpdateAllEdge();
        List<int> route;
        if (IsCanWalkTo(mpTestFrom, mpTestTo, out route)) {
            for (int i = 0; i < route.Count; i++) {
                Debug.Log(route[i].ToString() + ": " + GetNodeObject(route[i]));
            }
        }
        else {
            Debug.Log(false);
        }
    }

    /// <summary>
    /// The first pass resets and rebuilds stacking links, and the second pass rebuilds every edge.
    /// The order matters because Plane.IsCanWalkTo reads those links.
    /// </summary>
    public void UpdateAllEdge() {
        for (int i = 0; i < mGridX; i++) {
            for (int j = 0; j < mGridZ; j++) {
                for (int k = 0; k < mpFieldGridPlanes[i][j].Count; k++) {
                    mpFieldGridPlanes[i][j][k].mpCeilPlane = mpFieldGridPlanes[i][j][k].mpLandedPlane = null;
                    if (k < mpFieldGridPlanes[i][j].Count - 1) {
                        // 自分の真上にPlaneがある
                        float height_diff = mpFieldGridPlanes[i][j][k + 1].transform.position.y - mpFieldGridPlanes[i][j][k].transform.position.y;
                        // A gap of one tile size marks the upper plane as landed on this one, and
                        // two tile sizes mark it as a ceiling. Any other gap leaves both links
                        // null, and only the next entry up is checked.
                        if (SoldanexMath.NearEquals(height_diff, Global.scTileSize, 0.0001f)) {
                            // 自分と重なっているPlateが１枚
                            mpFieldGridPlanes[i][j][k].mpLandedPlane = mpFieldGridPlanes[i][j][k + 1];
                        }
                        else if (SoldanexMath.NearEquals(height_diff, Global.scTileSize * 2f, 0.0001f)) {
                            // 自分と重なっているPlateが２枚
                            mpFieldGridPlanes[i][j][k].mpCeilPlane = mpFieldGridPlanes[i][j][k + 1];
                        }
                    }
                }
            }
        }

        mFieldEdges = new Dictionary<int, List<KeyValuePair<int, float>>>();
        for (int i = 0; i < mGridX; i++) {
            for (int j = 0; j < mGridZ; j++) {
                for (int k = 0; k < mpFieldGridPlanes[i][j].Count; k++) {
                    UpdateEdge(i, j, k);
                }
            }
        }
    }

    /// <summary>
    /// Converts the node route into planes, from source to target inclusive.
    /// </summary>
    public bool IsCanWalkTo(Plane sourceObj, Plane targetObj, out List<Plane> route) {
        List<int> route_int = new List<int>();
        if (IsCanWalkTo(sourceObj, targetObj, out route_int)) {
            route = route_int.ConvertAll(x => GetNodeObject(x));
            return true;
        }
        else {
            route = null;
            return false;
        }
    }

    bool IsCanWalkTo(Plane sourceObj, Plane targetObj, out List<int> route) {
        int start_node = GetNodeIndex(sourceObj);
        int end_node = GetNodeIndex(targetObj);
        // A plane that is off the grid or missing from its cell list gives -1, so no route is
        // found.
        if (start_node < 0 || end_node < 0) {
            route = null;
            return false;
        }
        else {
            return IsCanWalkTo(start_node, end_node, out route);
        }
    }

    /// <summary>
    /// Clears and then relinks this plane's neighbors. Every plane in each of the four side cells
    /// is tested, whatever its height.
    /// </summary>
    void UpdateEdge(int x, int z, int k) {
        Plane p = mpFieldGridPlanes[x][z][k];
        p.ClearNeighborPlanes();

        List<int> neighbors = new List<int>();
        // 左
        if (IsInFieldBounds(x - 1, z)) {
            AddFieldObjects(x - 1, z, neighbors);
        }

        // 右
        if (IsInFieldBounds(x + 1, z)) {
            AddFieldObjects(x + 1, z, neighbors);
        }

        // 下
        if (IsInFieldBounds(x, z - 1)) {
            AddFieldObjects(x, z - 1, neighbors);
        }
        // 上
        if (IsInFieldBounds(x, z + 1)) {
            AddFieldObjects(x, z + 1, neighbors);
        }

        List<KeyValuePair<int, float>> edges = new List<KeyValuePair<int, float>>();
        foreach (int ind in neighbors) {
            Plane targetPlane = GetNodeObject(ind);
            bool isEdgeConnect;
            // An edge needs the full walk check, but a neighbor link only needs matching edge
            // heights. When several planes in one direction connect, the last one tested keeps the
            // slot.
            if (p.IsCanWalkTo(targetPlane, out isEdgeConnect)) {
                edges.Add(new KeyValuePair<int, float>(ind, p.GetMoveCostTo(targetPlane)));
            }
            if (isEdgeConnect) {
                p.SetNeighborPlane(targetPlane);
            }
        }
        // Add throws on a repeated key. mFieldEdges is created fresh in UpdateAllEdge, so each
        // node is added once per rebuild.
        mFieldEdges.Add(GetNodeIndex(x, z, k), edges);
    }

    // 登録されているオブジェクトを取得
    // あくまで当たり判定を取るオブジェクトだけの登録のみ
    void AddFieldObjects(int x, int z, List<int> objs) {
        if (mpFieldGridPlanes[x][z].Count > 0) {
            for (int i = 0; i < mpFieldGridPlanes[x][z].Count; i++)
                objs.Add(
                    GetNodeIndex(x, z, i)
                );
        }
    }

    void DumpFieldObjects() {
        for (int i = 0; i < mpFieldGridPlanes.Count; i++) {
            for (int j = 0; j < mpFieldGridPlanes[i].Count; j++) {
                foreach (var plane in mpFieldGridPlanes[i][j])
                    Debug.Log("(" + i.ToString() + ", " + j.ToString() + "): " + plane.name);
            }
        }
    }

    /// <summary>
    /// A* search. The queue is sorted by estimated total cost and allows duplicate keys.
    /// cost_from_start holds the best known cost, parents holds predecessors, and extended_nodes
    /// holds nodes already expanded. The target is tested when it is taken from the queue, not when
    /// it is first reached.
    /// </summary>
    bool IsCanWalkTo(int sourceInd, int targetInd, out List<int> route) {
        DuplicateKeySortedList<float, int> queue = new DuplicateKeySortedList<float, int>();
        Dictionary<int, float> cost_from_start = new Dictionary<int, float>();
        Dictionary<int, int> parents = new Dictionary<int, int>();
        List<int> extended_nodes = new List<int>();

        queue.Add(0.0f, sourceInd);
        parents.Add(sourceInd, sourceInd);

        while (queue.Count > 0) {
            int current_node = queue.GetByIndex(0);
            float current_cost = queue.GetKey(0);
            queue.RemoveAt(0);

            extended_nodes.Add(current_node);

            if (current_node == targetInd) {
                route = new List<int>();
                int stack_node = targetInd;
                // Walks the parents back from target to source, then reverses the list, so a route
                // from a node to itself is just that node.
                while (stack_node != sourceInd) {
                    route.Add(stack_node);
                    stack_node = parents[stack_node];
                }

                route.Add(sourceInd);
                route.Reverse();
                return true;
            }

            List<KeyValuePair<int, float>> nodes = mFieldEdges[current_node];
            foreach (var node in nodes) {
                if (extended_nodes.Contains(node.Key)) // 展開済みの場合
                    continue;
                float cot = current_cost + node.Value; // 現在の移動コスト
                float heu = GetHeuristicCost(node.Key, targetInd); // 推定移動コスト

                if (queue.ContainsValue(node.Key)) { //キューの中に移動先のアドレスが存在するか
                    int index = queue.IndexOfValue(node.Key);

                    // Any node still queued was added with a cost in the else branch, so this
                    // lookup finds it. A cheaper path replaces its queue entry and its parent.
                    if (cot < cost_from_start[node.Key]) { //より小さい経路となっているならば
                        queue.RemoveAt(index);
                        parents[node.Key] = current_node;
                        cost_from_start[node.Key] = cot;
                        queue.Add(cot + heu, node.Key);
                    }
                }
                else {
                    queue.Add(cot + heu, node.Key);
                    cost_from_start.Add(node.Key, cot);
                    parents.Add(node.Key, current_node);
                }
            }
        }
        route = null;
        return false;
    }

    float GetHeuristicCost(int nodeIndex, int targetNode) {
        Plane node = GetNodeObject(nodeIndex);
        Plane target = GetNodeObject(targetNode);

        // Straight-line world distance between the two planes, while each edge costs 1 from
        // Plane.GetMoveCostTo.
        return (target.transform.position - node.transform.position).magnitude;
    }

    Plane GetNodeObject(int nodeIndex) {
        int grid_x, grid_z;

        // Decodes a node number. With an mGridX of 5, 1701 gives k = 1 and cell number 17, so x =
        // 17 % 5 = 2 and z = 17 / 5 = 3. An invalid cell or stack position gives null.
        int k = nodeIndex % MAX_GRID_OBJ;
        nodeIndex /= MAX_GRID_OBJ;
        grid_x = nodeIndex % mGridX;
        grid_z = nodeIndex / mGridX;

        if (IsInFieldBounds(grid_x, grid_z) && k < mpFieldGridPlanes[grid_x][grid_z].Count) {
            return mpFieldGridPlanes[grid_x][grid_z][k];
        }

        return null;
    }

    void GetGridIndex(int nodeIndex, out int x, out int z) {
        nodeIndex /= MAX_GRID_OBJ;
        x = nodeIndex % mGridX;
        z = nodeIndex / mGridX;
    }

    int GetNodeIndex(int x, int z, int k) {
        // Inverse of the decoding: x 2, z 3 and k 1 with an mGridX of 5 give (15 + 2) * 100 + 1 =
        // 1701.
        return ((z * mGridX) + x) * MAX_GRID_OBJ + k;
    }

    int GetNodeIndex(Plane fieldObj) {
        // Searches only the plane's current cell, so a plane moved into another cell without
        // re-registering is not found.
        Point2D grid = GetGridXZ(fieldObj.transform.position);
        if (!IsInFieldBounds(grid))
            return -1;

        if (mpFieldGridPlanes[grid.x][grid.z].Count > 0) {
            for (int index = 0; index < mpFieldGridPlanes[grid.x][grid.z].Count; index++) {
                if (mpFieldGridPlanes[grid.x][grid.z][index] == fieldObj) {
                    return GetNodeIndex(grid.x, grid.z, index);
                }
            }
        }
        return -1;
    }

    bool IsInFieldBounds(Point2D pos) {
        return IsInFieldBounds(pos.x, pos.z);
    }

    bool IsInFieldBounds(int x, int z) {
        return 0 <= x && x < mGridX && 0 <= z && z < mGridZ;
    }

    public bool IsInFieldBounds(Vector3 pos) {
        // World-space test against the expanded, upward-stretched field bounds, not against the
        // grid.
        return mFieldBounds.Contains(pos);
    }

    public void RegisterPlane(Plane pl) {
        // Appends to the end of the cell list without sorting, and edges change only at the next
        // UpdateAllEdge.
        var grid = GetGridXZ(pl.transform.position);
        mpFieldGridPlanes[grid.x][grid.z].Add(pl);
    }

    public void UnRegisterPlane(Plane pl) {
        // Uses the current position, so the plane must still be in the cell it was registered in
        // to be removed.
        var grid = GetGridXZ(pl.transform.position);
        mpFieldGridPlanes[grid.x][grid.z].Remove(pl);
    }
}
