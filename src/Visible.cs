/*
 * Shows or hides a UI object by turning every UIBehaviour on its GameObject on or off to match
 * IsVisible; the setter flags hasChanged only when the value actually changes.
 */
using UnityEngine;
using Telvelix;

[ExecuteInEditMode()]
[AddComponentMenu("Telvelix/UI/Visible")]
[RequireComponent(typeof(RectTransform))]
public class Visible : TelvelixComponent
{
	
	#region Members
	[SerializeField]
	private bool m_Visible = true;

	#endregion

	#region Properties
	public bool IsVisible
	{
		get { return m_Visible; }
		set
		{
			if (m_Visible != value)
			{
				m_Visible = value;
				this.hasChanged = true;
			}
		}
	}
	#endregion

	#region Methods

	protected override void onStart()
	{
	}

	protected override void onUpdate()
	{
		var list = GetComponents<UnityEngine.EventSystems.UIBehaviour>();
		foreach (var item in list)
		{
			item.enabled = this.IsVisible;
		}
	}

	#endregion
}
