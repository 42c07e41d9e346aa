/*
 * A gate gimmick that fires balls when it receives a ToggleSwitch message, and powers the goal
 * when a ball enters it from behind. Each shot is spawned from mShootObjectOrigin just in front of
 * the gate and tracked in mpShootBalls, which caps how many exist at once. A cooldown, counted
 * down in seconds by Update, spaces the shots. SetShootable can switch firing off regardless of
 * the cap. Both firing and a counted hit play the Rotate animation when an Animator was found
 * under the "model" child.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartGate : Gimmick
{
    public const float SHOOT_SPEED = 0.7f;

    /* otherwise set the number to a big value, shoot forever like a badass */
    public int mBallMax = 6;
    /// <summary>
    /// Cooldown measured in frames at the default frame rate; it is converted to seconds when a
    /// shot is fired.
    /// </summary>
    public int mInterval = 30;
    float mIntervalWait;

    public GameObject mShootObjectOrigin;
    public GameObject mGatePowerEffect;

    List<Ball> mpShootBalls;
    Animator mAnimator;

    /* boss has priority to disable shooting */
    bool mIsShootable;

    public bool mIsLandRequire = true;

    /**
     * @override Gimmick#Init()
     */
    public override void Init()
    {
        base.Init();

        mpShootBalls = new List<Ball>();
        Transform model = transform.Find("model");
        if (model)
        { mAnimator = model.GetComponent<Animator>(); }

        mIsShootable = true;
    }

    public void SetShootable(bool shootable)
    {
        mIsShootable = shootable;
    }

    /**
     * @override Gimmick#OnReceiveEventMessage()
     */
    public override bool OnReceiveEventMessage(eEventMessage message)
    {
        // All four conditions must hold; a rejected message returns false and spawns nothing.
        if (mIsShootable && message == eEventMessage.ToggleSwitch &&
            mpShootBalls.Count < mBallMax && mIntervalWait <= 0f)
		{
            // The shot spawns 0.3 tiles forward. OnTriggerEnter counts only balls behind the gate,
            // so the new ball is not counted by its own gate.
            GameObject newObject = (GameObject)Object.Instantiate(mShootObjectOrigin,
				transform.position + transform.forward * Global.scTileSize * 0.3f,
				transform.rotation);

			AbstractController cont = newObject.GetComponent<AbstractController>();
			if (cont)
			{
				cont.SetMoveVector(transform.forward * SHOOT_SPEED);
                Rotate();
			}

			Ball ball = newObject.GetComponent<Ball>();
            Goal goal = Goal.gi();
			if (goal)
			{
				TrailRenderer trail = ball.GetTrail();
			}
            mpShootBalls.Add(ball);

            // Dividing frames by the default frame rate gives seconds, which matches the
            // Time.deltaTime countdown in Update.
            mIntervalWait = mInterval / (float)Global.FRAMERATE_DEFAULT;

            AudioManager.gi().Play2DSE("Audio/SE/Game/hit29", 0.15f);
            return true;
		}

        return false;
    }

    /**
     * @override Gimmick#IsCanLandWithHuman()
     */
    public override bool IsCanLandWithHuman()
	{
		return true;
	}

    /**
     * @override Gimmick#IsCanWalkInOutLocal()
     * 床としても壁としても使える
     */
	protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{ return dir == eDirection.Forward || dir == eDirection.Back; }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag == "Chara")
        {
            Ball ball = col.GetComponent<Ball>();
            Vector3 hitOffset = col.transform.position - transform.position;

			/* ゲートに対して背中側から衝突 && プレイヤーではない */
            if (ball != null
                && Vector3.Dot(hitOffset, transform.forward) < 0f
                && col.GetComponent<PlayerController>() == null
                && !ball.IsIgnoreGoal())
            {
                /* Particle emission whether the shooting is success or not */
                EffectManager.gi().ShotCached(mGatePowerEffect,
                                              transform.position,
                                              Quaternion.identity);
                Rotate();

                TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Gate);

                /* Successed to shoot the ball */
                Goal.gi().AddGoalPower();
            }
		}
	}

    private void Rotate()
    {
        if (mAnimator)
        { mAnimator.SetTrigger("Rotate"); }
    }

    protected override void Update()
    {
        // Destroyed balls compare equal to null in Unity, so pruning them here makes the count
        // checked against mBallMax cover live balls only.
        mpShootBalls.RemoveAll((Ball x) => { return x == null; });
        if (mIntervalWait > 0f)
		{
			mIntervalWait -= Time.deltaTime;
		}
		base.Update();
    }

    public override bool IsMustLanded() {
        return mIsLandRequire;
    }
}
