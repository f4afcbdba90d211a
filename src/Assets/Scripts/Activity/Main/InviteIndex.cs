/*
 * Fills each child `Text` with the localized "UI.activities.stepN" label, N from 1 in child order,
 * optionally renumbering it to 6–10.
 */
using UnityEngine;
using UnityEngine.UI;

public class InviteIndex : MonoBehaviour {

	public void ShowNums(bool is2nd = false){
		Text[] tests = GetComponentsInChildren<Text>();
		for (int i = 0; i < tests.Length; i++)
		{
			tests[i].text = Language.GetText(string.Format("UI.activities.step{0}",i+1));	//UI.activities.step1
			if (is2nd)
			{
				string temp = Change22nd(tests[i].text);
				tests[i].text = temp;
			}
		}
	}

	/// <summary>
	/// Digits 1–5 outside `&lt;...&gt;` tags are raised by 5. '5' becomes ':', which the final
	/// `Replace` turns into "10", so "step 3" becomes "step 8".
	/// </summary>
	string Change22nd(string str)
	{
		bool isRecord = false;

		char[] charArray = str.ToCharArray();
		for (int i = 0; i < charArray.Length; i++)
		{
			if(charArray[i] == '<')
			{
				isRecord = true;
			}
			if(charArray[i] == '>')
			{
				isRecord = false;
			}
			if(isRecord == true)
			{
				continue;
			}
			if(charArray[i] >= '1' && charArray[i]<= '5')
			{
				charArray[i] = (char)(charArray[i]+5);
			}
		}
		return new string(charArray).Replace(":", "10");
	}
}
