/*
 * Abstract base for a character's skill, found on the character's object or on a parent. A skill
 * starts in Ready; Attack moves it to Running and enables its collider, and onUpdate moves it from
 * Delay back to Ready after DelaySecond. The setter is protected, so derived classes handle every
 * other transition. Each state change measures the time spent in the old state and passes it to
 * the skill's own OnStateChange, then to the owning character, then to StateChange subscribers.
 * Targets are kept in a map keyed by character Id, and the clock UI shows the remaining time while
 * the skill runs.
 */
using System;
using System.Collections.Generic;
using Telvelix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Telvelix.Characters
{
    /// <summary>
    /// 技能对象
    /// </summary>
    [AddComponentMenu("Telvelix/Characters/Skill")]
    public abstract class TelvelixSkill : TelvelixComponent
    {
        /// <summary>
        /// 技能ID
        /// </summary>
        public uint Id;
        /// <summary>
        /// 技能名称
        /// </summary>
        public string Name;
        /// <summary>
        /// 技能冷却秒数
        /// </summary>
        public float DelaySecond;
        /// <summary>
        /// 是否群体技能
        /// </summary>
        public bool IsMultipleTargets;
        /// <summary>
        /// 所属角色
        /// </summary>
        public virtual TelvelixCharacter Character { get; private set; }

        /// <summary>
        /// 卡主显示
        /// </summary>
        public Text clockText;
        public TelvelixImage clockImage;
        /// <summary>
        /// time is elapsed seconds and totalTime the full length. With time 2.3 and totalTime 5,
        /// the text shows Math.Round(2.7) = "3" and the fill is 0.54. Math.Round rounds halves to
        /// even, so 2.5 shows "2". Outside Running, both widgets are hidden.
        /// </summary>
        public virtual void showClock(float time, float totalTime)
        {
            if (this.State == TelvelixSkillState.Running)
            {
                SetActive(clockImage, true);
                SetActive(clockText, true);
                if (clockText)
                {
                    clockText.text = Math.Round(totalTime - time, 0).ToString();
                }
                if (clockImage)
                {
                    // Switches to radial fill only when needed, then sets the fill to the fraction
                    // of time left.
                    if (clockImage.FillType != FillType.Radial)
                    {
                        clockImage.FillType = FillType.Radial;
                    }
                    clockImage.RadialFillAmount = 1 - (time / totalTime);
                }
            }
            else
            {
                SetActive(clockImage, false);
                SetActive(clockText, false);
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
        public float LastStateChangedDelta
        {
            get
            {
                return Time.realtimeSinceStartup - LastStateChangeTime;
            }
        }

        /// <summary>
        /// 技能状态
        /// </summary>
        private TelvelixSkillState m_State;
        public TelvelixSkillState State
        {
            get { return m_State; }
            protected set
            {
                if (m_State == value)
                {
                    return;
                }
                var oldState = m_State;
                m_State = value;
                // Read before the timestamp is overwritten, so delta is how long the skill stayed
                // in the old state.
                var delta = Time.realtimeSinceStartup - LastStateChangeTime;
                LastStateChangeTime = Time.realtimeSinceStartup;

                // The notification order is the skill's own hook, then the owning character, then
                // external listeners. Character must already be set by onStart.
                OnStateChange(oldState, m_State, delta);
                Character.onSkillStateChange(this, oldState, value, delta);

                foreach (OnTelvelixSkillStateChanged ss in _StateChange)
                {
                    ss.Invoke(this, oldState, m_State, delta);
                }
            }
        }
        /// <summary>
        /// 技能状态改变事件
        /// </summary>
        public event OnTelvelixSkillStateChanged StateChange
        {
            // The event is backed by _StateChange instead of a delegate field; the State setter
            // calls the stored handlers.
            add
            {
                _StateChange.Add(value);
            }
            remove
            {
                _StateChange.Remove(value);
            }
        }

        /// <summary>
        /// 技能状态改变
        /// </summary>
        /// <param name="deltaTime">转变状态持续时间</param>
        protected virtual void OnStateChange(TelvelixSkillState oldState, TelvelixSkillState newState, float deltaTime)
        {
        }
        /// <summary>
        /// 攻击技能目标（可能是角色、物体等）
        /// </summary>
        public TelvelixCharacter Enemy
        {
            get
            {
                //剔除死亡的敌人
                for (int i = 0; i < m_Enemies.Count; i++)
                {
                    // Reading Enemy mutates the map: dead entries before the first living one are
                    // removed, and the index is stepped back to account for the shift.
                    var e = m_Enemies.GetValueAt(i);
                    if (e.IsDeath)
                    {
                        m_Enemies.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        return e;
                    }
                }
                return null;
            }
            set
            {
                // Null or dead values are ignored. A single-target skill clears the map first,
                // while a multi-target skill adds alongside existing entries.
                if (value && !value.IsDeath)
                {
                    if (!IsMultipleTargets)
                    {
                        m_Enemies.Clear();
                    }
                    m_Enemies.Add(value.Id, value);
                }
            }
        }

        private readonly TelvelixList<OnTelvelixSkillStateChanged> _StateChange = new TelvelixList<OnTelvelixSkillStateChanged>(SortType.None, true, null, 4);
        private readonly TelvelixMap<int, TelvelixCharacter> m_Enemies = new TelvelixMap<int, TelvelixCharacter>(true, true, null);
        /// <summary>
        /// 攻击技能目标集合（可能是角色、物体等）
        /// </summary>
        public TelvelixMap<int, TelvelixCharacter> Enemies
        {
            get
            {
                return m_Enemies;
            }
        }

        protected override void onStart()
        {
            // Looks for the owner on this object first, then on parents.
            this.Character = GetComponent<TelvelixCharacter>();
            if (!this.Character)
            {
                this.Character = GetComponentInParent<TelvelixCharacter>();
            }
            // The collider starts disabled and is enabled by Attack, so hits register only once an
            // attack starts.
            if (collider2D)
            {
                collider2D.enabled = false;
            }
        }
        protected override void onUpdate()
        {
            // Only Delay does work here: once DelaySecond seconds have passed since entering
            // Delay, for example 1.5 s, the skill returns to Ready.
            switch (State)
            {
                case TelvelixSkillState.Block:
                    break;
                case TelvelixSkillState.Ready:
                    break;
                case TelvelixSkillState.Running:
                    break;
                case TelvelixSkillState.Delay:
                    {
                        if (this.LastStateChangedDelta >= DelaySecond)
                        {
                            State = TelvelixSkillState.Ready;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 攻击自动AI获取敌人
        /// </summary>
        public virtual bool Attack(params TelvelixCharacter[] targets)
        {
            // Returns false without side effects unless the skill is Ready.
            if (State != TelvelixSkillState.Ready)
                return false;

            // A null or empty target list keeps the previous Enemies. Otherwise they are replaced
            // by the living targets, which leaves the map empty if all are dead.
            if (targets != null && targets.Length > 0)
            {
                this.Enemies.Clear();
                foreach (var tag in targets)
                {
                    if (!tag.IsDeath)
                        this.Enemies.Add(tag.Id, tag);
                }
            }
            if (collider2D)
            {
                collider2D.enabled = true;
            }
            // Setting Running notifies the character with old state Ready, so the character's
            // state does not change.
            State = TelvelixSkillState.Running;
            return true;
        }

        /// <summary>
        /// Called by TelvelixCharacter.OnCollision2D when this running skill touches another
        /// character.
        /// </summary>
        public virtual void OnCollision2D(TelvelixCharacter player, Collision2DEventArgs collision)
        {

        }

        /// <summary>
        /// 取消攻击
        /// </summary>
        public virtual bool Cancel()
        {
            // The base implementation cancels nothing and returns false; TelvelixCharacter calls
            // it for every skill on death.
            return false;
        }

    }//end class
}
