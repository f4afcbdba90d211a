/*
 * On start, grows the question and answer text boxes, their parent rects and the item's preferred
 * layout height by however far each text's preferred height exceeds its current height.
 */
using UnityEngine;
using UnityEngine.UI;


public class HelpListItem : MonoBehaviour {

    public Text questionText;
    
    public Text answerText;
    
    private LayoutElement layout;

	void Start () {
		layout = GetComponent<LayoutElement>();
		// Clamped at zero so boxes only grow: preferred 80 over a 50-high box adds 30, while
		// preferred 40 adds nothing.
		Vector2 qch = new Vector2(0, Mathf.Max(questionText.preferredHeight - questionText.rectTransform.sizeDelta.y, 0));
		Vector2 ach = new Vector2(0, Mathf.Max(answerText.preferredHeight - answerText.rectTransform.sizeDelta.y, 0));
		questionText.rectTransform.sizeDelta += qch;
		answerText.rectTransform.sizeDelta += ach;
		((RectTransform)questionText.rectTransform.parent).sizeDelta += qch;
		((RectTransform)answerText.rectTransform.parent).sizeDelta += ach;
		layout.preferredHeight += qch.y + ach.y;
	}
}
