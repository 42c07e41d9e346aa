/*
 * Stage goal that the player fills with power before it can be entered. AddGoalPower raises the
 * power, capped at 2, and each Update drains it while the player is not in the Goal state. Above
 * 1, the looping sound and light-up particles run. The power drives the animator, the UI gauge and
 * the emission of three shared materials. When the player walks or lands on it with enough power,
 * Goal_IE raises the goal's Plane with the player and loads the next level.
 */
using UnityEngine;
using System.Collections;

public class Goal : Gimmick
{
	public GameObject mGoalPowerEffect;
	public GameObject mGoalInEffectOrigin;
	[SerializeField] private ParticleSystem mLightUpEffect;
	[SerializeField] private Animator mAnimator;
	[SerializeField] private AudioSource mAudio;
    
    public const float POWER_THRESHOLD = 1f;
    public const float POWER_MAX = 2f;
    public float mAddPower = 0.48f;
    public float mAddPowerDecreseTime = 30f;
	private float mGoalPower;
	private float mPowerAttenuateSpeed;
	
	public Material mpSharedCubeMat;
	public Material mpSharedCubeBottomMat;
	public Material mpSharedCurveMat;
	Color mEmiColor0;
	
	public static Goal instance;
	public static Goal gi()
	{
		return instance;
	}
	public override bool InitCacheField()
	{
		// Looks up the children "LightUp" and "model" by name. Both must exist or this throws.
		mLightUpEffect = transform.Find("LightUp").GetComponent<ParticleSystem>();
		mAnimator = transform.Find("model").GetComponent<Animator>();
		mAudio = GetComponent<AudioSource>();
		return true;
	}

	public override void Init()
	{
		// The last Goal to run Init becomes the one returned by gi().
		instance = this;
        // Power lost per Update, scaled so that a single mAddPower drains over
        // mAddPowerDecreseTime. The 0.01 floor keeps the division finite when the time is zero.
        mPowerAttenuateSpeed = mAddPower * Global.INV_FRAMERATE / Mathf.Max(mAddPowerDecreseTime, 0.01f);
		mEmiColor0 = GetCubeEmiColor0();
		base.Init();
	}

	protected override void Update()
	{
        // Debug
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.G))
        {
            if (MyInput.IsKeyShift())
            {
                mGoalPower = 0;
            }
            else
            {
                AddGoalPower();
            }
        }

        if (!PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Goal))
        {
            // Power is never negative after clamping, so draining and the sound and effect
            // switching stop once it reaches 0.
            if (mGoalPower > 0)
            {
                mGoalPower = Mathf.Clamp(mGoalPower - mPowerAttenuateSpeed, 0f, POWER_MAX);

                // 音の再生と停止
                if (mGoalPower > POWER_THRESHOLD)
                {
                    if (!mAudio.isPlaying)
                    {
                        mAudio.Play();
                    }
                    var emission = mLightUpEffect.emission;
                    emission.enabled = true;
                }
                else
                {
                    if (mAudio.isPlaying)
                    {
                        mAudio.Stop();
                    }
                    var emission = mLightUpEffect.emission;
                    emission.enabled = false;
                }
            }
        }
        else
        {
            //  最後のアニメーションは音を再生する
            if (!mAudio.isPlaying)
            {
                mAudio.Play();
            }
            var emission = mLightUpEffect.emission;
            emission.enabled = true;
        }
        mAnimator.SetFloat("GoalPower", mGoalPower);
        GameUIPanel.gi().SetGoalPower(mGoalPower);
		UpdateGoalPower(mGoalPower);
        base.Update();
	}

	protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{
		return true; // Goalに向かって、特定キューブが落ちることは許可する
	}

	public void AddGoalPower()
	{
		
		// From 0 with the default 0.48 and no draining: 0.48 and 0.96 take the middle branch, with
		// bloom 0.24 and 0.48. 0.96 + 0.48 = 1.44 crosses the threshold and takes this branch.
		// Later adds take the last branch.
		if (mGoalPower < POWER_THRESHOLD && mGoalPower + mAddPower >= POWER_THRESHOLD) {
			// It is enough!
			MainCamera.gi().StartBloom(1f, 0.4f);
            AudioManager.gi().Play2DSE("Audio/SE/Game/GoalPower1", 0.5f);
		}
		else if (mGoalPower + mAddPower < POWER_THRESHOLD) {
			MainCamera.gi().StartBloom((mGoalPower + mAddPower) * 0.5f, 0.2f);
            AudioManager.gi().Play2DSE("Audio/SE/Game/GoalPower0", 0.4f);
			mAnimator.SetTrigger("Rotate");
		} else {
			MainCamera.gi().StartBloom(0.5f, 0.2f);
			AudioManager.gi().Play2DSE("Audio/SE/Game/GoalPower0", 0.4f);
		}

		EffectCached eff = EffectManager.gi().ShotCached(mGoalPowerEffect, transform.position, transform.rotation);
		// Parenting the effect keeps it attached to the goal if the goal moves later.
		eff.transform.parent = transform;
		mGoalPower = Mathf.Min(mGoalPower + mAddPower, POWER_MAX);
	}

	bool IsCanGoal()
	{
		// Power must be strictly above 1, so exactly 1.0 is not enough. The player must also be
		// idle or walking.
		return (mGoalPower > POWER_THRESHOLD &&
				(PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Idle)||
		 PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Walking)));
	}

	public override bool OnPlayerWalkIn() {
		if(IsCanGoal())
		{
			// Goalゲット
			StartCoroutine(Goal_IE());
			return true;
		}
		return false;
	}
	public override void OnLandedStay(GameObject landObject) {
		if(IsCanGoal() && landObject.GetComponent<PlayerController>() != null)
		{
			// Goalゲット
			StartCoroutine(Goal_IE());
		}
	}
		
	IEnumerator Goal_IE()
	{
		// Exits without changes if the UI is not accepting control.
		if(!GameUIPanel.gi().IsControllable()) {
			yield break;
		}
		TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Goal);
		PlayerController.gi().TryReleaseGrabGimmick();
        PlayerController.gi().SetGoalState();
        // Playerを足場にめり込ませる
        PlayerController.gi().transform.position = PlayerController.GetPlaneLandedPosition(mpLandPlane);
		transform.parent = mpLandPlane.transform;
		ShutterUIPanel.gi().SetAllActive(false);
		GameUIPanel.gi().StartDemoMode();
		
		EffectManager.gi().Shot(mGoalInEffectOrigin, transform.position, Quaternion.identity);
		
		PlayerController.gi().transform.parent = mpLandPlane.transform;
		
		// Whatever gimmick is landed on the same Plane is reparented too, so it rises with the
		// player.
		Gimmick landed = mpLandPlane.GetLandedGimmick();
		if(landed != null) {
			// Playerと共に上昇する
			landed.transform.parent = mpLandPlane.transform;
		}
		
		Vector3 targetPos = mpLandPlane.transform.position + new Vector3(0f, 300f, 0f);
		float spd = 0f;
		int count = 0;
		yield return WaitForSecond2(1f);
		// Speed grows by 0.1 per frame and caps at 3 by frame 30. The Plane moves toward the point
		// 300 units above where it started. This loop never exits, so it runs until the level load
		// replaces the scene.
		for(;;)
		{
            if (count == 0)
            {
                MainCamera.gi().Quake(30, 3f, 0);
                AudioManager.gi().Play3DSE("Audio/SE/Game/gun19", transform.position, 0.1f);
            }
			count++;
			spd = Mathf.Min(spd + 0.1f,3f);

			Vector3 rel = targetPos - mpLandPlane.transform.position;
			if(rel.sqrMagnitude > Mathf.Epsilon) {
				mpLandPlane.transform.position += rel.normalized * spd;
			}

			if(count == 60)
			{
				// The stage name is read before LoadNextLevel, so the clear is recorded for the
				// stage being left.
				string stage_name = Global.gi().GetStageName();
				StageManager.gi().LoadNextLevel();	// これで終わり。
				Global.gi().saveData.ClearLevel(stage_name);
			}
			yield return new WaitForEndOfFrame();
		}
	}


	public override bool IsEmbedGimmick()
	{
		return true;
	}

	void OnApplicationQuit()
	{
		ResetGoalPowerEffect();
	}
	void OnDestroy()
	{
		ResetGoalPowerEffect();
	}

	void ResetGoalPowerEffect()
	{
		// These are shared materials, so the glow applies to every renderer using them. They are
		// reset to black when the goal goes away.
		mpSharedCubeBottomMat.SetColor("_EmissionColor", Color.black);
		mpSharedCurveMat.SetColor("_EmissionColor", Color.black);
		mpSharedCubeMat.SetColor("_EmissionColor", Color.black);
	}

	public static Color GetCubeEmiColor0()
	{
		// The stage skin picks the base emission color, with a fallback for every other skin.
		switch(StageManager.gi().GetStageSkin())
		{
		case eStageSkin.eSecond:
			return SoldanexColor.GetFromHex24(0x19FF10);
		case eStageSkin.eThird:
			return SoldanexColor.GetFromHex24(0xF8FF8A);
		default:
			return SoldanexColor.GetFromHex24(0xFFFFFF);
		}
	}

	void UpdateGoalPower(float goalPower)
	{

        // At or below the threshold the glow rises with power but caps at 0.4, so 0.2 gives 0.2
        // and 0.96 gives 0.4. Above the threshold it jumps to 0.8.
        float colorPower = goalPower > POWER_THRESHOLD ? 0.8f : Mathf.Clamp(goalPower/ POWER_THRESHOLD, 0f, 0.4f);
        float sinRad = MathUtil.CalcPhaseRad(Time.frameCount + 49, 2);
        // The sine factor pulses between 0.4 and 1.0 times the base color.
        Color colorEmi = mEmiColor0 * colorPower * (0.7f + 0.3f * (Mathf.Sin(sinRad))); //1f以上はさほど明るさ変わらず
        mpSharedCubeBottomMat.SetColor("_EmissionColor", colorEmi);
        mpSharedCurveMat.SetColor("_EmissionColor", colorEmi);
        mpSharedCubeMat.SetColor("_EmissionColor", colorEmi);
    }
}
