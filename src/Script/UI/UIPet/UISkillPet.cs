/*
 * Shows one pet as a skill button. SetPet stores the id, a leader rect and a click callback, picks
 * the owned or not-owned icon, and fills the mp bar. Clicking a pet that is not owned opens the
 * unlock tip; otherwise the click reports the id. Update keeps the button from 0 to 145 units left
 * of its leader.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UISkillPet : MonoBehaviour
{
	int _id;
	System.Action<int> report;

	Image icon;
	Button btn;
	Image mp;

	[SerializeField]
	Sprite mpGreen;
	[SerializeField]
	Sprite mpGray;
	[SerializeField]
	Sprite[] iconOwn;
	[SerializeField]
	Sprite[] iconNotOwn;

    RectTransform leader;

	public int id{get {return _id;}}
	RectTransform rectTransform{get{return transform as RectTransform;}}

    void Awake()
	{
		btn = GetComponentInChildren<Button> ();
		btn.onClick.AddListener (OnClick);
		btn.transition = Selectable.Transition.None;

		icon = btn.transform.FindChild ("icon").GetComponent<Image> ();
		mp = btn.transform.FindChild ("mp").GetComponent<Image> ();
	}

	void OnClick()
	{
		if (Pet.datas [id].status == PetStatus.notOwn) {
            StartCoroutine(UIPetUnlockTip.Show(id, false));
			return;
		}
		report.Invoke(id);
	}

    public void SetPet(int id, RectTransform leader, System.Action<int> OnClickReport)
	{
        _id = id;
        this.leader = leader;
        this.report = OnClickReport;

		if (Pet.datas [id].status == PetStatus.notOwn){
			// The icon arrays are indexed from pet id 1, so id 1 uses element 0.
			icon.sprite = iconNotOwn [id-1];
		} else {
			icon.sprite = iconOwn [id-1];
		}
		icon.SetNativeSize ();
		UpdateMp ();
	}

	public void UpdateMp()
	{
		mp.sprite = Pet.datas [id].canUseSkill ? mpGreen : mpGray;
		mp.SetNativeSize ();

		// An mpMax of zero shows an empty bar instead of dividing by zero; mp 30 of 60 fills half.
		if (Pet.datas [id].mpMax == 0)
			mp.fillAmount = 0;
		else
			mp.fillAmount = (float)Pet.datas [id].mp / Pet.datas [id].mpMax;
	}

    void Update()
    {
        float deltaAnchorX = leader.anchoredPosition.x - ((transform as RectTransform).anchoredPosition.x);
        // Inside this band the button stays put. When it is right of the leader it snaps onto the
        // leader, and when it is more than 145 behind it moves to exactly 145 behind.
        if (deltaAnchorX > 0 && deltaAnchorX <= 145)
            return;

        if (deltaAnchorX < 0)
        {
            rectTransform.anchoredPosition = leader.anchoredPosition;    
        }
        if (deltaAnchorX > 145)
        {
            rectTransform.anchoredPosition = leader.anchoredPosition + Vector2.left * 145;
        }
    }
}
