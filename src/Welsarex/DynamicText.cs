/*
 * Keeps a UI Text showing a value by putting the formatted value in place of an alias inside a
 * template string. The template comes from the localized term, or else from the text's starting
 * content. Initialize once with the Text component, then call Update or UpdateWithTarget whenever
 * the value may change. The text is rewritten only on an actual change, and the optional clip
 * plays each time it is.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Globalization;
using Balancity;

namespace Welsarex
{
	class DynamicText<ValueType> where ValueType : System.IComparable
	{
		private Text 		m_text;
		private ValueType	m_lastSet;
		private ValueType	m_lastSetTarget;
		private string 		m_alias;
		private string 		m_translatedTerm;
		private AudioClip 	m_audio;
		private float 		m_pitch;
		private DynamicTextFormat m_formatType;
		public DynamicText()
		{
		}
		
		
		void SetText(string s)
		{
			if (m_text)
				m_text.text = s;
		}
		
		
		/// <summary>
		/// Must be set before initialization for the first text to use it, since the initial text
		/// is formatted there.
		/// </summary>
		public DynamicTextFormat FormatType {set{m_formatType = value;}}
		
		
		public static string FormatValue(ValueType v, DynamicTextFormat formatType)
		{
			// Example: 1234567 becomes "1,234,567" whatever the device culture.
			if (formatType == DynamicTextFormat.CommaSeparated)
				return String.Format(CultureInfo.InvariantCulture, "{0:#,0}", v);
			else
				return v.ToString();
		}
		
		public void InitializeWithGameObject(Text txtComponent, string alias, ValueType initialValue , AudioClip audio, float pitch)
		{
			m_text = txtComponent;
			var localize = m_text.gameObject.GetComponent<Localize>();
			if (localize != null)
				m_translatedTerm = LocalizationManager.GetTermTranslation(localize.Term);
			else
				m_translatedTerm = m_text.text;
			
			m_alias 			 = alias;
			m_lastSet 			 = initialValue;
			SetText(m_translatedTerm.Replace(m_alias , FormatValue(m_lastSet, m_formatType)));
			m_audio 			 = audio;
			m_pitch 			 = pitch;
		}
		public void InitializeWithGameObjectAndTarget(Text txtComponent, string alias, ValueType initialValue , AudioClip audio, float pitch, ValueType target)
		{
			InitializeWithGameObject(txtComponent,alias,initialValue, audio ,pitch);
			m_lastSetTarget = target;
			// Example: alias "#", template "Coins #", value 3 and target 10 yield "Coins 3 / 10".
			var valueAndTarget = FormatValue(m_lastSet, m_formatType) + " / " + FormatValue(target, m_formatType);
			SetText(m_translatedTerm.Replace(m_alias , valueAndTarget));
		}
		public bool Update(ValueType newValue)
		{
			// Returns false and changes nothing when no Text was set or the value equals the last
			// one by Equals.
			if (m_text != null && ! (newValue.Equals(m_lastSet)))
			{
				if (m_audio != null)
				{
					var source = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_audio, false);
					// CompareTo above zero means the old value was larger, so on a decrease the
					// clip plays at its pitch multiplied by m_pitch.
					if (source && m_lastSet.CompareTo(newValue)>0)
						source.pitch *= m_pitch;
				}
				m_lastSet = newValue;
				SetText(m_translatedTerm.Replace(m_alias , FormatValue(m_lastSet, m_formatType)));
												
				return true;
			}
			return false;
		}
		public void UpdateWithTarget(ValueType newValue, ValueType targetValue)
		{
			if (m_text != null)
			{
				if (!(newValue.Equals(m_lastSet)) ||  !(targetValue.Equals(m_lastSetTarget)))
				{
					if (m_audio != null)
					{
						var source = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_audio, false);
						if (source && m_lastSet.CompareTo(newValue)>0)
							source.pitch *= m_pitch;
					}
					m_lastSet = newValue;
					m_lastSetTarget = targetValue;
					var valueAndTarget = FormatValue(m_lastSet, m_formatType) + " / " + FormatValue(targetValue, m_formatType);
					SetText(m_translatedTerm.Replace(m_alias , valueAndTarget));
				}	
			}
		}
	}
}
