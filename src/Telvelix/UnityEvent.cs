using System;

namespace Telvelix{
	/// <summary>
	/// UnityEvent的int 类型
	/// </summary>
	[Serializable]
	public class UnityIntEvent:UnityEngine.Events.UnityEvent<int>{
	}
	/// <summary>
	/// 字符串 UnityEvent
	/// </summary>
	[Serializable]
	public class UnityStringEvent:UnityEngine.Events.UnityEvent<string>{
	}
	/// <summary>
	/// Unity event for float
	/// </summary>
	[Serializable]
	public class UnityFloatEvent:UnityEngine.Events.UnityEvent<float>{}
}
