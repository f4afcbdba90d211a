/*
 * Named string constants; each value matches its constant's name.
 */
using UnityEngine;

public class GuideClickKeys 
{
	public const string Wheel = "Wheel";
	public const string BuildButton = "BuildButton";
	public const string BuyBuilding = "BuyBuilding";
	public const string RevengeTab = "RevengeTab";
	public const string AttackFriendsTab = "AttackFriendsTab";
	public const string RevengeButton = "RevengeButton";
	public const string AttackSelect = "AttackSelect";
	public const string ConfirmButton = "ConfirmButton";
	
}
