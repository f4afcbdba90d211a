// 通缉令购买界面上按平台显示的支付图标，做法同 UpdatePayIcon
public class UIWantedPayIcon : UpdatePayIcon {
	/// <summary>
	/// Public entry that only reruns the base class's UpdateIcon.
	/// </summary>
	public void SetType() {
		UpdateIcon();
	}
}
