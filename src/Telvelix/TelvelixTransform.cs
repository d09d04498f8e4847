/*
 * Moves and rotates a GameObject one step per call toward a target, letting subscribers adjust or
 * cancel each step first. MoveTo and RotateTo swap a speed of 0 for the configured default, pass a
 * TransformEventArgs through OnMoving or OnRotating, then apply the returned target with a step of
 * speed times Time.deltaTime through TelvelixMath, so callers repeat them each frame. LookTo turns
 * the rotation object about z toward a point.
 */
using UnityEngine;
using UnityEngine.UI;
using UE = UnityEngine;
using UObject = UnityEngine.Object;
using SPObject = System.Object;

namespace Telvelix
{
/// <summary>
/// Carries one step's target and speed; the constructor is internal while both setters are public,
/// so handlers may change either value but other assemblies cannot create one.
/// </summary>
public class TransformEventArgs : System.EventArgs {
    internal TransformEventArgs(Vector3 target, float speed) {
        Target = target;
        Speed = speed;
    }

    public Vector3 Target {get; set;}
    public float   Speed  {get; set;}
}

[AddComponentMenu("Telvelix/Transform")]
[RequireComponent(typeof(RectTransform))]
[DefaultInspectorAttribute(true)]
public class TelvelixTransform : MonoBehaviour {
    /// <summary>
    /// A handler returns the args to apply, which may be the same object changed, a new one, or
    /// null to skip the step; with several subscribers only the last one's return value is used.
    /// </summary>
    public delegate TransformEventArgs TransformEventHandler(TelvelixTransform rt, TransformEventArgs args);

    RectTransform _rectTransform;
    public new
    RectTransform rectTransform { get { return TelvelixComponent.GetComponent<RectTransform>(gameObject, string.Empty, ref _rectTransform, true); } }

    #region Position

    [SerializeField][Tooltip("The object for movement. Default current object if not set")]
    GameObject m_MoveObject;

    [SerializeField][Tooltip("Number of pixel per second")]
    float m_MoveSpeed = 100;

    public GameObject MoveObject {
        get { return m_MoveObject ? m_MoveObject : gameObject; }
        set { if (m_MoveObject != value) m_MoveObject = value; }
    }

    public float MoveSpeed { get { return m_MoveSpeed; } set { m_MoveSpeed = value; } }

    public Vector3 MoveToPossition { get; private set; }

    public event TransformEventHandler OnMoving;

    /// <summary>
    /// The delta is added to the move object's current local position, so a delta of (10, 0, 0)
    /// from (5, 5, 0) targets (15, 5, 0) at the default speed.
    /// </summary>
    public void MoveBy(Vector3 delta) {
        MoveTo(delta + (MoveObject ? MoveObject.transform.localPosition : rectTransform.localPosition));
    }

    public void MoveTo(Vector3 target) {
        MoveTo(target, MoveSpeed);
    }

    public virtual void MoveTo(Vector3 target, float speed) {
        var arg = new TransformEventArgs(target, speed == 0 ? MoveSpeed : speed);

        var handle = OnMoving;
        if (handle != null)
            arg = handle(this, arg);
        
        // A null result from the handlers cancels the step and leaves MoveToPossition unchanged.
        if (arg != null) {
            // The step goes toward the target and speed the handlers left in arg.
            MoveToPossition = arg.Target;
            MoveObject.transform.localPosition = TelvelixMath.MoveTo(MoveObject.transform.localPosition, arg.Target, arg.Speed * Time.deltaTime);
        }
    }

    #endregion

    #region Rotation

    [SerializeField][Tooltip("The object for rotation. Default current object if not set")]
    [Space(10)]
    GameObject m_RotateObject;

    /// <summary>
    /// The angle translate from object oritation to right aixs
    /// </summary>
    [SerializeField][Tooltip("The init angle of rotation")]
    float m_RotateInitAngle = 90;

    [SerializeField][Range(0, 360)][Tooltip("Rotate by degrees per second in [0, 360]")]
    float m_RotateSpeed = 10;

    public GameObject RotateObject {
        get { return m_RotateObject ? m_RotateObject : gameObject; }
        set { if (m_RotateObject != value) m_RotateObject = value; }
    }

    public float RotateInitAngle { get { return m_RotateInitAngle; } set { m_RotateInitAngle = value; } }

    public float RotateSpeed { get { return m_RotateSpeed; } set { m_RotateSpeed = value; } }

    public event TransformEventHandler OnRotating;

    public void RotateTo(float xDeg, float yDeg, float zDeg) {
        RotateTo(xDeg, yDeg, zDeg, RotateSpeed);
    }

    public virtual void RotateTo(float xDeg, float yDeg, float zDeg, float speed) {
        var arg = new TransformEventArgs(new Vector3(xDeg, yDeg, zDeg), speed == 0 ? RotateSpeed : speed);

        var handle = OnRotating;
        if (handle != null)
            arg = handle(this, arg);

        if (arg != null) {
            // As with movement, the handlers' target angles and speed are applied.
            RotateObject.transform.localRotation = TelvelixMath.RotateTo(RotateObject.transform.localRotation, arg.Target.x, arg.Target.y, arg.Target.z, arg.Speed * Time.deltaTime);
        }
    }

    /// <summary>
    /// The angle is measured from this component's own position, not the rotation object's, less
    /// RotateInitAngle: with the default 90, a LookDeg of 90 gives a z target of 0. Without smooth
    /// the step is 0 and it returns true at once; with smooth it returns true only when a step
    /// leaves the euler angles unchanged.
    /// </summary>
    public virtual bool LookTo(Vector3 pos, bool smooth) {
        if (!RotateObject) RotateObject = gameObject;

        var angle = RotateObject.transform.localEulerAngles;
        var deg = TelvelixMath.LookDeg(transform.localPosition, pos) - RotateInitAngle;
        var speed = smooth ? RotateSpeed * Time.deltaTime : 0;
        RotateObject.transform.localRotation = TelvelixMath.RotateTo(RotateObject.transform.localRotation, 0, 0, deg, speed);

        return !smooth || angle == RotateObject.transform.localEulerAngles; // already looked to target position
    }

    #endregion
}

} // end of namespace Telvelix
