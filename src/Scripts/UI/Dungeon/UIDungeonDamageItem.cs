/*
 * Displays one damage row. Assigning data copies its name and damage into the texts, and the other
 * write-only properties set a text or fire the cannon icon animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonDamageItem:MonoBehaviour{
	[SerializeField] private Text damage;
	[SerializeField] private Text nick;
	[SerializeField] private GameObject line;
	[SerializeField] private GameObject bg;
	[SerializeField] private Animator cannonIcon;

	private DungeonDamageInfo mData;

	public DungeonDamageInfo data{
		set{
			mData = value;

			userName = mData.name;
			damageNumber = mData.damage;
		}
		get{
			return mData;
		}
	}
	
	/// <summary>
	/// Applies the fixed brown text colours and toggles the divider and background. Showing the
	/// background widens the row to 320; otherwise it is 200.
	/// </summary>
	public void SetColor(bool showLine = false,bool showBg = false){
		damage.color = new Color32(125,58,6,255);
		nick.color = new Color32(185,81,0,255);
		line.SetActive(showLine);
		bg.SetActive(showBg);
		transform.GetComponent<LayoutElement>().preferredWidth = showBg?320:200;
	}
	
	public int damageNumber{
		set{
			damage.text = value.ToString();
		}
	}
	
	public bool isPlayCannonIconAni{
		set{
			if(value){
				cannonIcon.SetTrigger("show");
			}
		}
	}
	
	public string userName{
		set{
			nick.text = value;
		}
	}



}
