/*
 * Button for one extension entry. `Init` binds the `ExtData`, `Start` wires the child "Button" and
 * hides the "redPoint" badge, and `updateData` shows the badge from `data.notice`.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtButton : ActBtnBase {

	private ExtData data{
		get{
			return (ExtData)_data;
		}
		
		set{
			_data = value;
		}
	}
	
	public string id{
		get{
			return data.id;
		}
	}

	/// <summary>
	/// Expects children named "Button", "redPoint" and "bg". The badge starts hidden and is placed
	/// at (36, 36).
	/// </summary>
	void Start(){
		Transform btnRoot = base.transform.FindChild("Button");
		btnRoot.GetComponent<Button>().onClick.AddListener(Onclick);
		RectTransform rt= base.transform.FindChild("redPoint") as RectTransform;
		rt.gameObject.SetActive(false);
		rt.anchoredPosition = new Vector2(36,36);
		base.transform.FindChild("bg").gameObject.SetActive(true);
	}

	private void Onclick(){
		OnBtnClick();
	}
	
	public void Init(ExtData data){
		this._data = data;
		ChangeIconAndContent();
	}
	
	/// <summary>
	/// The badge is updated only when the base refresh succeeds.
	/// </summary>
	public override bool updateData() {
		if(!base.updateData()){
			return false;
		}
		base.transform.FindChild("redPoint").gameObject.SetActive(data.notice);
		return true;
	}

}
