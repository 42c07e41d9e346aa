/*
 * A Plane variant whose edges sit at different heights, and on which gimmicks cannot land; its
 * center is its own position and InitCacheField caches only the Top renderer.
 */
using UnityEngine;
public class Hill : Plane
{
    public override void Awake()
    {
    }

    public override float GetEdgeHeight(eDirection dir)
    {
        // dir is first turned into a side relative to mDirection; with position y 10, a Left
        // result gives 15, Right gives 5, any other side gives 10.
        var faceDiff = SoldanexVec.GetLocalDirectionXZ(dir, mDirection);
        switch (faceDiff)
        {
            case eDirection.Left:
                return transform.position.y + 5f;
            case eDirection.Right:
                return transform.position.y - 5f;
        }
        return transform.position.y;
        
    }

    public override bool InitCacheField()
    {
        mTopPreview = transform.Find("Top").GetComponent<Renderer>();
        mPlanes = null;
        return true;
    }


    public override Vector3 GetPlaneCenter()
    {
        return transform.position;
    }

    public override bool IsCanGimmickLand()
    {
        return false;
    }
}
