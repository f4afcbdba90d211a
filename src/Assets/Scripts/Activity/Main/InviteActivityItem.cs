/*
 * Renders one row of the invite list. `Parse` resets the reused pooled row, labels it by step
 * number or friend name, and shows the reward as a prop icon, a money/tili line or a pet icon. The
 * claim button posts the row's step to the server; on success it marks the shared `InviteInfo`
 * rewarded, closes the panel and applies the reward.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Spine.Unity;
using LitJson;

public class InviteActivityItem : MonoBehaviour {

	public Text index;
	public GameObject defaultIcon;
	public HeadImage icon;
	public GameObject description;

	public GameObject prop;
	public Text propText;
	public Image propImg;
	public GameObject moneyAndspin;
	Text des;

	public GameObject pet;
	public Image petImage;
	public Text petText;

	public GameObject hook;
	public GameObject btn;

	private InviteInfo info;

	protected void Awake () {
		((Button)btn.GetComponentInChildren<Button>()).onClick.AddListener(OnBtnClick);
		des = moneyAndspin.GetComponent<Text>();
	}
	
	/// <summary>
	/// Sends the activity id and this row's 1-based step. `Global.loadingActive` is cleared in the
	/// callback whatever the result.
	/// </summary>
	private void OnBtnClick () {
		WWWForm form = new WWWForm();
		form.AddField("id", InviteModel.id);
		form.AddField("step", info.step);
		Global.loadingActive = true;
		HTTP.Submit("action/reward/", form, delegate(JsonData json) {	
			if(JsonUtils.GetInt(json, "ret", int.MinValue) == 0){
				// `info` is the same object held in `InviteModel.datas`, so a rebuilt list shows
				// this row as claimed without a new request.
				info.isRewarded = true;
				InviteActivities.mInstance.close();
				StartCoroutine(PlayReward());
			}else{
				NetUtils.BadNetwork();
			}
			Global.loadingActive = false;
		});
	}

	/// <summary>
	/// A positive "petId" grants only the pet. Otherwise the whole reward object is handed to
	/// `UserProperty.Add`.
	/// </summary>
	IEnumerator PlayReward () {
		int petId = JsonUtils.GetInt(info.reward, "petId", 0);
		if(petId > 0){
			Pet.GainPet(petId); yield break;
		}

		UserProperty.Add(info.reward);
	}

	/// <summary>
	/// All three reward groups are hidden first because pooled rows keep the state of their last
	/// use.
	/// </summary>
	public void Parse(InviteInfo info) {
		prop.SetActive(false);
		moneyAndspin.SetActive(false);
		pet.SetActive(false);
		this.info =info;
		if(string.IsNullOrEmpty(info.uid)){
			index.text = string.Format(Language.GetText("UI.activities.step"), info.step);
		}else{
			index.text = info.name;
		}
		defaultIcon.SetActive(string.IsNullOrEmpty(info.fbpic));
		icon.gameObject.SetActive(!string.IsNullOrEmpty(info.fbpic));
		if(!string.IsNullOrEmpty(info.fbpic)){
			icon.SetHead(0, info.fbpic);
			hook.SetActive(info.isRewarded);
			btn.SetActive(!info.isRewarded);
		}
		bool isVis = !string.IsNullOrEmpty(info.uid);
		if(!info.isRewarded){
			long m =0; int sp=0;
			foreach(string key in info.reward.Keys){
				// Every key other than money, tili and petId writes into the one prop slot, so
				// when several such keys exist only the last one enumerated is shown.
				if(key != "money" && key != "tili" && key!="petId" ){
					propImg.sprite = PropertyUtils.GetSprite(key);
					propImg.SetNativeSize();
					propText.text = string.Format("X {0}", JsonUtils.GetInt(info.reward, key));
					prop.SetActive(true);
				}else{
					if(key == "money"){
						m = JsonUtils.GetLong(info.reward, key);
					}
					if(key == "tili"){
						sp = JsonUtils.GetInt(info.reward, key);
					}
					if(key == "petId" && JsonUtils.GetInt(info.reward, "petId") > 0){
						petImage.sprite = Global.assets.wantedAndPetIcon.sprites[JsonUtils.GetInt(info.reward, "petId")];
						petText.text = string.Format("X 1");
						pet.SetActive(true);
					}
					// Money and tili are combined into one text. For example, money 5000 and tili
					// 10 use the "spins&golds" format with 10 and the formatted 5000; money alone
					// uses "golds".
					if(m > 0 && sp > 0){
						des.text = Utils.Format(Language.GetText("UI.activities.spins&golds"),sp, Utils.FormatNum(m));
					}
					else if(m > 0){
						des.text = Utils.Format(Language.GetText("UI.activities.golds"), Utils.FormatNum(m));
					}
					else if(sp > 0){
						des.text = Utils.Format(Language.GetText("UI.activities.spins"), sp);
					}
					if(m+sp > 0){
						moneyAndspin.SetActive(true);
					}
				}
			}
		}
		description.SetActive(!info.isRewarded);
		hook.SetActive(info.isRewarded);
		// This final state overrides the earlier hook and button settings. The button is shown
		// only for a row with a friend uid that is not yet claimed.
		btn.SetActive(isVis && !info.isRewarded);
	}
}
