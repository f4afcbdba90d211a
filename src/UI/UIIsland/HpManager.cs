/*
 * Drives a health bar whose hp fractions are scaled to a 0–10 range. The mask width shrinks with
 * lost hp, and each change is broadcast as ViewUpdate to child HpItem components. Those components
 * read the sprites this class publishes statically.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Holoville.HOTween;

public class HpManager : MonoBehaviour
{
	[SerializeField]
	private RectTransform mask;
	[SerializeField]
	private Sprite greenHp;
	[SerializeField]
	private Sprite redHp;
	
	public static Sprite red;
	public static Sprite green;
	
	public float currentHp;
	private float mMaskLength;
	public float widthPerhp = 38f;
	void Awake()
	{
		red = redHp;
		green = greenHp;
		mMaskLength = mask.sizeDelta.x;
	}
	
	void OnDestroy()
	{
		red = null;
		green = null;
	}

	public void UpdateData(Hashtable ht)
	{
		if (ht.ContainsKey("hpValue")) {
			currentHp = Mathf.CeilToInt((float)ht["hpValue"]*10);
		}
		BroadcastMessage("ViewUpdate", Mathf.CeilToInt(currentHp));
	}

	public void ChangeHp(float destHp, float delay = 0)
	{
		HOTween.To(this,1.2f,new TweenParms().Prop("currentHp",Mathf.CeilToInt(destHp*10)).Delay(delay).OnUpdate(()=>{
				// For example, currentHp 7 with 38 per hp shrinks the mask by 114 from its initial
				// width.
				mask.sizeDelta = new Vector2(mMaskLength - (10-currentHp)*widthPerhp,mask.sizeDelta.y);
				BroadcastMessage("ViewUpdate", Mathf.CeilToInt(currentHp));
			}).OnComplete(()=>{
				// Only an exact zero target asks the parent to hide, after one second.
				if(destHp == 0f)
				{
					SendMessageUpwards("HideHp", Utils.Hash("delay", 1f));
				}
		}));
	}
}
