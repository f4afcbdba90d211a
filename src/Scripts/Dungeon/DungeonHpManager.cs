/*
 * Draws a boss health bar by scaling hpObj's width to remaining over total hp and writing both
 * numbers as text. The full width is read once, on the first UpdateLength call, so the bar must be
 * at full size then.
 */
using UnityEngine;
using UnityEngine.UI;

public class DungeonHpManager : MonoBehaviour {
    public GameObject hpObj;
    public Text Hp;
    public Text percentTXT;
    public int totalHp = 0;
    private float mRemainHp = 0;
    private float maxSize = 0;

    [HideInInspector]
    public int percent
    {
        set
        {
            if (percentTXT != null)
                percentTXT.text = value.ToString() + "%";
        }
    }

    public int remainHp
    {
        get
        { 
            return (int)mRemainHp;
        }
        set
        {
            mRemainHp = value;
        }
	}

    public void UpdateLength()
    {
        if (maxSize == 0)
        {
            maxSize = hpObj.transform.GetComponent<RectTransform>().sizeDelta.x;
        }
        // Example: a full width of 200, remaining 300 and total 1200 give a bar 50 wide.
        Vector2 size = new Vector2(maxSize * (mRemainHp / totalHp), hpObj.GetComponent<RectTransform>().sizeDelta.y);
        hpObj.transform.GetComponent<RectTransform>().sizeDelta = size;
        Hp.text = string.Format("{0}/{1}", remainHp, totalHp);
    }
}
