/*
 * Cycles the shell image through sprites 0 to 3, advancing every second frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DungeonShellClipAni : MonoBehaviour {
	public Image shell;
	public Sprite[] sp;
	int i = 0;
	int period = 2;
	
	void Update () {

		if(Time.frameCount%period == 0){
			shell.sprite = sp[i];
			i++;
			if(i == 4){
				i = 0;
			}
		}

	}

}
