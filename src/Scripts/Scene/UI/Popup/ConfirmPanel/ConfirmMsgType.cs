/// <summary>
/// 确认框的附加信息类型，值是 wantedAndPetIcon 的图标下标，宠物的值等于宠物 id
/// </summary>
public enum ConfirmMsgType
{
	wanted = 0,
	goldFish = 1,
	electricEel = 2,
}
