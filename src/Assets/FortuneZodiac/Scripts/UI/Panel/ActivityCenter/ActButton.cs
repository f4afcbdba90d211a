/*
 * A single activity's button inside the expandable list. ActivityCenter creates it, and Init
 * assigns its ActData and icon. On each broadcast, updateData either destroys the button once the
 * activity is done and not permanent, or refreshes its visibility and red point. Clicks go to the
 * base class's panel-opening logic.
 */
using System;
using UnityEngine;


public class ActButton : ActBtnBase
{
    /// <summary>
    /// Typed view of the base _data; it yields null if the assigned data is not ActData.
    /// </summary>
    new ActData data { get { return _data as ActData; } set { _data = value; } }
    void Start()
    {
        var btn = transform.FindChild("Button").GetComponent<UnityEngine.UI.Button>();
        btn.onClick.AddListener(Onclick);
        var point = transform.FindChild("redPoint") as RectTransform;
        point.gameObject.SetActive(false);
        point.anchoredPosition = new Vector2(30, 29.5f);
        // disable bg
        transform.FindChild("bg").gameObject.SetActive(false);
    }
    void Onclick()
    {
        OnBtnClick();
    }
    public void Init (ActData data)
    {
        _data = data;
        ChangeIconAndContent();
    }

    public override bool updateData ()
    {
        if (!base.updateData())
            return false;
        // Finished, non-permanent activities remove their button entirely and report false.
        if (data.isDone && !data.permanent)
        {
            Destroy(gameObject);
            return false;
        }
        gameObject.SetActive(data.isShow);
        if (data.id.Equals("invite"))
        {
            // The invite red point is forced on until a click stores a date value that is not
            // older than Utils.GetDate().
            if (!PlayerPrefs.HasKey("InviteActionData") ||
                PlayerPrefs.GetInt("InviteActionData") < Convert.ToInt32(Utils.GetDate()))
            {
                data.notice = true;
            }
        }
        transform.FindChild("redPoint").gameObject.SetActive(data.notice);
        if (data.notice)
        {
            // Only the dungeon id has a notice event, which passes this button's world position to
            // DungeonBeInvite listeners.
            ActiveNoticeEvent();
        }
        return true;
    }

    void ActiveNoticeEvent()
    {
        switch (data.id)
        {
            case "dungeon":
                EventCenter.Invoke("DungeonBeInvite", transform.position);
                break;
            default:
                break;
        }
    }
}
