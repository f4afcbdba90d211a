/*
 * Shows either a fixed title or a player's nickname, keeping the canvas hidden until Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMyFriendsTitle : MonoBehaviour
{
    [SerializeField]
    private Text nick;
    [SerializeField]
    private GameObject title;

    private Canvas canvas;
	private Color nickColor;

	void Awake()
    {
        canvas = GetComponent<Canvas>();
        canvas.enabled = false;
		// The default nickname colour is captured once so that a non-VIP name can go back to it
		// after a VIP name tinted the text.
		nickColor = nick.GetComponentInChildren<Text> ().color;
    }

    public void Show(string nick = null, bool isVIP = false)
    {
        canvas.enabled = true;

        if (string.IsNullOrEmpty(nick))
        {
            title.SetActive(true);
            this.nick.text = string.Empty;
        }
        else
        {
			title.SetActive(false);
			this.nick.text = nick;
			this.nick.color = isVIP ? VIPName.vipColor : nickColor;
        }
    }

    public void Hide()
    {
        canvas.enabled = false;
    }
}
