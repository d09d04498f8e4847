namespace Telvelix.Animations
{
    /// <summary> Cách chạy một nhóm animation </summary>
    public enum BatchType { Batch, Sequence, Single }
}
