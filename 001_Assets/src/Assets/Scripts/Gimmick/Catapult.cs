/*
 * Launches a character ball that comes down onto the catapult. OnTriggerEnter calls Shoot when a
 * "Chara" collider moves against the catapult's up axis. Shoot finds enabled Ball components
 * within 0.1 units of the center, lifts them above the catapult, and gives them a parabolic
 * starting velocity toward a tile-based target.
 */
using UnityEngine;

public class Catapult : Gimmick {
	const float cShootShiftY = 5f;
	public int mTargetY = 4;
	public int mTargetZ = 2;
	public int mTargetYBuff = 1;

	public override void Init()
	{
		base.Init();
	}

	// Gimmickからのイベント受信
	public override bool OnReceiveEventMessage(eEventMessage message)
	{
		return false;
	}

	protected override bool IsCanWalkInOutLocal(eDirection dir,bool isToOut)
	{
		// The direction arrives already converted to the catapult's local frame, so only its local
		// forward side blocks walking.
		return (dir != eDirection.Forward);
	}

	public override bool IsCanLandWithHuman() {
		return true;
	}

    private void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag == "Chara")
        {
            Vector3 colVelocity = col.GetComponent<AbstractController>().GetMoveVector();
            // A negative dot product means the character is moving down relative to the catapult.
            if(Vector3.Dot(transform.up, colVelocity ) < 0)
            {
                Shoot();
            }
        }
    }

    protected override void Update()
	{
		base.Update();
    }


    void Shoot()
    {
        Collider[] col = Physics.OverlapSphere(transform.position, 0.1f);
		bool hasBall = false;
		bool isShoot = false;
		foreach(Collider c in col)
        {
			if(c.tag == "Chara")
			{
				
				Ball ball = c.GetComponent<Ball>();
				if(ball && ball.enabled)
				{
					isShoot = true;
		            ball.transform.position = transform.position + (Vector3.up* cShootShiftY);
			        // With the defaults, the target sits 3.5 tiles up and 2 tiles ahead, with 1.5
			        // tiles of extra height. Gravity is scaled by the fixed step squared to match
			        // the per-step velocity.
			        Vector3 v0 = SoldanexVec.GetParabollicShootV0(transform.forward, transform.up, Global.scTileSize * (mTargetY - 0.5f), Global.scTileSize * mTargetZ, Global.scTileSize * (mTargetYBuff + 0.5f), Ball.GRAVITY * Time.fixedDeltaTime * Time.fixedDeltaTime);
		            ball.SetNoCollisionWait(6);
			        ball.SetMoveVector(v0);
                    AudioManager.gi().Play2DSE("Audio/SE/Game/hit29", 0.15f);
				}
						if (ball && ball.enabled == false)
						{
							hasBall = true;
						}
			}
        }

        // The animation plays if any ball was shot, or if no disabled ball was found among the
        // hits.
        if(isShoot || !hasBall)
        {
            transform.Find("model").GetComponent<Animator>().SetTrigger("Shoot");
        }
    }


}
