/*
 * Drives one row of the attack target list. Assigning data shows the single action button that
 * matches the target type, picks a news line, and fills nick, level, count and head. If the row is
 * the panel's current target, its buttons are grayed and disabled. A click raises
 * AttackSwitchTarget directly or, for type 3, first asks the server and removes the row if the
 * server refuses.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class AttackTargetListItem : MonoBehaviour {

	/// <summary>
	/// These are static, so every row shares them. They must be filled before data is assigned,
	/// because the setter reads them.
	/// </summary>
	public static string[] newsTexts;
	public static string attackNews;
	public static string stealNews;

	public Button[] buttons;
	public Sprite[] buttonSprites;

	public Sprite btnGrays;

	public Text news;
	public Text nick;
	public Text level;

	public Image empty;
	public Text count;

	public HeadImage head;

	private AttackTargetData mData;

    public Sprite[] spImages;
    public GameObject btnIcon;
	
	/// <summary>
	/// Every button calls OnAttack and starts hidden; the data setter later shows only the one
	/// whose index matches the type.
	/// </summary>
	void Awake()
	{
		foreach(Button button in buttons)
		{
			button.onClick.AddListener(OnAttack);
			button.gameObject.SetActive(false);
		}
	}
	
	public AttackTargetData data
	{
		get { return mData; }
		set
		{
			mData = value;
			
			if(mData != null)
			{
				// Type 4 reuses button 1; any other type selects the button with the same index,
				// for example type 2 shows buttons[2].
				int type = mData.type == 4 ? 1 : mData.type;

                // True when the open AttackTargetPanel's current target has this row's uid; that
                // row cannot start another attack on the same player.
                bool nowenemyISMe = false;
                if (AttackTargetPanel.mInstance != null)
                {
                    if (AttackTargetPanel.mInstance.currentTargetUser.uid == mData.uid)
                    {
                        nowenemyISMe = true;
                    }
                }
	
				for(int i = 0; i < buttons.Length; i++)
				{
					buttons[i].gameObject.SetActive(i == type);

                    // The gray state uses the same grey outline for both blue and orange text
                    // effects, and disables the button.
                    if (nowenemyISMe)
                    {
                        buttons[i].GetComponent<Image>().sprite = btnGrays;
                        btnIcon.GetComponent<Image>().sprite = spImages[1];

                        Outline outline = buttons[i].GetComponentInChildren<Outline>();
                        buttons[i].interactable = false;

                        if (outline != null)
                        {
                            Language.TextEffectType effectType = buttons[i].GetComponentInChildren<Language>().effect;
                            if (effectType == Language.TextEffectType.Blue)
                            {
                                outline.effectColor = new Color32(128, 128, 128, 255);
                            }
                            else if (effectType == Language.TextEffectType.Orange)
                            {
                                outline.effectColor = new Color32(128, 128, 128, 255);
                            }
                        }

                    }
                    else
                    {
                        // The normal state restores each button's own sprite and the outline color
                        // that matches its text effect.
                        buttons[i].GetComponent<Image>().sprite = buttonSprites[i];
                        btnIcon.GetComponent<Image>().sprite = spImages[0];
                        Outline outline = buttons[i].GetComponentInChildren<Outline>();
                        buttons[i].interactable = true;

                        if (outline != null)
                        {
                            Language.TextEffectType effectType = buttons[i].GetComponentInChildren<Language>().effect;
                            if (effectType == Language.TextEffectType.Blue)
                            {
                                outline.effectColor = new Color32(26, 89, 155, 255);
                            }
                            else if (effectType == Language.TextEffectType.Orange)
                            {
                                outline.effectColor = new Color32(215, 106, 18, 255);
                            }
                        }
                    }
				}

                // During the guide, a type 1 row's button becomes the guide's click and mask
                // target under the RevengeButton key.
                if (mData.type == 1 && Global.userData.guide != 0)
                {
                    NewbieGuide.SetClickTarget("RevengeButton", buttons[mData.type].transform);
                    NewbieGuide.SetMaskTarget("RevengeButton", buttons[mData.type].transform as RectTransform, Vector2.one * 2.0f);
                }
				
				// News priority: a wanted source name comes first, then a random line for types 2
				// and 4, then the attack note if attackCount > 0, then the steal note if
				// stealMoney > 0, and otherwise a random line.
				string newsText;
				if(!string.IsNullOrEmpty(mData.srcname))
				{
					if(mData.srcuid == Global.userData.uid)
					{
						newsText = Language.GetText("AttackTarget.wantedMySelf");
					}
					else
					{
						newsText = string.Format(Language.GetText("AttackTarget.wanted"), mData.srcname);
					}
				}
				else if(mData.type == 2 || mData.type == 4)
				{
					// The integer Random.Range excludes its upper bound, so the index runs from 0
					// to Length - 1.
					newsText = newsTexts[UnityEngine.Random.Range(0, newsTexts.Length)];
				}
				else if(mData.attackCount > 0)
				{
					newsText = attackNews;
				}
				else if(mData.stealMoney > 0)
				{
					newsText = stealNews;
				}
				else
				{
					newsText = newsTexts[UnityEngine.Random.Range(0, newsTexts.Length)];
				}
				
				news.text = newsText;
				nick.text = mData.nick;

                nick.GetComponent<VIPName>().SetVIPStatus(value.isVIP);

				level.text = mData.level.ToString();
				empty.enabled = mData.isShowEmpty;
				count.text = mData.attackCount.ToString();

				head.SetHead(mData.head, mData.headUrl);
			}
		}
	}
	
	/// <summary>
	/// Type 3 targets must be confirmed by the server first; every other type switches target
	/// immediately with this row's data.
	/// </summary>
	void OnAttack()
	{
		if(data.type == 3) // 通缉的特殊处理
		{
			RequestWanted();
		}
		else
		{
			EventCenter.Invoke("AttackSwitchTarget", mData);
		}
	}
	
	/// <summary>
	/// Sends the source and target uids while the loading overlay is shown, and hides the overlay
	/// as soon as the reply arrives. A ret of 0 switches target, any other ret shows an error and
	/// deletes this row, and a reply without ret is treated as a network failure.
	/// </summary>
	void RequestWanted()
	{
		Global.loadingActive = true;
		
		WWWForm form = new WWWForm();
		form.AddField("srcuid", mData.srcuid);
		form.AddField("dstuid", mData.uid);
		HTTP.Submit("tongji/get/", form, delegate(JsonData json){
			Global.loadingActive = false;
			JsonData data = JsonUtils.GetJson(json, "ret");
			if(data != null)
			{
				if(JsonUtils.ToInt(data) == 0)
				{
					EventCenter.Invoke("AttackSwitchTarget", mData);
				}
				else
				{
					UIWantedError.Show(string.Format(Language.GetText("UI.Wanted.Change"), Utils.ShortenNick(nick.text)));
					AttackTargetPanel.DeleteData(this.data, gameObject);
				}
			}
			else
			{
				NetUtils.BadNetwork();
			}
		});
	}
}
