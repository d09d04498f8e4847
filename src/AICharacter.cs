using UnityEngine;
using Telvelix.Characters;


public class AICharacter : TelvelixAI
{
	public Character Character{
		get{
			return base.Character as Character;
		}
	}
	/// <summary>
	/// Shared by all AI characters: index is main character level minus 1, value is how many may
	/// chase at once.
	/// </summary>
	private static int[] MAX_MAIN_COUNT ;
	/// <summary>
	/// Shared count of AI currently chasing the main character, raised on pursue and lowered when
	/// the chase ends, however it ends.
	/// </summary>
	static int purseMainCount=0;
	/// <summary>
	/// Whether this AI is counted in purseMainCount.
	/// </summary>
	bool purseMain;
	protected override void onStart ()
	{
		base.onStart ();
		RoundOfWalk = new Vector3(400,400,0);
		RoundOfAttack = 100;
		RoundOfPurse = 400;
		CanPursue = true;
	}

	protected override void onUpdate ()
	{
		checkMain ();
		base.onUpdate ();
	}

	void checkMain(){
		if(MAX_MAIN_COUNT==null){
			MAX_MAIN_COUNT = new int[5];
			MAX_MAIN_COUNT [0] = 2;
			MAX_MAIN_COUNT [1] = 2;
			MAX_MAIN_COUNT [2] = 2;
			MAX_MAIN_COUNT [3] = 3;
			MAX_MAIN_COUNT [4] = 3;
		}
		Character mc = Game.Instance ? Game.Instance.MainCharacter : null;
		// Keeps this AI's slot in step with its chase on the main character, whichever way the chase
		// started or ended (given up, another target, knocked out).
		bool pursing = mc && State == AIState.Pursue && TargetEnemy == mc && !Character.IsDeath;
		if (pursing != purseMain) {
			purseMain = pursing;
			purseMainCount += pursing ? 1 : -1;
		}
		// Any of these skips the check this frame, including cooldowns under one second and the
		// chase limit for the main character's level.
		if (mc == null 
		    || mc.IsDeath || mc.CanOtherPlayerAttack == false || mc == Character || mc.LastOtherAttackTimeDelta < 1
		    || Character == null
		    || Character.CanAttackOtherPlayer == false
		    || Character.State == TelvelixCharacterState.Death 
		    || Character.State == TelvelixCharacterState.Attacking
		    || LastStateChangeTimeDelta < 1
		    || Character.LastAttackTimeDelta < 1
		    || purseMainCount >= MAX_MAIN_COUNT[(int)mc.Level-1]
		   ) {
			return;
		}
		// A chase on the main character longer than 5 seconds is dropped, freeing a slot for
		// another enemy.
		if(State == AIState.Pursue && TargetEnemy == mc && LastStateChangeTimeDelta>5){
			RandomPostion ();
			State = AIState.Walk;
			purseMain = false;
			purseMainCount--;
			return;
		}
		float dis = Vector3.Distance (Character.LocalPosistion, mc.LocalPosistion);
		// Inside attack range it attacks; attack range is checked before chase range.
		if (dis <= RoundOfAttack) {
			RandomPostion ();
			Character.Attack (mc); 
		} else if (CanPursue && dis <= RoundOfPurse && !purseMain) {
			Pursue (mc);
			purseMain = true;
			purseMainCount++;
		} 
	}

	/// <summary>
	/// checkMain runs first so the main character is preferred over other targets.
	/// </summary>
	protected override void FindTargetActtack ()
	{
		checkMain ();
		if (Character.LastAttackTimeDelta < 1)
			return;
		base.FindTargetActtack ();
	}

}
