using UnityEngine;
using UnityEngine.UI;

public class HpItem : MonoBehaviour
{	
	[SerializeField]
	private Image img;
	public int code; //we need this code to decide what number it will show
	
	private float hp;
	private int redHpBelow = 4; //the num of hp which is below will show red.
	
	/// <summary>
	/// Called through HpManager's BroadcastMessage. The pip shows only when hp is at least code:
	/// green above 4, red at 4 or below.
	/// </summary>
	private void ViewUpdate(int hpNow)
	{
		hp = hpNow;
		if (hp >= code) {
			if(hp > redHpBelow){
				img.sprite = HpManager.green;
			}else{
				img.sprite = HpManager.red;
			}
		}
		img.enabled = hp >= code;
	}
}
