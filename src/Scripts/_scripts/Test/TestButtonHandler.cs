/*
 * Debug click handler that raises or repairs one building of the current island, then fires a
 * Build event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TestButtonHandler : MonoBehaviour, IPointerClickHandler {

	public int index;
	public TestButtonType type;
	
	public void OnPointerClick(PointerEventData eventData)
	{
		IslandData data = Global.islandData;
		
		if(type == TestButtonType.Build)
		{
                // Level rises by one up to 5 and health resets to full; for example, level 4
                // becomes 5 and fires with targetLevel 5, while level 5 is ignored.
                if(data.buildings[index] < 5)
                {
                    data.buildings[index]++;
                    data.buildingHps[index] = 1;
                    EventCenter.Invoke("Build", Utils.Hash("index", index, "isShowStar", true, "targetLevel", Global.islandData.buildings[index]));
                }
		}
		else if(type == TestButtonType.Repair)
		{
			// Status 0 sets health to 0.5; any other status sets it to 1.
			data.buildingHps[index] = data.GetBuildingStatus(index) == 0 ? 0.5f : 1;
			EventCenter.Invoke("Build", Utils.Hash("index", index, "isShowStar", false));
		}
	}
}
