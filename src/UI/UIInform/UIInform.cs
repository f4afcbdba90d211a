/*
 * Shows a popup telling the player what another player did to their island. The static Show
 * coroutine loads and instantiates the prefab, adds pet or wanted icons, and builds the message
 * from two localized templates. ShowPanel then sets the text, blocks newbie-guide clicks and opens
 * the popup; for a steal it also plays a separate octopus animation. Update grows the container to
 * fit the laid-out lines, and Hide lifts the guide lock again. A Logout event destroys the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using Holoville.HOTween;

public class UIInform : MonoBehaviour
{
	private Popup popup;
	/// <summary>
	/// All instances share this field. Each Show call replaces it, and OnDestroy unloads whichever
	/// request it holds at that time.
	/// </summary>
	public static GameAssetRequest request;
	public RectTransform container;
	public Text content;
	public GameObject petIcon;
	/// <summary>
	/// The container size from the prefab, used as the height for a single line of text.
	/// </summary>
	Vector2 initSizeDetal;
	private bool textChanged = false;

	void Awake()
	{
		initSizeDetal = container.sizeDelta;
	}
	
	void OnEnable()
	{
		EventCenter.AddListener("Logout", OnLogout);
	}
	
	void OnDisable()
	{
		EventCenter.RemoveListener("Logout", OnLogout);
	}

	void Update()
	{
		if (textChanged && popup.visible) {
			textChanged = false;
			// This runs only once the popup is visible. It adds 16 units per line beyond the
			// first, so 3 lines give the initial height plus 32.
			container.sizeDelta = initSizeDetal + Vector2.up * (content.cachedTextGenerator.lineCount - 1) * 16f ;
		}
	}

	void OnDestroy()
	{
		request.Unload();
	}

	private void OnLogout(object args)
	{
		Destroy(gameObject);
	}

	public static IEnumerator Show(HandleType type, string text, List<int> petId = null, bool iswanted = false, string building = null, int money = 0, bool isFriend = false)
	{
		// Shows nothing and loads nothing unless the game is in the Playing state.
		if (Global.gameStatus != GameStatus.Playing) 
			yield break;
		
		request = GameAssets.LoadAsync<GameObject>("Confirm/UI_Inform");
		yield return request;
		
		GameObject go = Instantiate(request.asset as GameObject) as GameObject;
		UIInform inform = go.GetComponent<UIInform>();
		
		inform.popup = inform.GetComponent<Popup>();
		inform.popup.isPopup = false;

		if (petId != null)
		{
			for (int i = 0; i < petId.Count; i++)
			{
				int mId = petId[i];
				inform.setSprite(mId);
			}
		}

		if (iswanted == true)
		{
			// Sprite index 0 is used for the wanted mark, while pet ids index the same sprite
			// array directly.
			inform.setSprite(0);
        }

        // The shortened nick is first wrapped in a friend or nick template. That result becomes
        // the first argument of the action template below, and types not listed keep only this
        // first step.
        text = string.Format(Language.GetText(isFriend ? "LBSRV.tip.friend" : "LBSRV.tip.nick"),Utils.ShortenNick(text));

        switch (type)
		{
			case HandleType.Attack:
                text =  Utils.Format(Language.GetText("LBSRV.tip.attack"), text, building);
				break;
			case HandleType.Destroy:
					text = Utils.Format(Language.GetText("LBSRV.tip.destroy"), text, building);
					break;
			case HandleType.Shield:
					text = Utils.Format(Language.GetText("LBSRV.tip.shield"), text);
					break;
			case HandleType.Steal:
					text = Utils.Format(Language.GetText("LBSRV.tip.steal"), text, Utils.FormatNum(money));
					break;
		}
		
		inform.ShowPanel(type, text);
		
		yield return 0;
		// Set again one frame after ShowPanel, so Update resizes once more after the new text has
		// had a frame.
		inform.textChanged = true;
	}

	private void setSprite(int petId)
	{
		GameObject sprite = new GameObject ();
		sprite.transform.SetParent (petIcon.transform);
		sprite.transform.localPosition = Vector3.zero;
		sprite.transform.localScale = Vector3.one;
		sprite.AddComponent<Image>();
		sprite.GetComponent<Image> ().sprite = Global.assets.wantedAndPetIcon.sprites [petId];
		sprite.GetComponent<Image> ().SetNativeSize ();
	}

	string DisposeContent(string str)
	{
		Font font = content.font;
		int size = font.fontSize;
		font.RequestCharactersInTexture(str, size);
		string output = string.Empty;
		CharacterInfo character;
		float Length = 0f;
		for (int i = 0; i < str.Length; i++) {
			font.GetCharacterInfo(str[i], out character, size);
			Length += character.advance;
			// Keeps characters while the summed advance widths stay within 200; the first
			// character that would pass 200 ends the loop.
			if(Length <= 200){
				output = string.Format("{0}{1}", output, str[i]);
			}else{
				break;
			}
		}
		return output;
	}

	private void ShowPanel(HandleType type, string text)
	{
		switch (type)
		{
			case HandleType.Shield:
				break;
				
			case HandleType.Attack:
			case HandleType.Destroy:
				break;
				
			case HandleType.Steal:
				StopAllCoroutines();
				StartCoroutine(PlayOctopus());
				break;
			default:
				break;
		}

		content.text = text;
		NewbieGuide.clickAndSwipeEnabled = false;
		
		CoroutineProxy.Start(popup.Show(false));
		textChanged = true;
	}
	
	public IEnumerator PlayOctopus()
	{
		// This local request shadows the static field, so unloading it below leaves the popup's
		// own request untouched.
		GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Wheel/UserBeStole");
		yield return request;
		GameObject octopus = Instantiate(request.asset as GameObject).transform.GetChild(0).gameObject;
		// The instantiated root is attached to the camera with its local transform kept, and the
		// tween below moves that root.
		octopus.transform.parent.SetParent(Global.camera.transform, false);
		octopus.SetActive(true);

		HOTween.To(octopus.transform.parent.transform, 1.95f/1.8f, new TweenParms()
		           .Prop("localPosition", Vector3.right*0.25f)
		           .Delay(1.5f/1.8f));
		
		Animation ani = octopus.GetComponent<Animation>();
		ani.Play("Steal");
		yield return new WaitForSeconds(1.945f);

		Destroy(octopus);
		request.Unload();
	}

	public void Hide()
	{
		NewbieGuide.clickAndSwipeEnabled = true;
		
		CoroutineProxy.Start(popup.Hide(false));
	}
}
