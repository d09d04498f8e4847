/*
 * Holds a named float bounded by Min and Max, with a default, a running overshoot total in Out and
 * a hasChanged flag. Every write to Value goes through one setter, which clamps, adds the clipped
 * amount to Out and raises OnChanged only when the stored number actually moves. FillAmount,
 * Percent, IsMin, IsMax, IsDefault, Random and Reset all write through that setter. The arithmetic
 * operators work on a clone, so the left operand is untouched and the result starts with no
 * OnChanged subscribers.
 */
using System;
using UnityEngine;


namespace Telvelix{
	/// <summary>
	/// Receives the Range that changed, the stored value before the write and the value now stored
	/// after clamping.
	/// </summary>
	public delegate void OnValueChanged(Range range, float oldValue,float newValue);
	/// <summary>
	/// 值范围类型
	/// </summary>
	[Serializable]
	public class Range{
		[SerializeField]
		private float m_Value;
		[SerializeField]
		private float m_Default;		
		[SerializeField]
		private string m_Name=string.Empty;
		[SerializeField]
		private string m_Description = string.Empty;
		[SerializeField]
		private float m_Min          = float.MinValue;
		[SerializeField]
		private float m_Max          = float.MaxValue;
		public event OnValueChanged OnChanged;
		public Range(){}
		/// <summary>
		/// Description is set through its property here, so a Range built by this constructor
		/// starts with hasChanged true, while the other constructor leaves it false and Description
		/// empty.
		/// </summary>
		public Range(string name,string desc="", float defaultValue=0, float min=float.MinValue, float max=float.MaxValue,OnValueChanged onChanged=null){
			m_Name = name;
			Description = desc;
			m_Value = m_Default = defaultValue;			//开始默认值
			m_Min = min;
			m_Max = max;
			if(onChanged!=null){
				OnChanged+=onChanged;			
			}
		}
		public Range(string name, float defaultValue, float min, float max,OnValueChanged changed){
			m_Name = name;
			m_Default = m_Value = defaultValue;
			m_Min = min;
			m_Max = max;
			OnChanged+=changed;
		}




		/// <summary>
		/// 获取或设置当前 值的名称.
		/// </summary>
		/// <value>名称</value>
		public string Name{
			get{
				return m_Name;	
			}
			set{
				if(m_Name!= value){
					m_Name = value;
					hasChanged = true;
				}
			}
		}
		/// <summary>
		/// 获取或设置 值的描述
		/// </summary>
		/// <value>描述。</value>
		public string Description{
			get{
				return m_Description;			
			}
			set{
				if(m_Description!=value){
					m_Description = value;
				}
				hasChanged = true;
			}
		}
		/// <summary>
		/// 获取或设置 最小值
		/// </summary>
		/// <value>最小值.</value>
		public float Min{
			get{
				return m_Min;	
			}
			set{
				// Changing Min or Max does not re-clamp the current Value; the new bound only
				// applies on the next Value write.
				if(m_Min!=value){
					m_Min = value;
					hasChanged = true;
				}
			}
		}
		/// <summary>
		/// 获取或设置 最大值
		/// </summary>
		/// <value>最大值</value>
		public float Max{
			get{
				return m_Max;	
			}
			set{
				if(m_Max!=value){
					m_Max = value;
					hasChanged = true;
				}
			}
		}
		/// <summary>
		/// 设置超过最大值或最小值时的差
		/// </summary>
		/// <value>The out.</value>
		public float Out{get;set;}
		/// <summary>
		/// 获取或设置当前值
		/// </summary>
		/// <value>The value.</value>
		public float Value{
			get{
				return m_Value;
			}
			// Values are clamped to [Min,Max]; a new value raises OnChanged.
			set{
				float old = value;
				// Worked case with Min 0 and Max 100: assigning 130 adds 30 to Out and stores 100,
				// and assigning -5 adds 5 and stores 0. Out keeps growing across writes until
				// Reset, Random or RandomInt clears it.
				if(value<m_Min){
					this.Out += m_Min - value;
					value = m_Min;
					hasChanged = true;
				}else if(value>m_Max){
					this.Out += value - m_Max;
					value = m_Max;
					hasChanged = true;
				}
				// With Max 100 and Value already 100, writing 130 raises no event, though Out and
				// hasChanged still change.
				if(m_Value!=value){
					float o = m_Value;
					m_Value = value;
					_onChanged(o);
				}
			}
		}
		/// <summary>
		/// 获取或设置当前默认值
		/// </summary>
		/// <value>The default.</value>
		public float Default{
			get{
				return m_Default;
			}
			set{
				if(m_Default!=value){
					m_Default=value;
					hasChanged = true;
				}
			}
		}

		/// <summary>
		/// 在0-max返回0-1直接的比率
		/// </summary>
		/// <value>The ratio.</value>
		public float FillAmount{
			get{
				// This is a ratio against Max, not against the span from Min: Max 200 and Value 50
				// give 0.25, and writing 0.5 stores 100 after clamping.
				return Value/Max;		
			}
			set{
				Value = value*Max;		
			}
		}
		/// <summary>
		/// 在0-Max 返回0-100%  计算百分比，默认小数部分2位
		/// </summary>
		/// <value>The percent.</value>
		public float Percent{
			get{
				// Uses the same base as FillAmount scaled to 100 and rounded to two decimals, so
				// Value 1 with Max 3 gives 33.33.
				return (float)Math.Round(100*Value/Max,2);
			}
			set{
				Value = value*Max/100;		
			}
		}
		/// <summary>
		/// 当前是否发生改变
		/// </summary>
		/// <value><c>true</c> if has changed; otherwise, <c>false</c>.</value>
		public bool hasChanged{get;set;}
		/// <summary>
		/// 当前值是否为最小值
		/// </summary>
		/// <value><c>true</c> if this instance is minimum; otherwise, <c>false</c>.</value>
		public bool IsMin{
			get{	
				return Value==m_Min;
			}
			set{
				if(Value!=m_Min){
					Value = m_Min;
				}
			}
		}
		public bool IsMax{
			get{
				return Value==m_Max;	
			}
			set{
				if(Value!=m_Max){
					Value = m_Max;
				}
			}
		}
		public bool IsDefault{
			get{
				return Value==m_Default;
			}            
			set{
				if(Value!=m_Default){
					Value = m_Default;
				}
			}
		}
		/// <summary>
		/// 获取一个随机数
		/// </summary>
		/// <returns>The random.</returns>
		public float Random(){
			Value = TelvelixMath.Random (m_Min, m_Max);
			Out = 0;
			return Value;
		}
		/// <summary>
		/// 获取一个整数随机数
		/// </summary>
		/// <returns>The random int.</returns>
		public int RandomInt(){
			// The bounds are truncated to int and the int overload excludes the upper one. With
			// Min 0.5 the draw can be 0, which the setter lifts to 0.5 while adding 0.5 to Out;
			// the next line clears that.
			Value = TelvelixMath.Random ((int)m_Min, (int)m_Max);
			Out = 0;
			return (int)Value;
		}
		private void _onChanged(float old){
			hasChanged = true;
			if(OnChanged!=null){
				OnChanged(this,old,Value);		//当值改变时处理
			}
		}
		public Range Reset(){
			// hasChanged is cleared before Value is restored, so it ends true again if the stored
			// value differed from Default and the setter raised OnChanged.
			hasChanged = false;
			Out = 0;
			Value = m_Default;
			return this;
		}
		public Range Clone(){
			// The constructor gets no handler, so the copy has no OnChanged subscribers. The
			// initializer then copies Value, Out and hasChanged, overriding the flag that the
			// constructor's Description write set.
			return new Range(Name,Description,Default,Min,Max){
				Value = Value,
				Out=Out,
				hasChanged = hasChanged,
			};
		}

		#region 运算操作  和整数直接运算
		public static implicit operator float(Range d){
			return d.Value;
		}
		public static implicit operator bool(Range exist){
			return exist != null;
		}
		public static Range operator -(Range val){
			// The negation is clamped on the copy: Min 0, Max 100 and Value 40 give a copy holding
			// 0, with Out increased by 40.
			Range min = val.Clone();
			min.Value = -min.Value;
			return min;
		}
		/// <summary>
		/// These operators return a new Range, so x++ or x += 5 rebinds x to a copy without
		/// subscribers, while other references keep the old instance.
		/// </summary>
		public static Range operator ++(Range val){
			Range min = val.Clone();
			min.Value++;
			return min;
		}
		public static Range operator --(Range val){
			Range min = val.Clone();
			min.Value--;
			return min;
		}
		public static Range operator +(Range val, float f){
			Range min = val.Clone();
			min.Value += f;
			return min;
		}
		public static Range operator -(Range val, float f){
			Range min = val.Clone();
			min.Value -= f;
			return min;
		}
		public static Range operator *(Range val, float f){
			Range min = val.Clone();
			min.Value *= f;
			return min;
		}
		public static Range operator /(Range val, float f){
			Range min = val.Clone();
			min.Value /= f;
			return min;
		}
		public static Range operator %(Range val, float f){
			Range min = val.Clone();
			min.Value %= f;
			return min;
		}
		public static bool operator == (Range val, float f){
			if(val==null){
				return false;
			}
			return val.Value == f;
		}
		public static bool operator !=(Range val, float f){
			if(val==null){
				return false;
			}
			return val.Value != f;
		}
		public static bool operator > (Range val, float f){
			if(val == null){
				return false;
			}
			return val.Value > f;
		}
		public static bool operator >= (Range val, float f){
			if(val == null){
				return false;
			}
			return val.Value >= f;
		}
		public static bool operator <(Range val, float f){
			if(val == null){
				return false;
			}
			return val.Value < f;
		}
		public static bool operator <= (Range val, float f){
			if(val == null){
				return false;
			}
			return val.Value <= f;
		}
		public override string ToString ()
		{
			return Value.ToString();
		}
		public override bool Equals (object o)
		{
			Range r = o as Range;
			return r!=null && r.Min==Min && r.Max==Max && r.Default==Default && r.Value==Value;
		}
		public override int GetHashCode ()
		{
			// Each field is truncated to int before the XOR, so Ranges whose values differ only in
			// their fraction, such as 0.4 and 0.9, hash alike.
			return (int)Min ^ (int)Max ^ (int)Default ^ (int)Value;		//异或会成为0
		}
		#endregion
	}
}
