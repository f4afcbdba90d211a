/*
 * Leaderboard row view whose data setter pushes a LeaderboardData into all its widgets. Ranks 1 to
 * 3 hide the rank text and show rankHead[0] to rankHead[2] at native size, while other ranks show
 * the number. The static rankHead array is filled by LeaderboardPanel.Awake, so it must be set
 * before any row receives data.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardListItem : MonoBehaviour {
    public static Sprite[] rankHead;
    public HeadImage headImg;
    public Text rank;
    public Text nick;
    public Text vlaue;
    public Image top3;
    public Image bg;
    public bool isVIP;

    private LeaderboardData mData;
    public LeaderboardData data
    {
        get
        {
            return mData;
        }
        set
        {
            mData = value;
            // Assigning null stores it but leaves the widgets showing the previous row.
            if (mData != null)
            {
                // The font size is 90 for ranks below 100 and 75 for larger ranks.
                if (mData.rank < 10) rank.fontSize = 90;
                else if (mData.rank < 100) rank.fontSize = 90;
                else rank.fontSize = 75;
                switch (mData.rank)
                {
                    case 1:
                        top3.gameObject.SetActive(true);
                        top3.sprite = rankHead[0];
                        rank.enabled = false;
                        top3.SetNativeSize();
                        break;
                    case 2:
                        top3.gameObject.SetActive(true);
                        top3.sprite = rankHead[1];
                        rank.enabled = false;
                        top3.SetNativeSize();
                        break;
                    case 3:
                        top3.gameObject.SetActive(true);
                        top3.sprite = rankHead[2];
                        rank.enabled = false;
                        top3.SetNativeSize();
                        break;
                    default:
                        top3.gameObject.SetActive(false);
                        rank.enabled = true;
                        break;
                }
                rank.text = mData.rank.ToString();
                this.isVIP = value.isVIP;
                nick.text = mData.nick;
                nick.GetComponent<VIPName>().SetVIPStatus(this.isVIP);
                // Values of type 1 go through Utils.FormatNum after a cast to long; all other
                // types print the raw value.
                if (mData.type == 1)
                {
                    vlaue.text = Utils.FormatNum((long)mData.value);
                }
                else
                {
                    vlaue.text = mData.value.ToString();
                }

                headImg.SetHead(mData.head, mData.headUrl);
            }
        }
    }
}
