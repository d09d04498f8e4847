/*
 * Provides static helpers for Unity vectors and angles: random draws, NaN replacement, per-axis
 * clamping, bounded movement and turning. Apart from RotateTo with maxAngle 0, the movement and
 * rotation helpers first pass their inputs through FixNaN. They then defer to InRange or to
 * Unity's Vector3.MoveTowards and Quaternion.RotateTowards. The GameObject overloads read and
 * write transform.localPosition, so they work in the parent's space.
 */
using System;
using UnityEngine;


namespace Telvelix{
	public class TelvelixMath
	{
		public TelvelixMath ()
		{
		}

		#region Random
		/// <summary>
		/// in min - max
		/// </summary>
		/// <returns>The random.</returns>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		public static float Random(float min,float max){
			// Equal bounds return min without drawing; otherwise Unity's float Range includes both
			// ends, while the int overload below excludes max.
			return min!=max?UnityEngine.Random.Range (min, max):min;
		}
		public static int Random(int min,int max){
			return min!=max?UnityEngine.Random.Range (min, max):min;		//[min, max)
		}
		public static Vector3 Random(Vector3 min, Vector3 max){
			Vector3 v = Vector3.zero;
			v.x = TelvelixMath.Random (min.x, max.x);
			v.y = TelvelixMath.Random (min.y, max.y);
			v.z = TelvelixMath.Random (min.z, max.z);
			return v;
		}
		public static float Random(float max){
			return UnityEngine.Random.Range (0, max);
		}
		public static int Random(int max){
			return UnityEngine.Random.Range (0, max);
		}
		#endregion

		#region 修复 NaN
		public static bool IsNaN(Vector3 v){
			return float.IsNaN (v.x) || float.IsNaN (v.y) || float.IsNaN (v.z);
		}
		/// <summary>
		/// Only NaN is replaced; infinities pass through unchanged.
		/// </summary>
		public static float FixNaN(float value,float fixValue=0){
			return float.IsNaN(value)?fixValue:value;
		}
		public static Vector3 FixNaN(Vector3 value,float fixValue=0){
			return new Vector3(FixNaN(value.x,fixValue), FixNaN(value.y,fixValue),FixNaN(value.z,fixValue));
		}
		public static Vector3 Abs(Vector3 vector){
			return new Vector3 (Mathf.Abs (vector.x), Mathf.Abs (vector.y), Mathf.Abs (vector.z));
		}
		#endregion

		#region 最大最小值
		public static float InRange(float v,float limit){
			// A negative limit is mirrored, so InRange(7, -5) clamps to [-5,5] and returns 5.
			limit = Mathf.Abs (limit);
			return InRange(v,-limit,limit);
		}

		public static float InRange(float v,float min, float max){
			// min is tested first, so with min 10 and max 0, any v below 10 returns 10.
			if(v<min){
				return min;	
			}
			if(v>max){
				return max;	
			}
			return v;
		}
		public static int InRange(int v,int min,int max){
			if(v<min){
				return min;	
			}
			if(v>max){
				return max;
			}
			return v;
		}
		public static Vector2 InRange(Vector2 vector , float min, float max){
			vector.x = InRange(vector.x, min, max);
			vector.y = InRange(vector.y, min, max);
			return vector;
		}
		public static Vector2 InRange(Vector2 vector , Vector2 min, Vector2 max){
			vector.x = InRange(vector.x, min.x, max.x);
			vector.y = InRange(vector.y, min.y, max.y);
			return vector;
		}
		/// <summary>
		/// Vector3 中的每个数限制在[min,max]
		/// </summary>
		/// <returns>返回限制后的值.</returns>
		/// <param name="vector">Vector.</param>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		public static Vector3 InRange(Vector3 vector , Vector3 min, Vector3 max){
			vector.x = InRange(vector.x, min.x, max.x);
			vector.y = InRange(vector.y, min.y, max.y);
			vector.z = InRange(vector.z, min.z, max.z);
			return vector;
		}

		/// <summary>
		/// 超出[min,max]区域时，检查最小的移动量.
		/// </summary>
		/// <returns>The area.</returns>
		/// <param name="vector">Vector.</param>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		public static Vector3 OutRange(Vector3 vector,Vector3 min,Vector3 max){
			// Gives the overshoot on each axis: vector (12,-3,0) with min (0,0,0) and max
			// (10,10,10) returns (2,-3,0), and a point inside the box returns zero.
			return FixNaN (vector) - InRange (vector, min, max);
		}
		/// <summary>
		///  在某个区域内移动，超出范围时返回
		/// </summary>
		/// <returns>The by.</returns>
		/// <param name="current">Current.</param>
		/// <param name="delta">Delta.</param>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		public static Vector3 MoveBy(Vector3 current, Vector3 delta, Vector3 min, Vector3 max){
			Vector3 result = Vector3.zero;
			return MoveBy(current,delta,min,max,ref result);
		}
		public static Vector3 MoveBy(Vector3 current, Vector3 delta, Vector3 min, Vector3 max,ref Vector3 outDelta){
			current = FixNaN (current, 0);
			delta = FixNaN (delta, 0);

			Vector3 next = current + delta;
			Vector3 final = InRange(next,min, max);
			// outDelta is the part of the step that the box cut off: current (8,0,0), delta
			// (5,0,0) and max x 10 give final (10,0,0) and outDelta (3,0,0). The overload without
			// ref discards it.
			outDelta = next - final;
			return final;
		}
		#endregion


		/// <summary>
		/// Scale the specified v with max.
		/// </summary>
		/// <returns>如果超出max返回缩放后的数据，不超出返回自身.</returns>
		/// <param name="v">V.</param>
		/// <param name="max">Max.</param>
		public static Vector3 ScaleIn(Vector3 v,float max){
			// The whole vector is divided by one factor, so it keeps its direction and its largest
			// absolute component becomes max: (6,-3,0) with max 3 has m 6 and scale 2, and returns
			// (3,-1.5,0).
			Vector3 a = Abs (v);
			max = Mathf.Abs (max);
			float m = Mathf.Max (a.x, a.y, a.z);
			if(m>max){
				float scale = m / max;			//超出的倍数
				return v/scale;
			}
			return v;
		}

		#region 移动
		public static void MoveTo(GameObject go,Vector3 target, Vector3 maxDelta){
			go.transform.localPosition = MoveTo(go.transform.localPosition,target, maxDelta);
		}
		public static Vector3 MoveTo(Vector3 current,Vector3 target, Vector3 maxDelta){
			current = FixNaN (current, 0);
			target = FixNaN (target, 0);
			maxDelta = FixNaN (maxDelta, 0);
			// Only the length of maxDelta is used as the step, so (3,4,0) allows a move of 5 units
			// toward target.
			return Vector3.MoveTowards (current, target,maxDelta.magnitude);
		}
		public static void MoveTo(GameObject go,Vector3 target, float maxDistanceDelta){
			go.transform.localPosition = MoveTo(go.transform.localPosition,target, maxDistanceDelta);
		}
		public static Vector3 MoveTo(Vector3 current, Vector3 newPosition, float maxDistanceDelta){
			current = FixNaN (current, 0);
			newPosition = FixNaN (newPosition, 0);
			maxDistanceDelta = FixNaN (maxDistanceDelta,0);
			return FixNaN(Vector3.MoveTowards (current, newPosition, maxDistanceDelta),0);
		}
		/// <summary>
		/// 在当前位置移动 delta
		/// </summary>
		/// <returns>The by.</returns>
		/// <param name="current">Current.</param>
		/// <param name="delta">Delta.</param>
		/// <param name="maxDistanceDelta">Max distance delta.</param>
		public static Vector3 MoveBy(Vector3 current,Vector3 delta,float maxDistanceDelta){
			// Moves toward current + delta but no farther than maxDistanceDelta, so delta (10,0,0)
			// with limit 4 moves 4 units along x.
			return MoveTo (current, current + delta, maxDistanceDelta);
		}
		public static void MoveBy(GameObject go,Vector3 delta, float maxDistanceDelta){
			go.transform.localPosition = MoveTo(go.transform.localPosition,go.transform.localPosition + delta, maxDistanceDelta);
		}
		#endregion

		#region 朝向旋转
		//和角度有关系
		public static float AngleRad(float x,float y){
			// x 0 is handled before it is used as a divisor. Otherwise the result lies in (-π, π],
			// and y 0 with x negative gives π.
			if(x==0){
				if(y==0){
					return 0;
				}else{
					return (y > 0 ? Mathf.PI / 2 : -Mathf.PI / 2);
				}
			}
			//求出的弧度
			float a = Mathf.Atan(y / x);
			//对第2、3象限角度的修正
			if(x < 0){
				//因遇办法确定当atan为0时，sin=0还是-0,cos=-1还是1,所以下面的判断带了等于号。
				return (y >= 0)? a + Mathf.PI : a - Mathf.PI;
			}else{
				return a;								//对第1、4象限不修正
			}
		}
		/// <summary>
		/// Takes (y, x) in Atan2 order, whereas AngleRad takes (x, y); NaN inputs count as 0 and
		/// the result is in degrees.
		/// </summary>
		public static float AngleDeg(float y,float x){
			return Mathf.Atan2( FixNaN(y,0), FixNaN(x,0))*Mathf.Rad2Deg;
		}

		/// <summary>
		/// 计算: currentPosition 看向 lookPotsition 的角度
		/// </summary>
		/// <returns>角度.</returns>
		/// <param name="currentPosition">Current position.</param>
		/// <param name="lookPotsition">Look potsition.</param>
		public static float  LookDeg(Vector3 currentPosition, Vector3 lookPotsition){
			// Only x and y of the difference are used, so z is ignored: looking from the origin to
			// (0,5,0) gives 90.
			Vector3 d = (lookPotsition - currentPosition);
			return AngleDeg (d.y, d.x);
		}
		/// <summary>
		/// 按新的角度旋转maxAngle度数
		/// </summary>
		/// <returns>The to.</returns>
		/// <param name="xDeg">x 角度.</param>
		/// <param name="yDeg">y 角度.</param>
		/// <param name="zDeg">z 角度.</param>
		/// <param name="maxAngle">Max angle. 0表示直接旋转</param>
		public static Quaternion RotateTo(Quaternion current,float xDeg,float yDeg,float zDeg, float maxAngle){
			// maxAngle 0 sets the rotation outright from the given angles, before any NaN
			// replacement.
			if(maxAngle==0){
				return Quaternion.Euler(xDeg, yDeg,zDeg);
			}
			// A NaN angle keeps the current Euler angle.
			xDeg = FixNaN (xDeg, current.eulerAngles.x);	//由于外部可能会传入NAN
			yDeg = FixNaN (yDeg, current.eulerAngles.y);	//由于外部可能会传入NAN
			zDeg = FixNaN (zDeg, current.eulerAngles.z);	//由于外部可能会传入NAN

			// Turns at most maxAngle degrees per call toward the target orientation.
			return Quaternion.RotateTowards (current, Quaternion.Euler(xDeg, yDeg,zDeg), maxAngle);
		}
		#endregion
	}
}
