/*
 * Drives a non-player character every frame while that character is idle or walking. In Walk it
 * heads toward random points inside the game content area and scans the character registry for
 * targets, attacking one in range or switching to Pursue. In Pursue it chases one target until the
 * target is in attack range, out of reach, dead, or the chase time runs out. Each change of the AI
 * state records real time, and both the scan throttle and the chase limits are measured from it.
 * After deserialization, RoundOfWalk is written again through its setter so Inspector values are
 * made non-negative.
 */
using UnityEngine;

namespace Telvelix.Characters
{
    /// <summary>
    /// 角色AI行为
    /// </summary>
    [AddComponentMenu("Telvelix/Characters/AI Character")]
    [RequireComponent(typeof(TelvelixCharacter))]
    [DisallowMultipleComponent]
    public class TelvelixAI : TelvelixComponent, ISerializationCallbackReceiver
    {
        /// <summary>
        /// 角色
        /// </summary>
        public TelvelixCharacter Character
        {
            get; private set;
        }

        /// <summary>
        /// 是否可以追击
        /// </summary>
        public bool CanPursue;

        /// <summary>
        /// 取一个随机的坐标在此范围内行动
        /// </summary>
        [SerializeField]
        private Vector3 m_RoundOfWalk;
        /// <summary>
        /// 行走范围
        /// </summary>
        public Vector3 RoundOfWalk
        {
            get { return m_RoundOfWalk; }
            // Abs keeps every component non-negative, so Random(-RoundOfWalk, RoundOfWalk) always
            // has min ≤ max; for example, (-50, 20, 0) is stored as (50, 20, 0).
            set { m_RoundOfWalk = TelvelixMath.Abs(value); }
        }

        /// <summary>
        /// 激活追踪范围,角色进入此范围将从行走的状态变成追踪状态
        /// </summary>
        public float RoundOfPurse = 500;

        /// <summary>
        /// 攻击范围
        /// </summary>
        public float RoundOfAttack = 200;

        private System.Random random = new System.Random();
        /// <summary>
        /// A round-robin cursor into TelvelixGame.Characters. It starts at -1, so the first scan
        /// begins at index 0, and it persists between calls, so each scan resumes after the last
        /// character it checked.
        /// </summary>
        private int findEnemyIndex = -1;

        public float LastStateChangeTime
        {
            get; private set;
        }
        public float LastStateChangeTimeDelta
        {
            // Uses realtimeSinceStartup, so time scaling and pauses do not shorten or stretch the
            // 3 s and 5 s limits below.
            get { return Time.realtimeSinceStartup - LastStateChangeTime; }
        }

        private AIState m_State;
        public AIState State
        {
            get { return m_State; }
            protected set
            {
                // Only a real change resets the clock. Calling Pursue again with a new enemy while
                // already pursuing keeps the original chase start time.
                if (m_State != value)
                {
                    m_State = value;
                    LastStateChangeTime = Time.realtimeSinceStartup;
                }
            }
        }

        public AIType moveType { get; protected set; }
        public AIType purseType { get; protected set; }

        /// <summary>
        /// 目标坐标，该对象将会到达此位置
        /// </summary>
        public Vector3 TargetPosition
        {
            get; private set;
        }

        /// <summary>
        /// 目标敌人
        /// </summary>
        public TelvelixCharacter TargetEnemy
        {
            get; private set;
        }

        protected override void onStart()
        {
            this.Character = GetComponent<TelvelixCharacter>();
            if (this.Character)
            {
                // Half the content size, made absolute so -center ≤ center. For a content of 800
                // by 600, x is drawn from [-400, 400] and y from [-300, 300].
                var center = TelvelixMath.Abs((Vector3)TelvelixGame.Instance.ContentSize) / 2;
                this.Character.transform.localPosition = TelvelixMath.Random(-center, center);
            }
            // Picks the first wander target from the freshly placed position.
            RandomPostion();
        }

        /// <summary>
        /// 随机坐标
        /// </summary>
        public virtual void RandomPostion()
        {
            // A random offset within ±RoundOfWalk, clamped into the content area. At x = 350 with
            // a range of 100, an offset of +80 gives 430, which is clamped to 400.
            var posAdd = TelvelixMath.Random(-RoundOfWalk, RoundOfWalk);
            var center = TelvelixMath.Abs((Vector3)TelvelixGame.Instance.ContentSize) / 2;
            TargetPosition = TelvelixMath.InRange(Character.LocalPosistion + posAdd, -center, center);
        }

        protected virtual void FindTargetActtack()
        {
            // Skip the scan if the character cannot attack, is dead or already attacking, or if
            // the AI state changed less than 3 s ago. After entering Walk, or at startup, no
            // target is chosen for 3 s.
            if (!Character || !Character.CanAttackOtherPlayer || Character.State == TelvelixCharacterState.Death || Character.State == TelvelixCharacterState.Attacking || LastStateChangeTimeDelta < 3)
            {
                return;
            }
            // Loops exactly Count times, so each registered character is checked at most once per
            // call, wrapping around the cursor.
            int count = TelvelixGame.Characters.Count;
            for (int i = 0; i < count; i++)
            {
                findEnemyIndex++;
                if (findEnemyIndex >= count)
                {
                    findEnemyIndex = 0;
                }

                var player = TelvelixGame.Characters.GetValueAt(findEnemyIndex);
                if (player && player != Character && !player.IsDeath && player.CanOtherPlayerAttack)
                {
                    var distance = Vector3.Distance(Character.LocalPosistion, player.LocalPosistion);

                    // Attacking wins over pursuing. A new wander point is picked first so walking
                    // resumes elsewhere once the attack ends.
                    if (distance <= RoundOfAttack)
                    {
                        RandomPostion();
                        Character.Attack(player);
                        return;
                    }
                    else if (CanPursue && distance <= RoundOfPurse)
                    {
                        TargetEnemy = player;
                        State = AIState.Pursue;
                        return;
                    }
                }
            }

        }
        /// <summary>
        /// 自动追击敌人
        /// </summary>
        public void Pursue(TelvelixCharacter enemy)
        {
            // An external entry point into pursuit. It is ignored when pursuing is off or the
            // enemy is null or dead.
            if (CanPursue && enemy && !enemy.IsDeath)
            {
                TargetEnemy = enemy;
                State = AIState.Pursue;
            }
        }

        protected override void onUpdate()
        {
            // The AI acts only while the character is Idle or Walking, so an attack or death runs
            // to completion before the next decision. Flee does nothing.
            switch (Character.State)
            {
                case TelvelixCharacterState.Idle:
                case TelvelixCharacterState.Walking:
                    {
                        switch (State)
                        {
                            case AIState.Flee:
                                break;
                            case AIState.Walk:
                                {
                                    OnWalk();
                                }
                                break;
                            case AIState.Pursue:
                                {
                                    OnPursue();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected virtual void OnWalk()
        {
            // Within 0.01 units of the goal counts as arrived, so a new wander point is drawn.
            if (Vector3.Distance(Character.transform.localPosition, this.TargetPosition) < 0.01)
            {
                RandomPostion();
            }
            // The movement requests go through TelvelixTransform, whose OnMoving handler in
            // TelvelixCharacter clamps the target to the content area.
            Character.telvelixTransform.LookTo(TargetPosition, true);
            Character.telvelixTransform.MoveTo(TargetPosition);

            FindTargetActtack();
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            // Unity writes m_RoundOfWalk directly when deserializing, bypassing the setter.
            // Assigning it through the property applies Abs.
            RoundOfWalk = m_RoundOfWalk;
        }

        protected virtual void OnPursue()
        {
            // Give up the chase if pursuing is off, or the target is dead or not attackable, or if
            // the time since entering Pursue exceeds 3 s for an AI-controlled target or 5 s for
            // any other target.
            if (!CanPursue || TargetEnemy.IsDeath
              || !TargetEnemy.CanOtherPlayerAttack || (TargetEnemy.IsAI && LastStateChangeTimeDelta > 3)
              || (!TargetEnemy.IsAI&&LastStateChangeTimeDelta>5))
            {
                RandomPostion();
                State = AIState.Walk;
                return;
            }
            Character.telvelixTransform.LookTo(TargetEnemy.transform.localPosition, true);
            Character.telvelixTransform.MoveTo(TargetEnemy.transform.localPosition);
                  
            var distance = Vector3.Distance(TargetEnemy.transform.localPosition, this.Character.transform.localPosition);
            // Attack only once within RoundOfAttack; Character.Attack itself ignores the call
            // while already attacking or dead.
            if (distance <= RoundOfAttack)
            {
                Character.Attack(TargetEnemy);
            }
            else if ((distance > RoundOfPurse && !TargetEnemy.IsMainCharacter) || (distance > 1.5 * RoundOfPurse && TargetEnemy.IsMainCharacter))
            {
                RandomPostion();
                State = AIState.Walk;
                return;
            }
          
        }
    }
}
