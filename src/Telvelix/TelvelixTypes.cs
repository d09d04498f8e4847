using UnityEngine;

namespace Telvelix
{
    /// <summary> Chữ hoa / chữ thường khi đổi chuỗi </summary>
    public enum WordCase { None, Lower, Upper, Wrap }

    /// <summary> Kiểu sắp xếp </summary>
    public enum SortType { None, Asc, Desc }

    /// <summary> Số bit của một giá trị hex; (int)bitCount >> 2 là số chữ số </summary>
    public enum BitCount { B8 = 8, B16 = 16 }

    /// <summary> Khi nào onUpdate được gọi; UpdateIfChange là giá trị mặc định </summary>
    public enum UpdateMode { UpdateIfChange, UpdateFrame, UpdateFrameIfChange }

    /// <summary> Trạng thái va chạm </summary>
    public enum TelvelixColliderState { Enter, Stay, Exit }

    /// <summary> Căn lề theo lưới 3x3, hàng trên trước </summary>
    public enum TelvelixAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    /// <summary> Trạng thái ứng dụng </summary>
    public enum TelvelixAppState { Starting, Running, Pausing, Closing }

    /// <summary> Nhóm mật độ màn hình </summary>
    public enum TelvelixScreenSize { ldpi, mdpi, hdpi, xhdpi, xxhdpi, xxxhdpi }

    /// <summary> Ngày trong tuần, bắt đầu từ thứ hai </summary>
    public enum DayOfWeeks { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }

    /// <summary> Nút chuột </summary>
    public enum MouseButton { Left = 0, Right = 1, Middle = 2 }

    /// <summary> Sự kiện va chạm 2D </summary>
    public delegate void OnCollision2D(TelvelixGameObject sender, Collision2DEventArgs collision);

    public delegate void TelvelixCallback();
    public delegate void TelvelixCallback1<T>(T t);
    public delegate void TelvelixCallback2<T1, T2>(T1 t1, T2 t2);
    public delegate void TelvelixCallback3<T1, T2, T3>(T1 t1, T2 t2, T3 t3);

    /// <summary> Tài nguyên của game </summary>
    public interface ITelvelixResource { }
}
