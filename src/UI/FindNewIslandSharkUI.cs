/*
 * Guides the player through adding an island. Show sets the panel to full alpha, waits 4.5
 * seconds, sets the text and fades the text group in over 0.5s. Hide fades the panel out over 0.3s
 * and then hides the text group, which Awake hides at the start. Both must be run as coroutines.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
/// <summary>
/// 海象教你怎么添加小岛（新人引导）
/// </summary>
public class FindNewIslandSharkUI : MonoBehaviour{
    public CanvasGroup canvasGroup;
    public CanvasGroup textCanvasGroup;
    public PlumpText text;

	void Awake () {
		textCanvasGroup.gameObject.SetActive(false);
	}
	
	public IEnumerator Show(string textContent){
        
		canvasGroup.alpha = 1;
        yield return new WaitForSeconds(1f);

        yield return new WaitForSeconds(3.5f);

        text.text = textContent;
        textCanvasGroup.gameObject.SetActive(true);
        HOTween.To(textCanvasGroup, 0.5f, "alpha", 1);
	}

	public IEnumerator Hide(){
        
		yield return HOTween.To(canvasGroup, 0.3f, "alpha", 0).WaitForCompletion();
		textCanvasGroup.alpha = 0;
		textCanvasGroup.gameObject.SetActive(false);
	}
}
