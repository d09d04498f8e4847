namespace Telvelix.UI
{
    /// <summary> Hướng căn lề trên một trục </summary>
    public enum Direction { Start, Center, End }

    /// <summary> Cách điều khiển kích thước con </summary>
    public enum SizeMode { None, Fixed }

    /// <summary> Kiểu tô của TelvelixImage </summary>
    public enum FillType { Horizontal, Radial }

    /// <summary> Web view </summary>
    public interface IWebView
    {
        void Init(string name);
        void Term();
        void SetMargins(int left, int top, int right, int bottom);
        void SetVisibility(bool state);
        void LoadURL(string url);
        void EvaluateJS(string js);
    }
}
