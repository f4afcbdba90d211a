/*
 * Bottom-list entry for one puzzle piece: it shows the piece number and count, switches between
 * coloured and grey sprites, and passes taps to UIPuzzle.ShowBox.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPuzzleItem : MonoBehaviour 
{
	public Sprite sp
	{
		set
		{	
			img.sprite = value;
			img.SetNativeSize();
		}
	}

	public int codeNum
	{
		get
		{
			return mCodeNum;
		}

		set
		{
			// The code can only be assigned while it is still 0, so it is set once per item.
			if(mCodeNum==0)
			{
				mCodeNum = value;
				code.text = mCodeNum.ToString();
			}
		}
	}

	public int puzzleNum
	{
		get
		{
			return mPuzzleNum;	
		}

		set
		{
			mPuzzleNum = value;
			codeNumText.text = "x"+mPuzzleNum.ToString();
			// Zero pieces show the grey sprite and any count shows the coloured one, both at index
			// codeNum-1, so codeNum must be set first.
			sp = mPuzzleNum ==0?
				Global.assets.puzzle.spNoColor[codeNum-1]:
				Global.assets.puzzle.spColor[codeNum-1];	

			// The button works only while the player holds at least one piece.
			GetComponentInChildren<Button>().enabled = mPuzzleNum>0;
		}
	}

	private int mCodeNum;//编号
	private int mPuzzleNum;
	public Text codeNumText;
	public Image img;		
	public Text code;

	public void ShowBox()
	{
		UIPuzzle.mInstance.ShowBox(codeNum,transform);
	}
}
