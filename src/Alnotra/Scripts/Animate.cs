// 动画队列中的一段动画：播完后调用 next 播下一段
public delegate void Animate(AniFinished next);
