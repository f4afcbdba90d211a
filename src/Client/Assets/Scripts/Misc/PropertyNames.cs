/// <summary>
/// Name keys for each property, used to choose icon IDs and to build Language keys such as
/// "UI.shop.name.heart".
/// </summary>
public class PropertyNames{
	public const string Heart = "heart";
	public const string Fish = "fish";
	public const string Speaker = "speaker";
	public const string Vip = "vip";
	public const string Wanted = "tongjiling";
	public const string Money = "money";
	public const string Energy = "tili";
	public const string Summon = "summon";
	public const string Shell = "dungeongun";
	public const string Diamond ="diamond";
}
