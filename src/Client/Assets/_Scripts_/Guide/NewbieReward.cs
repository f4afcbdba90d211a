/*
 * Stores an inspector-set account type and reward kind as public fields; OnValidate does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewbieReward : MonoBehaviour
{
	public Type type = Type.Guest;
	public RewardType rewardType = RewardType.Money;
	Text text;
	
	public enum Type
	{
		Guest,
		Facebook,
		ConnectFacebook
	}
	
	public enum RewardType
	{
		Money,
		Energy
	}
	
	public void OnValidate()
	{
	}
}
