/*
 * One day tile of the daily bonus list. Parse takes that day's reward table and sets the
 * background and either the hook or the claim button from the two flags. It then shows the
 * reward's icon, amount, label and tooltip text, all chosen by reward kind. The claim button posts
 * dailybonus/reward. On success it marks the tile claimed, closes the bonus panel, sets the
 * model's rewarded flag, waits for the user data update and grants a pet if the response has one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyBonusItem : MonoBehaviour
{
    public Image icon;
    public Text dayIndex;
    public Text num;
    public Text numText;
    public GameObject hook;
    public Button claim;
    [SerializeField]
    private Image bg;
    [SerializeField]
    private Sprite bgRed;
    [SerializeField]
    private Sprite bgBlue;
    [SerializeField]
    private Sprite bgGreen;

    [SerializeField]
    private Sprite starFish;
    [SerializeField]
    private Sprite elecEel;

    private string reward;
    /// <summary>
    /// Tooltip data under the desc key; rebuilt on each Parse and left without desc for kinds that
    /// set none.
    /// </summary>
    private Hashtable hash;

    void Awake()
    {
        claim.onClick.AddListener(OnBtnClick);
    }

    public void Parse(Hashtable ht, int index, bool isShowHook, bool isShowBtn)
    {
        // The zero-based index becomes the day number in the UI.dailybonus.day text key; for
        // example, index 0 uses day1.
        index++;
        SetCanClaimAndBG(isShowHook, isShowBtn);
        hash = new Hashtable();
        // Only the first reward key is used. ht is replaced by that reward's own table, which
        // holds img and num.
        foreach (string _reward in ht.Keys)
        {
            reward = _reward;
            ht = (Hashtable)ht[reward];

            // The icon is the shop sprite named by img, drawn at 56% of its native size.
            icon.sprite = Global.assets.shopAssets.GetSprite((string)ht["img"]);
            icon.SetNativeSize();
            icon.transform.localScale = Vector3.one;
            icon.GetComponent<RectTransform>().sizeDelta *= 0.56f;
            num.color = new Color(1, 0.9412f, 0);
            numText.color = new Color(1, 0.9412f, 0);
            switch (reward)
            {
                case "dungeongun":
                    numText.gameObject.SetActive(true);
                    numText.text = Language.GetText(string.Format("PropName.{0}", reward));
                    // The (long) unboxing needs num to be stored as a long, or it throws.
                    num.text = string.Format("X {0}", (long)ht["num"]);
                    hash.Add("desc", PropertyUtils.GetDescribe4Shop("dungeongun"));
                    break;
                case "summon":
                    numText.gameObject.SetActive(true);
                    numText.text = Language.GetText(string.Format("PropName.{0}", reward));
                    num.text = string.Format("X {0}", (long)ht["num"]);
                    hash.Add("desc", PropertyUtils.GetDescribe4Shop("summon"));
                    break;
                case "fish":
                    numText.gameObject.SetActive(true);
                    numText.text = Language.GetText(string.Format("PropName.{0}", reward));
                    num.text = string.Format("X {0}", (long)ht["num"]);
                    num.color = Color.white;
                    hash.Add("desc", PropertyUtils.GetDescribe4Shop("fish"));
                    break;
                case "heart":
                    numText.gameObject.SetActive(true);
                    numText.text = Language.GetText(string.Format("PropName.{0}", reward));
                    num.text = string.Format("X {0}", (long)ht["num"]);
                    hash.Add("desc", PropertyUtils.GetDescribe4Shop("heart"));
                    break;
                case "tongjiling":
                    numText.gameObject.SetActive(true);
                    numText.text = Language.GetText(string.Format("PropName.{0}", reward));
                    num.text = string.Format("X {0}", (long)ht["num"]);
                    hash.Add("desc", PropertyUtils.GetDescribe4Shop("tongjiling"));
                    break;
                case "petId":
                    // For petId, num is the pet id. Ids 2 and 5 get their own sprite and skill
                    // description; other ids keep the shop icon with no description. The icon is
                    // resized again for the new sprite.
                    int id = System.Convert.ToInt32(ht["num"]);
                    switch (id)
                    {
                        case 2:
                            icon.sprite = elecEel;
                            hash.Add("desc", Language.GetText("Pet.skill2"));
                            break;
                        case 5:
                            icon.sprite = starFish;
                            hash.Add("desc", Language.GetText("Pet.skill5"));
                            break;
                    }
                    icon.SetNativeSize();
                    icon.GetComponent<RectTransform>().sizeDelta *= 0.56f;
                    numText.gameObject.SetActive(true);
                    numText.text = Language.GetText("UI.dailybonus.NewPet");
                    num.text = string.Empty;
                    break;
                case "tili":
                    numText.gameObject.SetActive(false);
                    num.text = string.Format("X {0}", (long)ht["num"]);
                    break;
                case "money":
                    numText.gameObject.SetActive(false);
                    num.text = string.Format("{0}{1}", "$", Utils.FormatNum((long)ht["num"]));
                    break;
                case "vip":
                    numText.gameObject.SetActive(false);
                    num.text = string.Format("{0}{1}", "VIP X ", Utils.FormatNum((long)ht["num"]));
                    // The vip description format is filled with the fixed values 30 and 10.
                    hash.Add("desc", string.Format(PropertyUtils.GetDescribe4Shop("vip"), 30, 10));
                    break;
                default:
                    numText.gameObject.SetActive(false);
                    num.text = string.Format("{0}{1}", "X ", Utils.FormatNum((long)ht["num"]));
                    break;
            }
            dayIndex.text = Language.GetText(string.Format("UI.dailybonus.day{0}", index));
            break;
        }
    }

    private void SetCanClaimAndBG(bool isShowHook, bool isShowBtn)
    {
        // A hooked tile is red, a claimable one green and the rest blue; the hook wins if both
        // flags are set.
        hook.SetActive(isShowHook);
        claim.gameObject.SetActive(isShowBtn);

        if (isShowHook)
            bg.sprite = bgRed;
        else if (isShowBtn)
            bg.sprite = bgGreen;
        else
            bg.sprite = bgBlue;

    }

    private void OnBtnClick()
    {
        CoroutineProxy.Start(Reward());
    }

    private IEnumerator Reward()
    {
        // The button is disabled during the request and re-enabled afterwards, whatever the
        // result.
        claim.interactable = false;
        Global.loadingActive = true;
        var operation = HTTP.Submit("dailybonus/reward");

        yield return operation;

        var json = operation.GetJsonData();
        claim.interactable = true;
        Global.loadingActive = false;

        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
        {
            SetCanClaimAndBG(true, false);
            GetComponentInParent<UIDailyBonus>().Hide();

            UIDailyBonus.model.rewarded = true;
            UIDailyBonus.model.UpdateNotice();

            // The pet is granted only after the user data update has completed.
            yield return UserProperty.Update(json).WaitForCompletion();


            if (json.Keys.Contains("pet"))
            {
                json = JsonUtils.GetJson(json, "pet");
                Pet.GainPet(JsonUtils.GetInt(json, "id", 0));
            }
        }
        else
        {
            NetUtils.BadNetwork();
        }
    }

    public void ShowDesc()
    {
        // Does nothing for tiles without a description or before Parse has run.
        if (hash != null && hash.ContainsKey("desc"))
        {
            transform.GetComponentInParent<UIDailyBonus>().ShowDesc(hash, transform);
        }
    }
}
