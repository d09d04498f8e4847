namespace Telvelix.Characters
{
    /// <summary> Trạng thái nhân vật </summary>
    public enum TelvelixCharacterState { Idle, Walking, Attacking, Death }

    /// <summary> Trạng thái kỹ năng </summary>
    public enum TelvelixSkillState { Block, Ready, Running, Delay }

    /// <summary> Trạng thái AI; Walk là giá trị đầu tiên </summary>
    public enum AIState { Walk, Pursue, Flee }

    /// <summary> Kiểu di chuyển của AI </summary>
    public enum AIType { None }

    /// <summary> Sự kiện đổi trạng thái kỹ năng </summary>
    public delegate void OnTelvelixSkillStateChanged(TelvelixSkill skill, TelvelixSkillState oldState, TelvelixSkillState newState, float delta);
}
