/// <summary>
/// Holds the report-source strings passed to PayBase as reportType. GetReportText removes
/// everything from the first dot, so "quick.buyProp" becomes "quick", and a value without a dot,
/// such as "store", is returned unchanged.
/// </summary>
public class ReportType
{

    public const string Shop = "store";

    //上报快速跳转到商城的界面
    public const string Quick = "quick";
    //上报购买禁卫队的界面
    public const string QuickBuyProp = "quick.buyProp";
	//上报购买返回浮动界面
	public const string Wanted = "tongji";

    //首冲礼包
    public const string FirstPay_Activity = "firstPay_click";
    public const string FirstPay_Island = "firstPay_build";
    public const string FirstPay_Map = "firstPay_panet";

    //通缉
    public const string Wanted_money = "tongji_money";
    public const string Wanted_lv = "tongji_lv";
    public const string Wanted_star = "tongji_star";
    public const string Wanted_beitongji = "tongji_beitongji";

    // vip
    public const string VIP = "vip";


    public static string GetReportText(string type)
    {
        int index = type.IndexOf(".");

        return index >= 0 ? type.Substring(0, index) : type;
    }

}
