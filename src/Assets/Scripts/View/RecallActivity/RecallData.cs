using UnityEngine;
using System.Collections;

//////////////////////////////////////////////////////////////
//*-------------------------------------------             //
//*  Item that Recall send to client                        //
//*  A time save a string like "gold", it's index is more or less 100,       //
//*  So I use a object save type and count                 //
//*------------------------------------------------       //
//////////////////////////////////////////////////////////////
public class RecallRewardItem
{
    /// <summary>
    /// Key passed to PropertyUtils.GetSprite to pick the icon.
    /// </summary>
    public string type;
    /// <summary>
    /// Shown as plain text next to the icon.
    /// </summary>
    public int number;
}


//////////////////////////////////////////////////////////////
//*-------------------------------------------             //
//*  recall reward                                         //
//*------------------------------------------------       //
//////////////////////////////////////////////////////////////
public class RecallReward
{
    /// <summary>
    /// Every entry is cast to RecallRewardItem when shown, so no other type may be stored here.
    /// </summary>
    public ArrayList objects;  // reward items in list
    public int canReward;      // 1 can 0 not
}



//////////////////////////////////////////////////////////////
//*-------------------------------------------             //
//*  Save all data about recall                             //
//*------------------------------------------------       //
//////////////////////////////////////////////////////////////
public class RecallData
{
    /// <summary>
    /// An untyped list, so callers must know the element type when they read it.
    /// </summary>
    public ArrayList friendsList;     // show the list friend in the pannel
    public int callReward;            // 0 not can  1 can
    public int backReward;            // 0 not can  1 can
    public int succCallCount;         // is a number that how many friends call
    public int round;               // every five days plus 1
    public int day;                 // recall count down time(every time is the same, only can be change in server)
    public int len;                 // Because text is not exist in language file, so save it only
    public int max;                 // max count a day
    public int build;
    public bool clickedRecallBtn;   // clicked recall btn and send the sms or weixin, if true, show the tip

    /// <summary>
    /// Each entry is one RecallReward that RecallActivityReward.Show can display.
    /// </summary>
    public RecallReward[] recallRewards;    // All reward
    public bool isCall;                  // Is a new player call a user
}
