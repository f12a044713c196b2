// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TextMeshPro (TMPro is not here): nothing is drawn; text and outline colour are kept.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);

		public virtual string text { get { return m_text; } set { m_text = value; } }

		public Color32 outlineColor { get { return m_outlineColor; } set { m_outlineColor = value; } }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }
}
