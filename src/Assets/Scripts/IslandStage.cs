/*
 * Attaches this object to one of the global islands, chosen in the inspector, once that island
 * stops tweening. It then follows the island's visibility. While the island is hidden, it keeps
 * the object shifted 100 units down in local space.
 */
using UnityEngine;
using System.Collections;

public class IslandStage : MonoBehaviour {

	public enum Parent {SelfIsland, FriendIsland, AttackIsland, StealIsland0, StealIsland1, StealIsland2}
	[SerializeField] private Parent parent;

	private Island island;
	private bool mVisible = true;

	private IEnumerator Start(){

		// Each case reads the island from Global at Start time. The steal cases index the
		// stealIslands array directly.
		switch(parent){
		case Parent.SelfIsland:
			island = Global.selfIsland;
			break;
		case Parent.FriendIsland:
			island = Global.friendIsland;
			break;
		case Parent.AttackIsland:
			island = Global.attackIsland;
			break;
		case Parent.StealIsland0:
			island = Global.stealIslands[0];
			break;
		case Parent.StealIsland1:
			island = Global.stealIslands[1];
			break;
		case Parent.StealIsland2:
			island = Global.stealIslands[2];
			break;
		}

		if(island != null){
			// Reparenting waits one frame at a time until the island's tween finishes, so the
			// object joins the island at its settled position.
			while(island.tweening){
				yield return 0;
			}
			this.transform.SetParent(island.transform);
			if(!island.visible)
				this.transform.localPosition -= Island.hideOffset;
		}
	}

	private void Update(){
		if(island != null && transform.parent == island.transform){
			// A change to visible is applied at once. A change to hidden waits until the island's
			// tween has ended.
			if(island.visible || !island.tweening){
				visible = island.visible;
			}
		}
	}

	private bool visible{
		get{
			return mVisible;
		}
		set{
			if(mVisible == value)
				return;
			mVisible = value;
			// For example, going from visible to hidden subtracts 100 from localPosition.y, and
			// going back adds 100, so repeated toggles cancel out.
			this.transform.localPosition += (visible ? 1 : -1) * 100 * Vector3.up;
		}
	}
}
