/*
 * Builds extra localized strings that depend on the platform and the language. GetTexts fills one
 * dictionary in two passes and returns it. The first pass adds entries for Platform.Tencent. The
 * second pass adds entries for ChineseTraditional. Other platforms and languages add nothing, so
 * the caller gets an empty dictionary.
 */
using System.Collections.Generic;


public static class SpecialLanguage
{
	/// <summary>
	/// Reads Global.platform and Language.CurrentLanguage at call time, so the result follows
	/// whichever values are current.
	/// </summary>
	public static Dictionary<string, string> GetTexts()
	{
		return GetTexts (Global.platform, Language.CurrentLanguage);
	}

	/// <summary>
	/// Returns a new dictionary on every call, so a caller that edits it does not affect later
	/// calls.
	/// </summary>
	public static Dictionary<string, string> GetTexts(Platform platform, string language)
	{
		// Entries go in with Add, which throws ArgumentException on a key already present. Each
		// key must therefore be unique across both passes for a given platform and language.
		var dic = new Dictionary<string, string>();

		switch (platform)
		{
			case Platform.Tencent:
			{
				// joke.txt
				dic.Add("AttackTarget.jokeNews5", "闻名遐迩的小偷");
				dic.Add("AttackTarget.jokeNews6", "SNH48的超级粉丝");
				dic.Add("AttackTarget.jokeNews7", "网购到停不下来");
				dic.Add("AttackTarget.jokeNews8", "只差一点满分，还说没考好");
				dic.Add("AttackTarget.jokeNews9", "拿到了BIGBANG的签名");
				dic.Add("AttackTarget.jokeNews10", "喜欢灌输人生鸡汤");
				dic.Add("AttackTarget.jokeNews11", "爱哭鼻子");
				dic.Add("AttackTarget.jokeNews12", "爱谈国事");
				dic.Add("AttackTarget.jokeNews13", "好像什么都懂的样子");

				// login error.txt
				dic.Add("Tencent.QQLoginFailed", "登录QQ失败，请稍后再试。");
				dic.Add("Tencent.QQLoginCanceled", "您已取消登录QQ。");
				dic.Add("Tencent.WXLoginFailed", "登录微信失败，请稍后再试。");
				dic.Add("Tencent.WXLoginCanceled", "您已取消登录微信。");
				dic.Add("Tencent.connectToQQ", "登录QQ");
				dic.Add("Tencent.connectToWX", "登录微信");

				// payError and payTokenInvalid are texts for failed payments.
				dic.Add("Tencent.payError","支付失败，请稍后再试");
				dic.Add("Tencent.payTokenInvalid","登陆态过期，请重新登陆游戏");

				dic.Add("Tencent.InviteFriend.tittle", "邀请奖励");
				dic.Add("Tencent.InviteFriend.button", "发送邀请");
				dic.Add("Tencent.Common.add30", "+30");
				// keepDesc and desc0 hold a {0} placeholder and desc1 holds {0} and {1}, so they
				// must be formatted with that many arguments.
				dic.Add("Tencent.InviteFriend.keepDesc", "继续发送邀请还获得{0}个钻石");
				dic.Add("Tencent.InviteFriend.desc0", "发送邀请立即获得{0}个钻石");
				dic.Add("Tencent.InviteFriend.desc1", "每天最多可领取{0}个钻石(今天已领{1}次)  ");
				// desc2 contains an embedded \n, so it renders on two lines.
				dic.Add("Tencent.InviteFriend.desc2", "QQ和微信好友加入游戏，就可获得20点\n体力和更多道具");
				dic.Add("Tencent.InviteFriend.finish0", "已邀请4次，获得120个钻石");
				dic.Add("Tencent.InviteFriend.finish1", "请明天再来领取新的奖励！");

				// Invite, sendHeart and recall each define tittle0 to tittle2, with matching desc0
				// to desc2.
				dic.Add("Tencent.Invite.tittle0", "鲨鱼很忙");
				dic.Add("Tencent.Invite.desc0", "面朝大海，萌出水面！鲨鱼来了！");
				dic.Add("Tencent.Invite.tittle1", "鲨鱼很忙");
				dic.Add("Tencent.Invite.desc1", "正义呼唤我，美女需要我，鲨鱼很忙的");
				dic.Add("Tencent.Invite.tittle2", "鲨鱼很忙");
				dic.Add("Tencent.Invite.desc2", "鲨鱼很忙，萌妹最爱，全球强势来袭");

				dic.Add("Tencent.sendHeart.tittle0", "体力赠送");
				dic.Add("Tencent.sendHeart.desc0", "我送体力给你，记得回送哟！");
				dic.Add("Tencent.sendHeart.tittle1", "好友给你送体力了！");
				dic.Add("Tencent.sendHeart.desc1", "又能转转盘啦！快来试试手气！");
				dic.Add("Tencent.sendHeart.tittle2", "好友给你送体力了！");
				dic.Add("Tencent.sendHeart.desc2", "赠送给你1点体力！祝你玩得开心！");

				dic.Add("Tencent.recall.tittle0", "鲨鱼很忙");
				dic.Add("Tencent.recall.desc0", "你的岛屿快要被人轰平了，快回来看看吧！");
				dic.Add("Tencent.recall.tittle1", "鲨鱼很忙");
				dic.Add("Tencent.recall.desc1", "幸福就是猫吃鱼，狗吃肉，和你一起打小怪兽，你呢？");
				dic.Add("Tencent.recall.tittle2", "鲨鱼很忙");
				dic.Add("Tencent.recall.desc2", "我不怕相互伤害，只怕你离开我的世界，快回来和我玩吧。");

				// The share and invite keys each pair a Succ message with a fail message.
				dic.Add("Tencent.share.Succ", "分享成功");
				dic.Add("Tencent.share.fail", "分享失败");

				dic.Add("Tencent.invite.Succ", "邀请好友成功");
				dic.Add("Tencent.invite.fail", "邀请好友失败");

				dic.Add("Tencent.quickpay.current", "当前");

				//提问
				dic.Add("UI.msg.askContent", "点一点，选一选，轻松领取兑换码奖励！");
				dic.Add("UI.msg.askTitle","用户调研");

				// From here on, each notification kind has a single tittle0 and three desc
				// entries.
				dic.Add("Tencent.AttackDestroy.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.AttackDestroy.desc0", "小伙伴，你的岛屿真美！可惜我要在这里大开杀戒~"); 
				dic.Add("Tencent.AttackDestroy.desc1", "我有时候会想，这一炮会不会失去你？"); 
				dic.Add("Tencent.AttackDestroy.desc2", "快去看看你的岛吧，不平岛何以平天下~"); 
				dic.Add("Tencent.AttackShield.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.AttackShield.desc0", "啊哦，让我猜猜你这还有几个护盾？"); 
				dic.Add("Tencent.AttackShield.desc1", "别躲躲藏藏，面对我吧，小宝贝！"); 
				dic.Add("Tencent.AttackShield.desc2", "护盾都没了，离你的建筑不远啦！哈哈！"); 
				dic.Add("Tencent.AttackDamage.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.AttackDamage.desc0", "你的建筑是我破坏的，来呀，相互伤害吧！"); 
				dic.Add("Tencent.AttackDamage.desc1", "或许你需要一个修理工，因为你建筑被我炸坏啦！哈哈"); 
				dic.Add("Tencent.AttackDamage.desc2", "哦，小可怜，我就是故意来搞破坏的！嘿嘿"); 
				dic.Add("Tencent.WantedSend.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.WantedSend.desc0", "我通缉了坏蛋，帮帮我！让他见识一下友情的力量！"); 
				dic.Add("Tencent.WantedSend.desc1", "来让坏蛋吃一发我们友情的枪子儿吧！"); 
				dic.Add("Tencent.WantedSend.desc3", "打一炮恶人，拿一份赏金！"); 
				dic.Add("Tencent.WantedJoin.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.WantedJoin.desc0", "嘿，看我帮你一起炸平那个坏蛋！"); 
				dic.Add("Tencent.WantedJoin.desc1", "伙计，我帮你报仇了，赏金还不赶快拿来！"); 
				dic.Add("Tencent.WantedJoin.desc2", "我的挚友！我为你报仇！"); 
				dic.Add("Tencent.StealGetCK.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.StealGetCK.desc0", "噢，亲爱的，原来你就是我的土豪~"); 
				dic.Add("Tencent.StealGetCK.desc1", "谢谢土豪！我就要发财啦！"); 
				dic.Add("Tencent.StealGetCK.desc2", "我的眼睛洞察你（土豪）的一切"); 
				dic.Add("Tencent.StealNoGetCK.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.StealNoGetCK.desc0", "幸福三选一，命运让我选中了你，我的朋友"); 
				dic.Add("Tencent.StealNoGetCK.desc1", "小可爱，你的岛屿逃不过我的眼睛~"); 
				dic.Add("Tencent.StealNoGetCK.desc2", "我不在乎土豪，我只在乎你（的金币）"); 
				dic.Add("Tencent.BossDefeat.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.BossDefeat.desc0", "我帮你击败了章鱼保罗，快来分宝藏吧！"); 
				dic.Add("Tencent.BossDefeat.desc1", "完美击杀，和我最出色的朋友合作是我的荣幸！"); 
				dic.Add("Tencent.BossDefeat.desc2", "我们一起打败怪兽啦，别忘记领取你的战利品哦！"); 
				dic.Add("Tencent.BossInvite.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.BossInvite.desc0", "我在挑战保罗了！快来支援我一炮！"); 
				dic.Add("Tencent.BossInvite.desc1", "让我们一起打怪兽，发大财！"); 
				dic.Add("Tencent.BossInvite.desc2", "快来帮我打怪兽！我需要你，朋友！"); 
				dic.Add("Tencent.PuzzleGive.tittle0", "鲨鱼很忙"); 	 
				dic.Add("Tencent.PuzzleGive.desc0", "送你一片神秘拼图，快来看看是几号？"); 
				dic.Add("Tencent.PuzzleGive.desc1", "真诚，就是来一片拼图碎片！比心~"); 
				dic.Add("Tencent.PuzzleGive.desc2", "我喜欢拼图，更爱和你交换碎片。"); 
			}
				break;
		}
		// This switch is independent of the platform switch, so its entries are added on top of
		// any platform entries.
		switch (language)
		{
			// Only ChineseTraditional has entries here, supplying jokeNews5 to jokeNews8.
			case SupportedLanguages.ChineseTraditional:
			{
				// joke.txt
				dic.Add("AttackTarget.jokeNews5", "AKB48的超級粉絲");
				dic.Add("AttackTarget.jokeNews6", "拿到了BIGBANG的簽名");
				dic.Add("AttackTarget.jokeNews7", "喜歡講述心靈雞湯");
				dic.Add("AttackTarget.jokeNews8", "好像什麽都懂的洋子");
			}
				break;
		}
		
		return dic;
	}

	/// <summary>
	/// Returns the input unchanged, null included; no text is altered.
	/// </summary>
	public static string ReplaceTexts(string text)
	{
		return text;
	}
}
