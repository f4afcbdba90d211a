/*
 * Named string constants for mask targets, used instead of repeating the literals.
 */
using UnityEngine;

public class GuideMaskKeys 
{
	public const string Money			= "Money";
	public const string BuildButton		= "BuildButton";
	public const string BuyBuilding		= "BuyBuilding";
	public const string RevengeTab		= "AttackFriendsTab";
	public const string RevengeButton	= "RevengeButton";
}
