/*
 * Shows this Image and its first child's Text only when AttackTargetPanel.hasWanted is true, with
 * the shortened wanted money.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class AttackWantedVisible:MonoBehaviour
{
	private Image img;
	private Text txt;

	private void Awake(){
		img = GetComponent<Image>();
        txt = transform.GetChild(0).GetComponent<Text>();
    }

	private void OnEnable(){
		
		StartCoroutine(Enable());

	}

	private IEnumerator Enable(){
		// Waits one frame after enabling before reading hasWanted.
		yield return 0;

		img.enabled = AttackTargetPanel.hasWanted;

		txt.enabled = AttackTargetPanel.hasWanted;
		if (txt.enabled) {
			txt.text = Utils.ShortenMoney (Global.userData.wantedMoney);
		}
	}
}
