/*
 * Shows one ship entry in the map chest-delivery list. Its visuals are three groups of child
 * elements: ship, catch and choose. Each group keeps at most one element active. Each property
 * setter hides the element recorded by that group's last index and then activates the one for the
 * new value. SetStatus turns one ChooseStatus into a matching set of all three groups. InitData
 * fills the money and catch texts and leaves visibility unchanged. ClickAnimation briefly enlarges
 * the ship marker and then shrinks it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Map 中小船探险 交付宝箱 时的 元素
/// </summary>
public class UIShipElement : MonoBehaviour
{
    //船标识
    [SerializeField]
    private Transform ships;
    /// <summary>
    /// Index 0 is the black-and-white ship, index 1 the coloured one.
    /// </summary>
    [SerializeField]
    private Transform[] shipsElement;

    //渔获量
    [SerializeField]
    private Transform fishing;
    /// <summary>
    /// Index 0 is used for buying, index 1 for bought. Each element's child 0 holds a Text.
    /// </summary>
    [SerializeField]
    private Transform[] fishingElement;

    [SerializeField]
    private Transform choose;
    /// <summary>
    /// Indices 0 to 4 match gou, canBuy, canNotBuy, lackOfLevel and freeBuy. Indices 1 to 3 also
    /// carry Text components for the price.
    /// </summary>
    [SerializeField]
    private Transform[] chooseElement;

    //说明
    [SerializeField]
    private Transform[] days;

    ShipStatus mShipStatus;
    FishyieldColor mfishyieldColor;
    ChooseStatus mChoose;

    /// <summary>
    /// -1 means no element of that group has been shown yet, so nothing needs hiding.
    /// </summary>
    private int shipsLastIndex = -1;
    private int fishingLastIndex = -1;
    private int chooseLastIndex = -1;

    /// <summary>
    /// The previous element is hidden before the switch. A value with no case leaves the group with
    /// nothing visible. Example: colour then blackandwhite hides [1], shows [0] and stores 0.
    /// </summary>
    protected ShipStatus ShipStatus
    {
        get { return mShipStatus; }
        set
        {
            if (shipsLastIndex != -1)
            {
                shipsElement[shipsLastIndex].gameObject.SetActive(false);
            }
            mShipStatus = value;
            switch (mShipStatus)
            {
                case ShipStatus.blackandwhite:
                    shipsElement[0].gameObject.SetActive(true);
                    shipsLastIndex = 0;
                    break;
                case ShipStatus.colour:
                    shipsElement[1].gameObject.SetActive(true);
                    shipsLastIndex = 1;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Same hide-then-show pattern as ShipStatus, over the two fishing elements.
    /// </summary>
    protected FishyieldColor FishyieldColor
    {
        get { return mfishyieldColor; }
        set
        {
            if (fishingLastIndex != -1)
            {
                fishingElement[fishingLastIndex].gameObject.SetActive(false);
            }
            mfishyieldColor = value;
            switch (mfishyieldColor)
            {
                case FishyieldColor.buying:
                    fishingElement[0].gameObject.SetActive(true);
                    fishingLastIndex = 0;
                    break;
                case FishyieldColor.bought:
                    fishingElement[1].gameObject.SetActive(true);
                    fishingLastIndex = 1;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Same hide-then-show pattern over the five choose elements. Each enum value maps to the index
    /// of the same position.
    /// </summary>
    protected ChooseStatus Choose
    {
        get { return mChoose; }
        set
        {
            if (chooseLastIndex != -1)
            {
                chooseElement[chooseLastIndex].gameObject.SetActive(false);
            }
            mChoose = value;
            switch (mChoose)
            {
                case ChooseStatus.gou:
                    chooseElement[0].gameObject.SetActive(true);
                    chooseLastIndex = 0;
                    break;
                case ChooseStatus.canBuy:
                    chooseElement[1].gameObject.SetActive(true);
                    chooseLastIndex = 1;
                    break;
                case ChooseStatus.canNotBuy:
                    chooseElement[2].gameObject.SetActive(true);
                    chooseLastIndex = 2;
                    break;
                case ChooseStatus.lackOfLevel:
                    chooseElement[3].gameObject.SetActive(true);
                    chooseLastIndex = 3;
                    break;
                case ChooseStatus.freeBuy:
                    chooseElement[4].gameObject.SetActive(true);
                    chooseLastIndex = 4;
                    break;
                default:
                    break;
            }
        }
    }


    /// <summary>
    /// The localized text is cut from its first '/' onward, so "x/day" would show "/day". The text
    /// must contain '/' for the cut to work. The same string goes into every entry of days.
    /// </summary>
    private void Start()
    {
        string str = Language.GetText("Map.DailyMoneyForm");
        string str1 = str.Substring(str.IndexOf('/'));
        for (int i = days.Length - 1; i >= 0; i--)
        {
            days[i].GetComponent<Text>().text = str1;
        }
    }

    /// <summary>
    /// Drops the serialized references when the element is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        ships = null;
        shipsElement = null;
        fishing = null;
        fishingElement = null;
        choose = null;
        chooseElement = null;
        days = null;
    }


    private void Update()
    {
    }


    /// <summary>
    /// 设置金币数量
    /// </summary>
    /// <param name="money"></param>
    private void SetMoney(int money)
    {
        // Only the canBuy, canNotBuy and lackOfLevel elements get the price. The gou and freeBuy
        // elements are left untouched.
        for (int i = 1; i < 4; i++)
        {
            chooseElement[i].GetComponent<Text>().text = Utils.FormatNum(money);
        }
    }

    /// <summary>
    /// 设置渔获量
    /// </summary>
    /// <param name="reward"></param>
    private void SetReward(int reward)
    {
        // Both catch variants get the same number, so switching between buying and bought keeps
        // the value shown.
        for (int i = 0; i < 2; i++)
        {
            fishingElement[i].GetChild(0).GetComponent<Text>().text = Utils.FormatNum(reward);
        }
    }

    /// <summary>
    /// 初始化数据
    /// </summary>
    /// <param name="shipInfo"></param>
    public void InitData(ShipInfo shipInfo)
    {
        // Fills texts only. Callers set visibility separately through SetStatus.
        SetMoney(shipInfo.Money);
        SetReward(shipInfo.Reward);
    }

    /// <summary>
    /// lackOfLevel is the only case that uses the black-and-white ship, and gou is the only one
    /// that uses the bought catch colour.
    /// </summary>
    public void SetStatus(ChooseStatus choose)
    {
        switch (choose)
        {
            case ChooseStatus.gou:
                //正常,已经完成
                ShipStatus = ShipStatus.colour;
                FishyieldColor = FishyieldColor.bought;
                Choose = ChooseStatus.gou;
                break;
            case ChooseStatus.canBuy:
                //正常,可以购买
                ShipStatus = ShipStatus.colour;
                FishyieldColor = FishyieldColor.buying;
                Choose = ChooseStatus.canBuy;
                break;
            case ChooseStatus.canNotBuy:
                //不能购买
                ShipStatus = ShipStatus.colour;
                FishyieldColor = FishyieldColor.buying;
                Choose = ChooseStatus.canNotBuy;
                break;
            case ChooseStatus.lackOfLevel:
                //灰色,不可选中
                ShipStatus = ShipStatus.blackandwhite;
                FishyieldColor = FishyieldColor.buying;
                Choose = ChooseStatus.lackOfLevel;
                break;
            case ChooseStatus.freeBuy:
                //免费
                ShipStatus = ShipStatus.colour;
                FishyieldColor = FishyieldColor.buying;
                Choose = ChooseStatus.freeBuy;
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// 点击获取奖励动画
    /// </summary>
    /// <returns></returns>
    public IEnumerator ClickAnimation()
    {
        // Each wait matches its 0.2 s tween: the first grows the marker to 1.2, the second returns
        // it to 1. The coroutine ends about 0.4 s after starting, when the shrink is done.
        HOTween.To(ships, 0.2f, new TweenParms().Prop("localScale", Vector3.one * 1.2f).OnComplete((TweenDelegate.TweenCallback)(() => { })));
        yield return new WaitForSeconds(0.2f);
        HOTween.To(ships, 0.2f, new TweenParms().Prop("localScale", Vector3.one).OnComplete((TweenDelegate.TweenCallback)(() => { })));
        yield return new WaitForSeconds(0.2f);
    }

}
