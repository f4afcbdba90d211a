using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 在线时长活动礼包的一项
/// </summary>
public class UIOnlineItem : MonoBehaviour {

    [SerializeField]
    private Text num;
    // 项背景图
    private Image bg;
    // 道具图
    private Image icon;

    // 这一项的索引值
    private int index;

    // Use this for initialization
    void Awake() {
        bg = GetComponent<Image>();
        icon = transform.FindChild("icon").GetComponent<Image>();
    }

    /// <summary>
    /// 每次UI打开时，初始化为第一个状态
    /// </summary>
    void OnEnable() {
        // Resets the item to the highlighted colours without the sound, so a reopened list starts
        // from a known state until UpdateState runs.
        Focus(false);
    }

    /// <summary>
    /// 装入一个奖励信息
    /// </summary>
    /// <param name="data"></param>
    public void Parse(OnlineReward data) {
        index = data.index;
        icon.sprite = data.icon;
        icon.SetNativeSize();
        // Amounts of 10000 and above are shown in thousands with a K suffix. Smaller amounts are
        // shown as they are.
        num.text = data.num >= 10000 ? string.Format("{0}K", data.num / 1000) : data.num.ToString();

        // Any type other than "tili" or "money" counts as an item. Items get an "X" prefix, e.g.
        // "X5", and a slightly larger icon scale.
        if (data.type != "tili" && data.type != "money") { // 道具奖励
            num.text = string.Format("X{0}", num.text);
            // 设置缩放比例
            icon.transform.localScale = Vector3.one * 0.7f;
        } else { // 金币或体力奖励
            icon.transform.localScale = Vector3.one * 0.65f;
        }
    }

    /// <summary>
    /// 更新当前项状态
    /// </summary>
    /// <param name="index"></param>
    public void UpdateState(int index) {
        // Only the item whose index matches is highlighted and plays the sound. Every other item
        // is greyed.
        if (index == this.index) { // 当前在线项
            Focus(true);
        } else { // 非当前项
            LosingFocus();
        }
    }

    /// <summary>
    /// 设置选中状态
    /// </summary>
    /// <param name="isPlay"></param>
    private void Focus(bool isPlay) {
        bg.color = icon.color = num.color = Color.white;
        if (isPlay) {
            AudioPlayer.Play("olTime.mp3");
        }
    }

    /// <summary>
    /// 设置未选中状态
    /// </summary>
    private void LosingFocus() {
        bg.color = icon.color = num.color = Color.gray;
    }
}
