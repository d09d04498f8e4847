/*
 * Steers the game's main character from a UI joystick: pointer events set a clamped knob offset,
 * and every frame onUpdate turns that offset, plus keyboard axes, into movement of the content and
 * the character and into a rotation. ControlCharacter and Content are read from
 * TelvelixGame.Instance on each access. Releasing the pointer recentres the knob and sets the
 * character back to Walking.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Telvelix.UI
{
	/// <summary>
	/// Joystick 2D
	/// 
	/// allow joy stick control interactive 2D game
	/// </summary>
	[AddComponentMenu("Telvelix/UI/Joystick")]
	[RequireComponent(typeof(RectTransform))]
	public class Joystick2D : TelvelixComponent, IDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
	{
		public Image PointerImage;
		
		/// <summary>
		/// When false, movement speed grows with how far the knob sits from the centre.
		/// </summary>
		public bool IsFixSpeed = true;
		
		private Vector3 m_MoveDelta = Vector2.zero;

		public Characters.TelvelixCharacter ControlCharacter
		{
			get { return (TelvelixGame.Instance) ? TelvelixGame.Instance.MainCharacter : null; }
		}
		public GameObject Content
		{
			get { return (TelvelixGame.Instance) ? TelvelixGame.Instance.Content : null; }
		}
		public Vector3 MoveDelta
		{
			get { return m_MoveDelta; }
			set
			{
				// Clamps the offset to a circle whose radius is half the smaller side of this
				// rect; with a 200x100 rect the radius is 50, and (60, 80) becomes (30, 40),
				// keeping its direction.
				float minRad = Mathf.Min(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y) /2;
				float x = value.x, y = value.y;
				if (x * x + y * y > minRad * minRad)
				{
					// With y at zero the ratio is infinite, y stays zero and x becomes plus or
					// minus the radius.
					float scale = x / y;
					y = minRad / Mathf.Sqrt(scale * scale + 1);
					if (value.y < 0) y = -y;
					x = y == 0 ? (value.x < 0 ? -minRad : minRad) : scale * y;
				}
				Vector2 delta = new Vector3(x, y);
				PointerImage.rectTransform.anchoredPosition = delta;
				m_MoveDelta = delta;
			}
		}
		public bool IsMousePressing { get; private set; }
		public bool IsMouseDragging { get; private set; }
		public Vector3 MouseDraggingPosition { get; private set; }
		protected override void onStart()
		{
			UpdateMode = UpdateMode.UpdateFrame;
		}
		protected override void onUpdate () 
		{
			if (!Content)
			{
				Debug.LogError("Joystick2D request TelvelixGame.Content not be null");
				return;
			}
			// Time scale for this frame, from elapsed time and the character's move speed.
			float time = Time.deltaTime * ControlCharacter.telvelixTransform.MoveSpeed;

			float minRad = Mathf.Min(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y) /2;
			Vector3 delta = PointerImage.rectTransform.localPosition;

			float angle = 0;

			if (IsMousePressing && PointerImage)
			{
				angle = TelvelixMath.AngleDeg((float)delta.y, (float)delta.x) - ControlCharacter.telvelixTransform.RotateInitAngle;
				if (!IsFixSpeed)
					time *= delta.magnitude / minRad;
				delta *= 10;
				
				// Content is pushed opposite the enlarged knob offset, kept inside ToContentRange,
				// and the character moves toward the negated target, so the two move in opposite
				// directions.
				Vector3 pos = Content.transform.localPosition;
				Vector3 moveTo = TelvelixGame.Instance.ToContentRange(pos - delta);
				
				Content.transform.localPosition = TelvelixMath.MoveTo(Content.transform.localPosition, moveTo, time);
				ControlCharacter.transform.localPosition = TelvelixMath.MoveTo(ControlCharacter.transform.localPosition, -moveTo, time);

				ControlCharacter.telvelixTransform.RotateTo(0, 0, angle);
			}

			if (Input.GetKeyDown(KeyCode.Space)) 
				ControlCharacter.Attack();

			// Keyboard axes add movement on top of the pointer: each axis in -1..1 is scaled by
			// the radius and uses the same time scale.
			delta = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
			angle = TelvelixMath.AngleDeg((float)delta.y, (float)delta.x) - ControlCharacter.telvelixTransform.RotateInitAngle;
			
			Vector3 moveDelta = minRad * delta;
			
			if (moveDelta.x != 0 || moveDelta.y != 0)
			{
				Vector3 toPosition = Content.transform.localPosition - moveDelta;
				toPosition = TelvelixGame.Instance.ToContentRange(toPosition);
				
				Content.transform.localPosition = TelvelixMath.MoveTo(Content.transform.localPosition, toPosition, time);
				ControlCharacter.transform.localPosition = TelvelixMath.MoveTo(ControlCharacter.transform.localPosition, -toPosition, time);

				ControlCharacter.telvelixTransform.RotateTo(0, 0, angle);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			Vector2 delta;
			bool b = RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out delta);
			// Points that miss the rect's plane or come out as NaN are skipped, so the knob keeps
			// its last offset.
			if (b && !TelvelixMath.IsNaN((Vector3)delta))
				MoveDelta = delta;
		}
		
		public void OnPointerDown(PointerEventData eventData)
		{
			IsMousePressing = true;
			// Pressing moves the knob to the pointer at once, before any drag.
			OnDrag(eventData);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			IsMousePressing = false;
			PointerImage.rectTransform.anchoredPosition = m_MoveDelta = Vector2.zero;
			if (ControlCharacter) ControlCharacter.State = Characters.TelvelixCharacterState.Walking;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
		}
	}
}
