/*
 * Drives five repair buttons by index. While the panel is visible, each frame it shows button i if
 * building i exists and has status 1, and hides it otherwise.
 */
using UnityEngine;

public class RepairPanel : MonoBehaviour {

	private bool mVisible = false;
	public RepairButton[] buttons = new RepairButton[5];

	private IslandData islandData;

	private void Start(){
		islandData = Global.islandData;

		for(int i = 0; i < buttons.Length; ++i){
			buttons[i].index = i;
		}
	}

	private void LateUpdate(){
		if(mVisible){
			for(int i = 0; i < buttons.Length; ++i){
				// A building counts as present when its entry in buildings is greater than zero.
				if(islandData.buildings[i] > 0 && islandData.GetBuildingStatus(i) == 1)
					buttons[i].Show();
				else
					buttons[i].Hide();
			}
		}
	}

	public bool visible{
		get{
			return mVisible;
		}
		set{
			if(mVisible == value)
				return;
			mVisible = value;
			if(!mVisible){
				for(int i = 0; i < buttons.Length; ++i){
					buttons[i].Hide();
				}
			}
		}
	}

	/// <summary>
	/// Bubble-sorts the button indices by ascending local z, then moves each one to first sibling
	/// in that order. For example, with z values of 3, 1 and 2, the button with z 3 ends up first.
	/// The buttons with larger z are therefore drawn first, behind the others.
	/// </summary>
	public void Sort(){
		int[] order = {0, 1, 2, 3, 4};
		for(int j = 0; j < 5; ++j){
			for(int i = 4; i > j; --i){
				if(buttons[order[i]].transform.localPosition.z < buttons[order[i-1]].transform.localPosition.z){
					int temp = order[i];
					order[i] = order[i-1];
					order[i-1] = temp;
				}
			}
		}
		for(int i = 0; i < 5; ++i){
			buttons[order[i]].transform.SetAsFirstSibling();
		}
	}
}
