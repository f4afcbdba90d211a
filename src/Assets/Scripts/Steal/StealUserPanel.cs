/*
 * Inspector references to the chosen target's display and to one display per island.
 */
using UnityEngine;

// 被偷者的头像：users 为三个岛上方的头像，selectedUser 为选中岛的头像
public class StealUserPanel : MonoBehaviour
{
	public StealUser selectedUser;
	public StealUser[] users = new StealUser[3];
}
