// 每日任务的档次，值即服务器下发的 class（0..2），决定奖励图标在图集中的样式
public enum DailyTaskType
{
    easy,
    normal,
    hard,
}
