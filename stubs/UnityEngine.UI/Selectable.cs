// Stand-in for UnityEngine.UI's Selectable, Button and Slider (Unity is not here): interactable kept; onClick / onValueChanged are real events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] private bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		private ButtonClickedEvent m_OnClick;	// runtime listeners only: not carried by Instantiate

		public ButtonClickedEvent onClick { get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); } }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_MinValue = 0f;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private float m_Value = 0f;
		private SliderEvent m_OnValueChanged;	// runtime listeners only: not carried by Instantiate

		// As Unity: clamped to [min, max]; a change raises onValueChanged.
		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_Value == v)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public SliderEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent()); } }
	}
}
