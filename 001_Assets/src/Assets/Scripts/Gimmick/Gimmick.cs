/*
 * Base class for grid objects that rest on Planes. Init caches the facing as an XZ direction and,
 * for plane-landing gimmicks, raycasts down to register as the landed or embedded gimmick of the
 * Plane below. SetGrabed and SetUnGrabed must alternate: grabbing detaches from the current Plane,
 * removes the gimmick's own Plane from FieldManager, and remembers where it will land. Ungrabbing
 * places it there and re-detects its floor. The query methods take world directions and convert
 * them to the cached local frame before calling the overridable local versions.
 */
using UnityEngine;
using System.Collections;

public abstract class Gimmick : TransCacheBehaviour, IReceiveSwitchMessage
{
	public Material mpColorMaterial;
	// 床に落ちるかどうかの点判定の情報を保持
	protected Plane mpLandPlane;
	eDirection mDirection;
	bool mIsGrabed;		// Gimmickは片手で持てるのが一つ。同時にはMultiCubeも無理
	Plane mpWillLandPlane;		// 次にLandする予定の場所を保持しておく

    public virtual void Init()
    {
		if(IsPlaneLandGimmick())
		{
	        RefleshLandPlane();
		}

		// mDirection is set only here, so rotating the gimmick later does not change how world
		// directions map to local ones.
		mDirection = SoldanexVec.GetDirectionXZ(transform.forward);
	}

	public bool SetUnGrabed()
	{
		if (mIsGrabed) {
            // Expects the Plane given to SetGrabed. The gimmick starts one tile above it and falls
            // from there.
            transform.position = mpWillLandPlane.transform.position + new Vector3(0, Global.scTileSize, 0);	// ここから自由落下
			mpWillLandPlane = null;
			
			Plane myplane = GetComponent<Plane>();
			if (myplane != null) {
				FieldManager.gi().RegisterPlane(myplane);
			}
			RefleshLandPlane ();
			mIsGrabed = false;
			return true;
		}
		return false;
	}

	public bool SetGrabed(Plane willLandPlane)
	{
		if (!mIsGrabed) {
			// Only the landed registration is cleared here, not the embed one.
			if(mpLandPlane != null) {
				mpLandPlane.SetLandedGimmick(null);
				mpLandPlane = null;
			}

			
			Plane myplane = GetComponent<Plane>();
			if (myplane != null) {
				FieldManager.gi().UnRegisterPlane(myplane);
			}
			mIsGrabed = true;
			mpWillLandPlane = willLandPlane;
			return true;
		}
		return false;
	}

	void RefleshLandPlane()
	{
		// 床を判定し直す
		Plane newLandPlane = null;
		RaycastHit hitInfo;
		// The ray reaches only 0.6 tiles down and hits only the plane layer. If nothing is hit,
		// newLandPlane stays null and the old registration is cleared.
		if (Physics.Raycast(new Ray(transform.position, -Vector3.up), out hitInfo, Global.scTileSize * 0.6f, Global.GetPlaneLayerMask()))
		{
			newLandPlane = hitInfo.collider.transform.GetComponent<Plane>();
		}

		// Registrations change only when the floor differs, so an unchanged Plane is not reset.
		// Embed gimmicks use a separate slot from landed ones.
		if(newLandPlane != mpLandPlane) {
			if(IsEmbedGimmick()) {
				if(mpLandPlane != null) {
					mpLandPlane.SetEmbedGimmick(null);
				}
				if(newLandPlane != null) {
					newLandPlane.SetEmbedGimmick(this);
				}
			}
			else {
				if(mpLandPlane != null) {
					mpLandPlane.SetLandedGimmick(null);
				}
				if(newLandPlane != null) {
					newLandPlane.SetLandedGimmick(this);
				}
			}
			mpLandPlane = newLandPlane;
		}
	}

	//
	// プレイヤや移動体のキューブが取っていい動きをしているキューブか判定
	// 
	public bool IsCanWalkInOut(Vector3 dir,bool isToOut)
	{
		return IsCanWalkInOut(SoldanexVec.GetDirectionXZ(dir) ,isToOut);
	}


	//
	// プレイヤや移動体のキューブが取っていい動きをしているキューブか判定
	// 
	public bool IsCanWalkInOut(eDirection dir, bool isToOut)
	{
		return IsCanWalkInOutLocal(SoldanexVec.GetLocalDirectionXZ(dir, mDirection), isToOut);
	}

	protected virtual bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{
		return true;
	}
	


	protected virtual void Update()
	{
    }

	public virtual bool GetIsStatic()
	{
		// Takes the answer from the nearest Gimmick ancestor, which may itself defer upward. A
		// gimmick with no Gimmick ancestor counts as static.
		Transform control = transform.parent;
		for(; control != null; control = control.parent) {
			Gimmick gim = control.GetComponent<Gimmick>();
			if(gim) {
				return gim.GetIsStatic();
			}
		}
		return true;	// 協力なつながりは引き連れない
	}

	//
	// 君はGimmickからイベントメッセージを受け取るのか
	// 
	public virtual bool OnReceiveEventMessage(eEventMessage message)
	{
		return false;
	}
	

	//
	// 君はGimmickからイベントメッセージを受け取るのか
	// 
	public virtual bool CanReceiveEventMessage(eEventMessage message)
	{
		return false;
	}
	

	public bool SetAnimationPause(bool isPlay)
	{
		return false;
	}

	public virtual void OnLandedStay(GameObject landObject)
	{
	}

	public virtual bool IsCanLandWithHuman() {
		return false;	// 真上に人が落下することを許可するか
	}

	protected Coroutine WaitForSecond2(float sec)
	{
		return StartCoroutine(WaitForSecond(sec));
	}

	protected IEnumerator WaitForSecond(float sec)
	{
		// Counts down by the speed-scaled delta once per frame, so a larger game speed ends the
		// wait sooner. A sec of zero or less finishes at once.
		while(sec > 0f) {
			sec -= Global.gi().GetDeltaTimeWithSpeed();
			yield return new WaitForEndOfFrame();
		}
	}

	public virtual bool IsCanGrab() {
		return false;
	}

	public virtual bool OnPlayerWalkIn()
	{
		return false;
	}


	public virtual bool IsEmbedGimmick()
	{
		return false;
	}

	public virtual int GetMass()
	{
		return 1;
	}


	protected virtual bool IsPlaneLandGimmick()
	{
		return true;
	}


	// Playerから調べられるかどうか判定
	protected virtual bool IsCanCheckLocal(eDirection dir)
	{
		return false;
	}

	// Playerから調べられるかどうか判定
	public bool IsCanCheck(eDirection dir)
	{
		return IsCanCheckLocal(SoldanexVec.GetLocalDirectionXZ(dir, mDirection));
	}

	public virtual bool IsCanCheck()
	{
		return false;
	}

	// Playerから調べられるかどうか判定
	public virtual void OnCheck()
	{
	}

	public virtual bool IsMustLanded()
	{
		return true;
	}

	public virtual bool IsMustAxisRot()
	{
		return true;
	}

	public virtual bool IsMustGridPos()
	{
		return true;
	}

}
