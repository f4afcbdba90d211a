/*
 * Shows a fading tip about a pet identified by id. Show loads the prefab on first use, and its
 * Awake stores the shared instance and finds its parts. ShowPanel then fills the name, skill and
 * unlock texts and fades the container in, registering Hide as the close action. Hide fades out
 * and destroys the object. The go button also hides the pet window and, after a delay, opens a
 * screen chosen by the id.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Holoville.HOTween;

public class UIPetUnlockTip : MonoBehaviour
{
    static UIPetUnlockTip unlockTip;
    int id;

    CanvasGroup canvasGroup;
    Text boxName;
    [SerializeField]
    LayoutElement[] leTitle;
    [SerializeField]
    LayoutElement[] leContent;
    Button btnGo;
    static GameAssetRequest request;

    void Awake()
    {
        unlockTip = this;
        canvasGroup = transform.FindChild("container").GetComponent<CanvasGroup>();
        boxName = canvasGroup.transform.FindChild("box/name").GetComponent<Text>();
        btnGo = canvasGroup.transform.FindChild("box/btnGo").GetComponent<Button>();
        canvasGroup.alpha = 0;
        btnGo.onClick.AddListener(OnBtnClick);
        transform.GetComponentInChildren<Button>().onClick.AddListener(Hide);
    }

    void OnBtnClick()
    {
        Hide();
        UIPet.Hide();

        BackInfo info = new BackInfo(this.transform.name);
        info.isCleanList = true;
        EventCenter.Invoke("CloseWindow", info);

        CoroutineProxy.Start(ShowAnother(id));
    }

    /// <summary>
    /// Ids 1 and 2 open the friends route or the shop after half a second, and id 3 passes the
    /// delay to InviteActivities.show. Other ids open nothing.
    /// </summary>
    IEnumerator ShowAnother(int id)
    {
        switch (id)
        {
            case 1:
                yield return new WaitForSeconds(0.5f);
                FriendsController.GetInstance().Route();
                break;
            case 2:
                yield return new WaitForSeconds(0.5f);
                UIShop.Show(-1);
                break;
            case 3:
                CoroutineProxy.Start(InviteActivities.show(0.5f));
                break;
        }
    }

    void Hide()
    {
        HOTween.Kill(canvasGroup);
        // Because the object is destroyed after the fade, the next Show finds unlockTip equal to
        // null under Unity's destroyed-object comparison and instantiates the tip again.
        HOTween.To(canvasGroup, 0.5f, new TweenParms().Prop("alpha", 0)
                   .OnComplete(() => { Destroy(gameObject); }));

        BackInfo info = new BackInfo(this.transform.name);
        EventCenter.Invoke("CloseWindow", info);
    }

    public static IEnumerator Show(int id, bool isShowBtn = false)
    {
        Global.locked = true;
        if (unlockTip == null)
        {
            request = GameAssets.LoadAsync<GameObject>("PetSkill/UI_PetUnlockTip");
            yield return request;
            Instantiate(request.asset);
        }
        unlockTip.ShowPanel(id, isShowBtn);
        Global.locked = false;
    }

    void ShowPanel(int id, bool isShowBtn)
    {
        this.id = id;
        // Init runs as its own coroutine, so the go button's visibility is set a frame after the
        // fade-in starts.
        CoroutineProxy.Start(Init(isShowBtn));

        canvasGroup.gameObject.SetActive(true);
        this.transform.SetAsLastSibling();
        HOTween.Kill(canvasGroup);
        HOTween.To(canvasGroup, 0.5f, new TweenParms().Prop("alpha", 1));

        BackInfo info = new BackInfo(this.transform.name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);
    }

    IEnumerator Init(bool isShowBtn)
    {
        boxName.text = Language.GetText("Pet.name" + id);
        // Every title takes the widest title's preferred width, and both contents get the rest of
        // a 500-unit row; titles 120 and 90 wide give all titles 120 and contents 380.
        float width = 0;
        foreach (LayoutElement le in leTitle)
        {
            Text txt = le.GetComponent<Text>();
            if (txt.preferredWidth > width)
            {
                width = txt.preferredWidth;
            }
        }
        foreach (LayoutElement le in leTitle)
        {
            le.preferredWidth = width;
        }

        leContent[0].preferredWidth = 500 - width;
        leContent[0].GetComponent<Text>().text = Language.GetText("Pet.skill" + id);
        leContent[1].preferredWidth = 500 - width;
        leContent[1].GetComponent<Text>().text = Language.GetText("Pet.Unlock" + id);
        yield return 0;

        // Ids 4 to 6 hide the go button even when the caller asked for it.
        switch (id)
        {
            case 4:
            case 5:
            case 6:
                isShowBtn = false;
                break;
        }
        btnGo.gameObject.SetActive(isShowBtn);
    }

    void OnDestroy()
    {
        request.Unload();
    }
}
