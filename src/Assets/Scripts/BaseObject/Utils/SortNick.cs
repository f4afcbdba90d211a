/*
 * Orders friend entries by the position of the search string in each lowercased nick, so earlier
 * matches sort first; a nick without the string gets -1 from IndexOf and sorts ahead of every
 * match.
 */
using System;

public class SortNick
{
	private string nick;
	private int index1;
	private int index2;
	public SortNick(string nick)
	{
		this.nick = nick;
	}
	public int Sort(MyFriendData data1, MyFriendData data2)
	{
		return Sort(data1.nick, data2.nick);
	}

	public int Sort(UIPuzzleSend.FriendData data1, UIPuzzleSend.FriendData data2)
	{
		return Sort(data1.nick, data2.nick);
	}

	int Sort(string nick1, string nick2)
	{	
		// Example: with nick "ab", "xab" gives 1 and "abc" gives 0, so "abc" sorts first.
		index1 = nick1.ToLower().IndexOf(nick);
		index2 = nick2.ToLower().IndexOf(nick);

		if (index1 > index2)
		{
			return 1;
		} 
		else if (index1 < index2)
		{
			return -1;
		}
		return 0;
	}

}
