/*
 * One notice board row; LoadString puts a line of text into its Text.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UINoticeBoardItem : MonoBehaviour
{
	[SerializeField]
	private Text content;

	public void LoadString(string str)
	{
		this.content.text = str;
	}
}
