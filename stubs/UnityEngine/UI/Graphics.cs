// Stands in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Text, Image, RawImage, RectMask2D): values stored, nothing drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material sDefaultMaterial;
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] protected Material m_Material;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		public virtual Material defaultMaterial
		{
			get
			{
				if (sDefaultMaterial == null)
					sDefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
				return sDefaultMaterial;
			}
		}
		/// <summary>
		/// The plain material is returned; Unity lets modifiers such as masks swap in a derived
		/// material here.
		/// </summary>
		public virtual Material materialForRendering { get { return material; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle;
		[SerializeField] TextAnchor m_Alignment;
		[SerializeField] float m_LineSpacing = 1f;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow;
		[SerializeField] VerticalWrapMode m_VerticalOverflow;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
		public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
		public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }

		// Estimate: a CJK character is fontSize wide, any other half that; lines break at '\n' and, when wrapping, at the rect's width.
		float LineWidth(string line)
		{
			float w = 0;
			foreach (char c in line)
				w += c >= 0x2E80 ? m_FontSize : m_FontSize * 0.5f;
			return w;
		}
		public virtual float preferredWidth
		{
			get
			{
				float w = 0;
				foreach (string line in m_Text.Split('\n'))
					w = Mathf.Max(w, LineWidth(line));
				return w;
			}
		}
		int lineCount
		{
			get
			{
				RectTransform rt = rectTransform;
				float width = rt != null ? rt.rect.width : 0;
				int n = 0;
				foreach (string line in m_Text.Split('\n'))
					n += m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0 ? Mathf.Max(1, Mathf.CeilToInt(LineWidth(line) / width)) : 1;
				return n;
			}
		}
		public virtual float preferredHeight { get { return lineCount * m_FontSize * m_LineSpacing; } }
		/// <summary>
		/// A new generator is built on each read, carrying only the estimated line count; Unity
		/// keeps one generator filled with the full text layout.
		/// </summary>
		public TextGenerator cachedTextGenerator { get { return new TextGenerator { lineCount = lineCount }; } }
		public void FontTextureChanged() { }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type;
		[SerializeField] float m_FillAmount = 1f;
		[SerializeField] bool m_FillCenter = true;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public bool fillCenter { get { return m_FillCenter; } set { m_FillCenter = value; } }
		public float preferredWidth { get { return m_Sprite != null ? m_Sprite.rect.width : 0; } }
		public float preferredHeight { get { return m_Sprite != null ? m_Sprite.rect.height : 0; } }
		public override void SetNativeSize()
		{
			if (m_Sprite != null && rectTransform != null)
				rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class RectMask2D : UIBehaviour { }
}
