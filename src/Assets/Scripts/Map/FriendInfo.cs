using UnityEngine;

/// <summary>
/// Cur_pic and Fb_pic are passed together to HeadImage.SetHead.
/// </summary>
public class FriendInfo {

	/// <summary>
	/// UID
	/// </summary>
	/// <value>The uid.</value>
	public int Uid {
		get {
			return uid;
		}
		set {
			uid = value;
		}
	}
	int uid;
	/// <summary>
	/// 性别
	/// </summary>
	public int Cur_pic {
		get {
			return cur_pic;
		}
		set {
			cur_pic = value;
		}
	}
	int cur_pic;
	/// <summary>
	/// 姓名
	/// </summary>
	public string Name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}
	string name;
	/// <summary>
	/// 头像
	/// </summary>
	public string Fb_pic {
		get {
			return fb_pic;
		}
		set {
			fb_pic = value;
		}
	}
	string fb_pic;
	/// <summary>
	/// 岛屿编号
	/// </summary>
	public int IslandNo {
		get {
			return islandNo;
		}
		set {
			islandNo = value;
		}
	}
	int islandNo;
}
