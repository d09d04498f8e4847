/*
 * Places a RectTransform inside a reference rect, AccordingObject's RectTransform when set and
 * otherwise the parent's, by one of nine alignments plus a margin. Setters and transform callbacks
 * raise hasChanged, and onUpdate recomputes localPosition from both rects' sizes and pivots.
 */
using System;
using UnityEngine;
using UE = UnityEngine;
using UObject = UnityEngine.Object;
using SPObject = System.Object;
using UnityEngine.UI;

namespace Telvelix.UI
{
[ExecuteInEditMode]
[DisallowMultipleComponent]
[AddComponentMenu("Telvelix/UI/Layout Alignment")]
[RequireComponent(typeof(RectTransform))]
public class LayoutAlignment : TelvelixComponent {
    public override UpdateMode UpdateMode { get { return Telvelix.UpdateMode.UpdateFrameIfChange; } }

    public GameObject AccordingObject;

    [SerializeField]
    Telvelix.TelvelixAlignment m_Alignment;

    [SerializeField]
    Vector2 m_Margin;

    public Telvelix.TelvelixAlignment Alignment { get { return m_Alignment; } set { if (m_Alignment != value) { m_Alignment = value; hasChanged = true; } } }
    public Vector2 Margin { get { return m_Margin; } set { if (m_Margin != value) { m_Margin = value; hasChanged = true; } } }
    /// <summary>
    /// Reads and writes the same field as Alignment.
    /// </summary>
    public Telvelix.TelvelixAlignment ChildAlignment { get { return m_Alignment; } set { if (m_Alignment != value) { m_Alignment = value; hasChanged = true; } } }

    [SerializeField]
    SizeMode m_ControlWidth;

    [SerializeField]
    float m_Width;

    [SerializeField]
    SizeMode m_ControlHeight;

    [SerializeField]
    float m_Height;

    public SizeMode ControlChildWidth { get { return m_ControlWidth; } set { if (m_ControlWidth != value) { m_ControlWidth = value; hasChanged = true; } } }
    public SizeMode ControlChildHeight { get { return m_ControlHeight; } set { if (m_ControlHeight != value) { m_ControlHeight = value; hasChanged = true; } } }
    public float FixChildWidth  { get { return m_Width; } set { if (m_Width != value) { m_Width = value; hasChanged = true; } } }
    public float FixChildHeight { get { return m_Height; } set { if (m_Height != value) { m_Height = value; hasChanged = true; } } }

    public void OnRectTransformDimensionsChange() {
        hasChanged = true;

    }

    public void OnTransformParentChanged() {
        // Marks a change when layout follows the parent or the new parent is AccordingObject; any
        // other reparent sets hasChanged to false.
        hasChanged = !AccordingObject || (transform.parent && AccordingObject == transform.parent.gameObject);
    }

    protected override void onStart() {
        
    }

    protected override void onUpdate() {
        var parentRt = AccordingObject ? AccordingObject.GetComponent<RectTransform>() : (transform.parent ? transform.parent.GetComponent<RectTransform>() : null);
        if (!parentRt || !rectTransform) return;

        var width = parentRt.sizeDelta.x;
        var height = parentRt.sizeDelta.y;
        var pivot = parentRt.pivot;

        // Puts this rect's left and bottom edges on the reference's: with a parent 200 wide at
        // pivot 0.5 and a child 50 wide at pivot 0.5, x = -100 + 25 = -75.
        var x = -pivot.x * width  + rectTransform.pivot.x * rectTransform.sizeDelta.x;
        var y = -pivot.y * height + rectTransform.pivot.y * rectTransform.sizeDelta.y;
        
        // Alignment is a 3-by-3 index: the remainder picks the horizontal direction and the
        // quotient the vertical, so 5 gives 2 and 1.
        var hDir = (Direction)((int)Alignment % 3);
        var vDir = (Direction)((int)Alignment / 3);
        switch (hDir) {
            case Direction.Start:
                x += Margin.x;
                break;
            case Direction.Center:
                x += (width - rectTransform.sizeDelta.x) / 2;
                break;
            // In the example, Center adds 75 for x = 0; End with margin 10 adds 140 for x = 65,
            // the child's right edge 10 inside the parent's.
            case Direction.End:
                x += width - rectTransform.sizeDelta.x - Margin.x;
                break;
        }
        switch (vDir) {
            case Direction.Start:
                // Vertically Start is the top edge less the margin, and End is the bottom edge
                // plus it.
                y += height - Margin.y - rectTransform.sizeDelta.y;
                break;
            case Direction.Center:
                y += (height - rectTransform.sizeDelta.y) / 2;
                break;
            case Direction.End:
                y += Margin.y;
                break;
        }
        rectTransform.localPosition = new Vector3(x, y);
    }
}

} // end of namespace Telvelix.UI
