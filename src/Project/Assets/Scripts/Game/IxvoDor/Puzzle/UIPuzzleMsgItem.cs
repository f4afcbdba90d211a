/*
 * One message row: its setters write the values straight into the row's text, icon, VIP and head
 * widgets, so the order in which they are set matters.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPuzzleMsgItem : MonoBehaviour 
{
	public Sprite[] sp;
	private int Id;//拼图ID
	public int headId;
	private int mType;

	[HideInInspector]
	public int picId
    {
		get{return Id;}
		set{Id = value;}
	}

	[HideInInspector]
    public string username
    {
		set
		{
			// The template is chosen by type (1 uses "news", any other value "news0") and picId is
			// inserted, so type and picId must be set before username.
			news.text = string.Format(type==1?Language.GetText("UI.Puzzle.msg.news"):Language.GetText("UI.Puzzle.msg.news0"),value,picId);
		}		
	}

	[HideInInspector]
    public string farFromNow
    {
		set
		{
			time.text = value;
		}	
	}

	[HideInInspector]
    public bool isVip
    {
		set{vip.SetVIPStatus(value);}	
	}

	[HideInInspector]
    public string headUrl
    {
        // Uses headId, which must already be set.
        set{head.SetHead(headId,value);}
	}

	[HideInInspector]
    public int type
    {
		set
		{
			mType = value;
			// Type 1 shows sp[0] and any other type shows sp[1].
			if(value == 1)
			{
				sentType.sprite = sp[0];			
			}
			else
			{
				sentType.sprite = sp[1];						
			}
			
			sentType.SetNativeSize();
		}

		get
		{
			return mType;
		}
   	}

	public Text news;									
	public Text time;
	public Image sentType;
	public VIPName vip;
	public HeadImage head;

}
