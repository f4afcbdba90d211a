/*
 * Plain data for one invite step, filled by `InviteModel.Parse`.
 */
using LitJson;

public class InviteInfo {
	public JsonData reward;
	public int step;
	public string uid;
	public string name;
	public string fbpic;
	public bool isRewarded;
}
