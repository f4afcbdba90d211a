// 攻击目标面板的页签下标，total 为页签数
public enum TargetTabs
{
	revenge,
	friend,
	random,
	total,
}
