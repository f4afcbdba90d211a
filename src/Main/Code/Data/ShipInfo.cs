/*
 * Holds a ship level's price and reward; ShipLevelUp.BuyShip charges Money for the level.
 */
using UnityEngine;

public class ShipInfo
{
    int money;
    int reward;

    public int Money
    {
        get
        {
            return money;
        }
        set
        {
            money = value;
        }
    }
    public int Reward
    {
        get
        {
            return reward;
        }
        set
        {
            reward = value;
        }
    }
}
