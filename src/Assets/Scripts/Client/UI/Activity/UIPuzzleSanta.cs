/*
 * Shows the Christmas puzzle-event window and lets the player claim its pieces. Show fills the
 * detail lines from language keys and sets the button from the static beClaim flag. It also writes
 * the event dates and registers with the window stack. Claim posts a check request. On success it
 * sets beClaim, sums the piece counts from every returned entry into one table, closes this window
 * and passes the table to UIPuzzlePieceGet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

public class UIPuzzleSanta : MonoBehaviour
{
    static UIPuzzleSanta mInstance;

    public Popup popup;
    public Text[] details;
    public Text date;
    /// <summary>
    /// true means already claimed: the button uses sp[0], shows the claimed text and its Button is
    /// disabled.
    /// </summary>
    public static bool beClaim = true;
    public Sprite[] sp;
    public Image btnImg;
    public Text btnText;

    static GameAssetRequest request; 

    public static IEnumerator Init()
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleSanta");
            yield return request;
            mInstance = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<UIPuzzleSanta>();
        }
        yield return mInstance.Show();
    }

    IEnumerator Show()
    {
        int i = 0;
        // Reads Detail0, Detail1 and so on until a key is missing; keys past the end of the
        // details array are skipped.
        while (Language.ContainsKey("UI.Puzzle.Santa.Detail" + i.ToString()))
        {
            if (i < details.Length)
            {
                details[i].text = Language.GetText("UI.Puzzle.Santa.Detail" + i.ToString());
            }
            i++;
        }
        btnImg.sprite = beClaim ? sp[0] : sp[1];
        btnText.text =Language.GetText(beClaim ? "Common.hasClaim" : "Common.claim");
        btnImg.GetComponent<Button>().enabled = !beClaim;

        date.text = Language.GetText("UI.Puzzle.Santa.Deadline") + ActivityModule.mInstance.extDatas["christmas"].start + "-" + ActivityModule.mInstance.extDatas["christmas"].end;
        BackInfo info = new BackInfo(mInstance.name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);

        yield return popup.Show(true);
        EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "christmas", "notice", false));
    }


    public void Hide()
    {
        StartCoroutine(HidePanel());
    }

    IEnumerator HidePanel()
    {
        BackInfo info = new BackInfo(mInstance.name);
        info.isCleanList = true;
        EventCenter.Invoke("CloseWindow", info);
        yield return popup.Hide(true);
    }

    public void Claim()
    {
        // Does nothing once claimed, so a second tap sends no request.
        if(beClaim == false)
        {
            StartCoroutine(ClaimCoroutine());
        }
    }

    IEnumerator ClaimCoroutine()
    {
        Global.loadingActive = true;

        WWWForm form = new WWWForm();
        form.AddField("_checkType", "christmas");
        HTTPOperation operation = HTTP.Submit("pic/check/", form);
        yield return operation;
        Global.loadingActive = false;

        JsonData json = operation.GetJsonData();
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
        {
            beClaim = true;
            JsonData[] list = JsonUtils.GetArray(json, "data");
            Hashtable hash = new Hashtable();
            foreach (JsonData item in list)
            {
                foreach (string key in item.Keys)
                {
                    // Keys are piece numbers as strings; int.Parse throws on a non-numeric key.
                    int num = int.Parse(key);
                    if (hash.ContainsKey(num))
                    {
                        // Counts for the same piece add up across entries: entries {"2":1} and
                        // {"2":3} give hash[2] = 4.
                        hash[num] = (int)hash[num] + (int)item[num.ToString()];
                    }
                    else
                    {
                        hash.Add(num, (int)item[num.ToString()]);
                    }
                }
            }
            // This window closes before the piece popup opens, and the coroutine waits for the
            // whole piece sequence to finish.
            yield return HidePanel();
            yield return UIPuzzlePieceGet.Init(hash);
        }
        else
        {
            NetUtils.BadNetwork();
            yield break;
        }
    }

    void OnDestroy()
    {
        request.Unload();
    }
}
