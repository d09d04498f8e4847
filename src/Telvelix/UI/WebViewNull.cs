namespace Telvelix.UI
{
	/// <summary>
	/// Every IWebView member does nothing, so callers can run without a real web view.
	/// </summary>
	public class WebViewNull : IWebView
	{
		public WebViewNull() {}

		public void Init(string name)
		{
			//Nothing here
		}

		public void Term()
		{
			//Nothing here
		}

		public void SetMargins(int left, int top, int right, int bottom)
		{
			//Nothing here

		}
		
		public void SetVisibility(bool state)
		{
			//Nothing here
		}
		
		public void LoadURL(string url)
		{
			//Nothing here
		}

		public void EvaluateJS(string js)
		{
			//Nothing here
		}
	}
}
