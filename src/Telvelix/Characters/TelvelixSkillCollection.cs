/*
 * Keeps a character's skills in insertion order and hands out ready, active skills in round-robin
 * order, using a cursor that persists between calls. A peek remembers the skill it found, and the
 * next get returns that same skill while it is still ready, so peeking does not skip it. Skills
 * can also be looked up by Id.
 */
using System;
using UnityEngine;

namespace Telvelix.Characters
{
    /// <summary>
    /// 角色技能集合
    /// </summary>
    public class TelvelixSkillCollection : TelvelixCollection<TelvelixSkill>
    {

        public TelvelixSkillCollection(TelvelixCharacter character) : base(SortType.None, false)
        {
            this.Character = character;
        }

        /// <summary>
        /// 所属角色
        /// </summary>
        public TelvelixCharacter Character
        {
            get; private set;
        }

        private TelvelixSkill _tmpSkill;
        /// <summary>
        /// The cursor starts at -1 so the first scan begins at index 0.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// 预测下一个可释放的技能,如果待释放状态的技能一直未释放的话，那么将会一直返回该技能，所以尽量少使用Peek方法，除非你有足够的逻辑判断来驱动。
        /// </summary>
        public TelvelixSkill PeekSkillReady()
        {
            return _GetSkillReady(true);
        }
        /// <summary>
        /// 获取一个技能，如果角色当前无可用技能，那么返回null，否则将会按一定顺序返回一个可用技能
        /// </summary>
        /// <returns>技能，如果技能不存在，则返回null</returns>
        public TelvelixSkill GetSkillReady()
        {
            return _GetSkillReady(false);
        }

        protected TelvelixSkill _GetSkillReady(bool peek)
        {
            // A skill held by an earlier peek is returned first while it is still ready and
            // active. A peek keeps the hold; a get clears it.
            if (_tmpSkill && _tmpSkill.State == TelvelixSkillState.Ready && _tmpSkill.isActiveAndEnabled)
            {
                var temp = _tmpSkill;
                if (!peek) _tmpSkill = null;
                return temp;
            }
            else
            {
                _tmpSkill = null;
            }
            // Checks at most Count entries, starting after the last one returned. With skills A,
            // B, C, the cursor at A and B not ready, the result is C and the cursor stays at C.
            for (int i = 0; i < list.Count; i++)
            {
                currentIndex++;
                if (currentIndex >= list.Count)
                {
                    currentIndex = 0;
                }
                var sk = list[currentIndex];
                if (sk.State == TelvelixSkillState.Ready && sk.isActiveAndEnabled)
                {
                    if (peek)
                    {
                        _tmpSkill = sk;
                    }
                    return sk;
                }
            }
            return null;
        }

        public TelvelixSkill GetSkillById(int id)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var skill = list[i];
                // Returns the first match. Id is uint and id is int, so both are compared as long,
                // and a negative id never matches.
                if (skill.Id == id)
                {
                    return skill;
                }
            }
            return null;
        }
    }//End Class
}
