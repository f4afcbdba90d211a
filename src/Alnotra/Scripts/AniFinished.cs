// 一段动画播完（或整队动画都播完）时的回调
public delegate void AniFinished();
