/*
 * Fills the required Text component with a localized string: each onUpdate passes SelectedKey,
 * Prefix, Suffix and WordCase to Managers.GetString, or logs an info message when no Text is
 * found. The three setters flag hasChanged only when the new value differs, so assigning the same
 * value leaves hasChanged as it was.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telvelix.UI
{
	[AddComponentMenu("Telvelix/UI/TelvelixText")]
	[RequireComponent(typeof(Text))]
	public class TelvelixText : TelvelixResource
	{
		#region Attributes
		/// <summary>
		/// Serialized but hidden in the Inspector; change it through the WordCase property so
		/// hasChanged is raised.
		/// </summary>
		[SerializeField, HideInInspector] private WordCase m_WordCase;
		
		[SerializeField, HideInInspector] private string m_PreFix = string.Empty;
		[SerializeField, HideInInspector] private string m_Suffix = string.Empty;
		
		private Text _textComponent;
		#endregion
		
		#region Properties
		
		public string Prefix
		{
			get { return m_PreFix; }
			set {
				if (m_PreFix != value)
				{
					m_PreFix = value;
					this.hasChanged = true;
				}
			}
		}

		public string Suffix
		{
			get { return m_Suffix; }
			set {
				if (m_Suffix != value)
				{
					m_Suffix = value;
					this.hasChanged = true;
				}
			}
		}


		public WordCase WordCase
		{
			get { return m_WordCase; }
			set
			{
				if (m_WordCase != value)
				{
					m_WordCase = value;
					this.hasChanged = true;
				}
			}
		}
		
		public Text textComponent
		{
			get { return this.GetComponent(ref _textComponent, true); }	 
		}

		#endregion
		
		#region Methods

		protected override void onUpdate()
		{
			if (textComponent)
			{
				string key = SelectedKey;
				textComponent.text = Managers.GetString(key, key, Prefix, Suffix, this.WordCase, null);
			}
			else
			{
				TelvelixLog.Write("Unknown '" + SelectedKey + "' resource for '" + gameObject.name + "' objects", TelvelixLog.TelvelixLogType.Info, false, false);
			}
		}

		#endregion
	}
}
