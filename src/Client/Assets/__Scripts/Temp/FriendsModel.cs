/*
 * Declares an empty class with a constructor that does nothing.
 */
using UnityEngine;

public class FriendsModel
{
    public FriendsModel()
    {
        
    }
}
