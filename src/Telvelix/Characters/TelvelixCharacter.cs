/*
 * Abstract base for characters. It holds Range stats, a state machine whose setter runs hooks for
 * death, idle and walking, and an entry in TelvelixGame.Characters keyed by Id. Its skills are
 * gathered lazily from this object and its children. Attack requests pick a ready skill and target
 * the first living character given. The skill then reports state changes back through
 * onSkillStateChange, which returns the character to Walking once the skill stops running.
 * Movement and rotation requests pass through handlers that clamp to the content area and hold AI
 * characters still while they attack. Collisions with other characters' running skills apply a
 * knockback that decays each frame. Death deactivates the object, and a coroutine on the game
 * instance revives it after deathDelaySecond.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telvelix.Characters
{
    /// <summary>
    /// 角色对象
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(TelvelixTransform))]
    public abstract class TelvelixCharacter: TelvelixGameObject
    {
        /// <summary>
        /// Assigned in onStart and used as this character's key in TelvelixGame.Characters and in
        /// skill enemy maps.
        /// </summary>
        public int Id;
        /// <summary>
        /// 等级
        /// </summary>
        public Range Level;
        /// <summary>
        /// 拥有的金币
        /// </summary>
        public Range Gold;
        /// <summary>
        /// 拥有的宝石
        /// </summary>
        public Range Gem;
        /// <summary>
        /// 经验值
        /// </summary>
        public Range Exp;
        /// <summary>
        /// 生命值
        /// </summary>
        public Range Heart;
        /// <summary>
        /// 攻击力
        /// </summary>
        public Range Damage;
        /// <summary>
        /// 防御力
        /// </summary>
        public Range Defense;
        /// <summary>
        /// 命中
        /// </summary>
        public Range Accuracy;
        /// <summary>
        /// 闪避
        /// </summary>
        public Range Dodge;
        /// <summary>
        /// 攻击吸怪
        /// </summary>
        public Range AbsorptionDamage;
        /// <summary>
        /// 反怪
        /// </summary>
        public Range FeedBackDamage;


        public virtual string PlayerName { get; set; }

        private TelvelixCharacterState m_State;
        /// <summary>
        /// 技能
        /// </summary>
        private TelvelixSkillCollection m_Skills;
        /// <summary>
        /// The base move speed; the SkillSpeed setter pushes it to every skill's transform.
        /// </summary>
        [SerializeField]
        private float m_SkillSpeed = 100;
        /// <summary>
        /// Seconds of real time between death and revival, since the wait uses
        /// WaitForSecondsRealtime.
        /// </summary>
        public int deathDelaySecond = 5;

        //--------AI属性---------------------
        private TelvelixAI m_AI;
        [Space(5)]
        private bool m_CanAttackOtherPlayer = true;
        private bool m_CanOtherPlayerAttack = true;

        /// <summary>
        /// The knockback still to be applied. It is written scaled through CollisionDelta and
        /// written raw when it decays in OnUpdateCollision.
        /// </summary>
        private Vector3 m_CollisionDelta;

        /// <summary>
        /// 技能基本速度
        /// </summary>
        public float SkillSpeed
        {
            get
            {
                return m_SkillSpeed;
            }
            set
            {
                // Propagates only on an actual change. Reading Skills here builds the collection
                // if it does not exist yet.
                if (m_SkillSpeed != value)
                {
                    m_SkillSpeed = value;
                    for (int i = 0; i < Skills.Count; i++)
                    {
                        Skills[i].telvelixTransform.MoveSpeed = value;
                    }
                }
            }
        }

        /// <summary>
        /// 最后一次状态变化时刻
        /// </summary>
        public float LastStateChangeTime
        {
            get;
            private set;
        }
        public float LastStateChangeTimeDelta
        {
            get { return Time.realtimeSinceStartup - LastStateChangeTime; }
        }
        /// <summary>
        /// 当前角色状态
        /// </summary>
        public TelvelixCharacterState State
        {
            get
            {
                return m_State;
            }
            set
            {
                // Assigning the current state again does nothing, so hooks and the timestamp do
                // not rerun.
                if (m_State != value)
                {
                    m_State = value;
                    LastStateChangeTime = Time.realtimeSinceStartup;
                    switch (value)
                    {
                        case TelvelixCharacterState.Attacking:
                            break;
                        case TelvelixCharacterState.Death:
                            {
                                // Skills are cancelled before onDeath deactivates the object.
                                for (int i = 0; i < Skills.Count; i++)
                                {
                                    Skills[i].Cancel();
                                }
                                onDeath();
                            }
                            break;
                        case TelvelixCharacterState.Idle:
                            onIdle();
                            break;
                        case TelvelixCharacterState.Walking:
                            onWalk();
                            break;
                        default:
                            break;
                    }
                }
            }
        }//end propertyState

        /// <summary>
        /// 是否死亡
        /// </summary>
        public virtual bool IsDeath
        {
            get
            {
                // Death is read from Heart alone: a Heart value of zero or below counts as dead,
                // whatever State holds.
                return (Heart.Value <= 0);
            }
        }
        /// <summary>
        /// 是否是主角（一个游戏中只有一个主角）属性
        /// </summary>
        public bool IsMainCharacter
        {
            // False when there is no game instance.
            get { return TelvelixGame.Instance && TelvelixGame.Instance.MainCharacter == this; }
            // Assigning false is ignored. Assigning true replaces whichever character was main
            // before.
            set { if (TelvelixGame.Instance && value) { TelvelixGame.Instance.MainCharacter = this; } }
        }

        /// <summary>
        /// 上一次技能
        /// </summary>
        public virtual TelvelixSkill TargetSkill
        {
            // Written by onAttack and onSkillStateChange. It is reused for the next attack while
            // it is still Ready.
            get; protected set;
        }

        /// <summary>
        /// 是否可以攻击其他角色(自动AI)
        /// </summary>
        public virtual bool CanAttackOtherPlayer
        {
            get { return m_CanAttackOtherPlayer; }
            set { m_CanAttackOtherPlayer = value; }
        }

        /// <summary>
        /// 是否可以被其他角色攻击(自动AI)
        /// </summary>
        public virtual bool CanOtherPlayerAttack
        {
            get { return m_CanOtherPlayerAttack; }
            set { m_CanOtherPlayerAttack = value; }
        }
        /// <summary>
        /// 角色技能集合
        /// </summary>
        public TelvelixSkillCollection Skills
        {
            get
            {
                // Built on first access: first the skills on this object, then those on children,
                // including inactive ones. GetComponentsInChildren also returns this object's own
                // components, so the gameObject check prevents adding them twice. This order is
                // the round-robin order used by GetSkillReady.
                if (m_Skills == null)
                {
                    m_Skills = new TelvelixSkillCollection(this);
                    var sks = GetComponents<TelvelixSkill>();
                    foreach (var sk in sks)
                    {
                        Skills.Add(sk);
                    }
                    sks = GetComponentsInChildren<TelvelixSkill>(true);
                    foreach (var sk in sks)
                    {
                        if (sk.gameObject != gameObject) Skills.Add(sk);
                    }
                }
                return m_Skills;
            }
        }

        /// <summary>
        /// 角色AI
        /// </summary>
        public TelvelixAI AI
        {
            get { return this.GetComponent<TelvelixAI>(ref m_AI, true); }
        }
        /// <summary>
        /// AI是否可用
        /// </summary>
        public bool IsAI
        {
            get
            {
                // AI counts only when the component exists and is active and enabled; a destroyed
                // component also tests false through Unity's bool conversion.
                return AI && AI.isActiveAndEnabled;
            }
        }

        /// <summary>
        /// 攻击
        /// </summary>
        public void Attack()
        {
            // Every Attack overload ends in Attack(skill, players), with null meaning "choose a
            // skill" and/or "no specific target".
            Attack(null, null);
        }

        /// <summary>
        /// 攻击
        /// </summary>
        /// <param name="player">攻击目标,null则为敌我中心点攻击</param>
        public void Attack(TelvelixCharacter player)
        {
            Attack(null, player);
        }
        /// <summary>
        /// 攻击
        /// </summary>
        /// <param name="players">攻击目标,null则为敌我中心点攻击</param>
        public void Attack(TelvelixCharacter[] players)
        {
            Attack(null, players);
        }

        /// <summary>
        /// An unknown id yields a null skill, which makes onAttack fall back to its default choice.
        /// </summary>
        public void Attack(int skillId)
        {
            var skill = this.Skills.GetSkillById(skillId);
            Attack(skill, null);
        }
        public void Attack(int skillId, params TelvelixCharacter[] players)
        {
            var skill = this.Skills.GetSkillById(skillId);
            Attack(skill, players);
        }

        /// <summary>
        /// 攻击
        /// </summary>
        /// <param name="skill">攻击的技能,部位null则为默认技能</param>
        /// <param name="players">攻击目标,null则为敌我中心点攻击</param>
        public void Attack(TelvelixSkill skill, params TelvelixCharacter[] players)
        {
            // No new attack starts while attacking or dead.
            if (State == TelvelixCharacterState.Attacking || State == TelvelixCharacterState.Death)
            {
                return;
            }
            onAttack(skill, players);
        }

        protected virtual void onAttack(TelvelixSkill skill, params TelvelixCharacter[] players)
        {
            if (!skill)
            {
                // Reuses the last skill if it is still Ready; otherwise the collection's next
                // ready skill in round-robin order.
                skill = (TargetSkill && TargetSkill.State == TelvelixSkillState.Ready) ? TargetSkill : Skills.GetSkillReady();
            }

            if (skill && skill.State == TelvelixSkillState.Ready)
            {
                TargetSkill = skill;
                // Only the first living target is attacked: the character faces it, enters
                // Attacking, and the skill is aimed at it. If the array is null or all targets are
                // dead, the skill attacks with no target.
                if (players != null)
                {
                    foreach (var p in players)
                    {
                        if (!p.IsDeath) //播放动作
                        {
                            telvelixTransform.LookTo(p.LocalPosistion, false);
                            // State becomes Attacking before the skill turns Running. The skill's
                            // Ready-to-Running notification therefore leaves the character state
                            // untouched.
                            State = TelvelixCharacterState.Attacking;
                            TargetSkill.Attack(p);
                            return;
                        }
                    }
                }
                State = TelvelixCharacterState.Attacking;
                TargetSkill.Attack();
            }
        }

        public virtual void onSkillStateChange(TelvelixSkill skill, TelvelixSkillState oldState, TelvelixSkillState newState, float deltaTime)
        {
            // Any transition out of Running ends the attack: the character returns to Walking
            // (even the main character) and the next ready skill is preselected.
            if (oldState == TelvelixSkillState.Running)
            {
                State = TelvelixCharacterState.Walking;
                TargetSkill = Skills.GetSkillReady();
            }
        }


        protected virtual IEnumerator OnAliveCoroutine()
        {
            yield return new WaitForSecondsRealtime(deathDelaySecond);
            // The state is set before reactivation, so onIdle or onWalk runs first and then
            // onAlive. The main character revives as Idle, others as Walking.
            State = IsMainCharacter ? TelvelixCharacterState.Idle : TelvelixCharacterState.Walking;
            gameObject.SetActive(true);
            onAlive();
        }

        protected override void onDestroy()
        {
            // Removing the Id lets later Ids be reused only past the highest remaining key.
            TelvelixGame.Characters.Remove(Id);
            base.onDestroy();
        }

        protected override void onStart()
        {
            base.onStart();
            // Id is one past the largest Id in the registry (its keys are sorted), so the first
            // character gets 0 and a removed character's place never gives a living one's Id.
            Id = TelvelixGame.Characters.GetKeyAt(TelvelixGame.Characters.Count - 1, -1) + 1;
            // Both handlers return null instead of the arguments while an AI character is
            // attacking.
            telvelixTransform.OnMoving += OnMoving;
            telvelixTransform.OnRotating += OnRotating;
            // Registered only after the Id is computed from the current largest key.
            TelvelixGame.Characters.Add(Id, this);
        }

        protected override void onUpdate()
        {
            OnUpdateCollision();
        }

        protected virtual void onDeath()
        {
            gameObject.SetActive(false);
            if (TelvelixGame.Instance)
            {
                // The coroutine runs on the game instance because this object was just
                // deactivated, and Unity cannot run coroutines on an inactive GameObject.
                TelvelixGame.Instance.StartCoroutine(OnAliveCoroutine());
            }
        }
        protected virtual void onIdle()
        {
        }

        protected virtual void onWalk()
        {
        }

        protected virtual void onAlive()
        {

        }

        protected virtual TransformEventArgs OnMoving(TelvelixTransform rt, TransformEventArgs args)
        {
            if (State == TelvelixCharacterState.Attacking && IsAI)
            {
                return null;
            }
            // Clamps the move target into the content area. With a content of 800 by 600, a target
            // of (900, 0) becomes (400, 0).
            var halfContent = (Vector3)(TelvelixGame.Instance.ContentSize / 2);
            args.Target = TelvelixMath.InRange(args.Target, -halfContent, halfContent);
            return args;
        }

        protected virtual TransformEventArgs OnRotating(TelvelixTransform rt, TransformEventArgs args)
        {
            if (State == TelvelixCharacterState.Attacking && IsAI)
            {
                return null;
            }
            return args;
        }

        protected override void OnCollision2D(Collision2DEventArgs collision)
        {
            // Only the entering contact matters; stay and exit events are ignored.
            if (collision.State != TelvelixColliderState.Enter)
            {
                return;
            }
            var telvelixComp = collision.gameObject.GetComponent<TelvelixComponent>();
            var skill = telvelixComp as TelvelixSkill;
            // Reacts only to another character's skill that is currently Running. The skill
            // handles the hit, then this character is pushed away from the attacker's position.
            if (skill && skill.State == TelvelixSkillState.Running && skill.Character != this)
            {
                skill.OnCollision2D(this, collision);
                CollisionDelta = LocalPosistion - skill.Character.LocalPosistion;
            }
        }

        public Vector3 CollisionDelta
        {
            get { return m_CollisionDelta; }
            // Stores only the direction, scaled to a length of 10 × collisionWeight; with the
            // default weight of 10 that is 100. A zero vector stays zero.
            set { m_CollisionDelta = 10f * value.normalized * collisionWeight; }
        }
        public float collisionWeight = 10;
        protected virtual void OnUpdateCollision()
        {
            if (collisionWeight > 0 && CollisionDelta != Vector3.zero)
            {
                // Each frame moves by delta × weight × deltaTime. With a length of 100, weight 10
                // and a 0.02 s frame, that is 20 units, leaving 80. Once a step is 0.1 or less,
                // the knockback is cleared.
                var deltaAdd = CollisionDelta * collisionWeight * Time.deltaTime;
                if (deltaAdd.magnitude > 0.1f)
                {
                    if (IsMainCharacter)
                    {
                        // For the main character, the content is shifted by the opposite amount,
                        // offsetting its own move.
                        TelvelixGame.Instance.Content.transform.localPosition -= deltaAdd;
                    }
                    LocalPosistion += deltaAdd;
                    var delta = CollisionDelta - deltaAdd;
                    // Any component that the step overshot, so its sign flipped, is zeroed instead
                    // of bouncing back.
                    if (delta.x * CollisionDelta.x < 0)
                        delta.x = 0;
                    if (delta.y * CollisionDelta.y < 0)
                        delta.y = 0;
                    if (delta.z * CollisionDelta.z < 0)
                        delta.z = 0;
                    m_CollisionDelta = delta;
                }
                else
                    m_CollisionDelta = Vector3.zero;
            }
        }

        public bool IsCollisionStay { get; protected set; }
    }//End Class
}
