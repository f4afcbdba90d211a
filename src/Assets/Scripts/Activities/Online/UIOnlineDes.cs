/*
 * Shows the online activity rules over a fading mask. Awake builds one row per entry of
 * "UI.Online.RuleContent" under box, each a horizontal layout holding a star image and an empty
 * text. Show fills the texts on first use with OnlineData.onlineTime, and a frame later each row
 * is sized from its text. Hide fades the mask out over 0.5 s and then deactivates it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Holoville.HOTween;

public class UIOnlineDes : MonoBehaviour
{
	private static UIOnlineDes uiDes;

	[SerializeField] private GameObject mask;
	private Text[] txts;
	
	private Popup popUp;

	[SerializeField] private Transform box;

	[SerializeField] private Sprite star;

	void Awake()
	{
		uiDes = this;
		uiDes.popUp = uiDes.GetComponent<Popup>();

		uiDes.mask.SetActive(false);

		string[] strs = Language.GetArray("UI.Online.RuleContent");
		txts = new Text[strs.Length];
		for (int i = 0; i < strs.Length; i++)
		{
			var go = new GameObject();
			var layour = go.AddComponent<HorizontalLayoutGroup>();
			layour.childAlignment = TextAnchor.UpperLeft;
			layour.spacing = 10;
			layour.childForceExpandHeight = false;
			layour.childForceExpandWidth = false;
			go.transform.SetParent(uiDes.box);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;

			go = new GameObject();
			var image = go.AddComponent<Image>();
			image.sprite = star;
			image.SetNativeSize();
			// GetChild(i) must be the row just added, so box has to start with no children.
			go.transform.SetParent(uiDes.box.GetChild(i));
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;

			go = new GameObject();
			var txt = go.AddComponent<Text>();
			txt.alignment = TextAnchor.LowerLeft;
			txt.color = (Color) new Color32(186, 81, 0, 255);
			txts[i] = txt;
			txt.text = string.Empty;
			txt.fontSize = 22;
			var language = go.AddComponent<Language>();
			language.font = Language.FontType.LightFont;
			// Rows are 400 wide; the height is set later by ResetHeight.
			var element = go.AddComponent<LayoutElement>();
			element.preferredWidth = 400;

			go.transform.SetParent(uiDes.box.GetChild(i));
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
		}
	}

	void Update()
	{
		// Scales the mask by the inverse of this object's world x scale: a lossy scale of 0.5
		// gives a local scale of 2.
		mask.transform.localScale = Vector3.one * (1f / transform.lossyScale.x);
	}

	public void Show()
	{
		var back = new BackInfo(name);
		back.close = Hide;
		EventCenter.Invoke("WindowChange",back);

		StartCoroutine(popUp.Show(false));
		mask.SetActive(true);

		var image = mask.GetComponent<Image>();
		image.color = new Color(1,1,1,0);
		HOTween.To(image,.5f,new TweenParms().Prop("color",Color.white));

		// The texts are filled only once; later shows just replay the popup and the fade.
		if(!string.IsNullOrEmpty(txts[0].text))
			return;
		string[] strs = Language.GetArray("UI.Online.RuleContent");
		for(int i = 0;i<strs.Length;i++)
		{
			// Each rule string can use {0} for the "actStart-actEnd" time.
			txts[i].text = string.Format(strs[i],OnlineData.onlineTime);
		}
		StartCoroutine(ResetHeight());
	}

	IEnumerator ResetHeight()
	{
		// Waits one frame so that preferredHeight reflects the new text, then sets each row's
		// height to that value plus 13.
		yield return null;

		for(int i=0;i<txts.Length;i++)
		{
			txts[i].GetComponent<LayoutElement>().preferredHeight = txts[i].preferredHeight + 13;
		}
	}
	
	public void Hide()
	{
		var back = new BackInfo(name);
		EventCenter.Invoke("CloseWindow",back);
		StartCoroutine(popUp.Hide(false));

		HOTween.To(mask.GetComponent<Image>(),.5f,new TweenParms()
		           .Prop("color",new Color(1,1,1,0))
		           .OnComplete(() =>
		            {
			            mask.SetActive(false);
		            }));
	}
}
