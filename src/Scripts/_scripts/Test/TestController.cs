/*
 * Debug panel that finds its buttons by child name and wires them at wake. Five build and five
 * repair buttons each get a TestButtonHandler carrying the building index. Ten test buttons get a
 * label and a handler. The handlers toggle time scale or timeout, shake the camera, raise
 * EventCenter events, clear saved data, or force garbage collection.
 */
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class TestController : MonoBehaviour {


	Button[] buildButtons =  new Button[5];
	Button[] repairButtons = new Button[5];

	Button[] testButtons = new Button[10];

	/// <summary>
	/// Expects children named "Button 1" to "Button 10" and "Test1" to "Test10". For i = 0, "Button
	/// 1" builds building 0 and "Button 6" repairs it.
	/// </summary>
	void Awake()
	{
		for(int i = 0; i < 5; i++)
		{
			Button buildBtn = transform.Find("Button " + (i + 1)).GetComponent<Button>();
			Button repairBtn = transform.Find("Button " + (i + 6)).GetComponent<Button>();
			
			TestButtonHandler buildHandler = buildBtn.gameObject.AddComponent<TestButtonHandler>();
			buildHandler.index = i;
			buildHandler.type = TestButtonType.Build;
			
			TestButtonHandler repairHandler = repairBtn.gameObject.AddComponent<TestButtonHandler>();
			repairHandler.index = i;
			repairHandler.type = TestButtonType.Repair;
			
			buildButtons[i] = buildBtn;
			repairButtons[i] = repairBtn;
		}
		
		for(int i = 0; i < 10; i++)
		{
            Button testButton = transform.Find("Test" + (i + 1)).GetComponent<Button>();
            testButtons[i] = testButton;
        }
		
		testButtons[0].GetComponentInChildren<Text>().text = "慢放";
		testButtons[0].onClick.AddListener(OnSlowPlay);
		
		testButtons[1].GetComponentInChildren<Text>().text = "镜头抖动";
		testButtons[1].onClick.AddListener(OnShake);
		
		testButtons[2].GetComponentInChildren<Text>().text = "隐藏过岛";
		testButtons[2].onClick.AddListener(OnHideFindNewIsland);
		
		testButtons[3].GetComponentInChildren<Text>().text = "自己被打";
		testButtons[3].onClick.AddListener(OnSelfBeAttacked);
		
		testButtons[4].GetComponentInChildren<Text>().text = "Loading";
		testButtons[4].onClick.AddListener(OnLoading);
		
		testButtons[5].GetComponentInChildren<Text>().text = "重设超时";
		testButtons[5].onClick.AddListener(OnTimeout);
		
		testButtons[6].GetComponentInChildren<Text>().text = "登出";
		testButtons[6].onClick.AddListener(OnLogout);
		
		testButtons[7].GetComponentInChildren<Text>().text = "盾掉";
		testButtons[7].onClick.AddListener(OnShieldAttack);

        testButtons[8].GetComponentInChildren<Text>().text = "清除数据";
        testButtons[8].onClick.AddListener(OnDeletePrefs);

        testButtons[9].GetComponentInChildren<Text>().text = "体力动画";

        // This second assignment overwrites the label set just before it, so the last button shows
        // this text and runs OnUnloadResources.
        testButtons[9].GetComponentInChildren<Text>().text = "卸载资源";
        testButtons[9].onClick.AddListener(OnUnloadResources);


    }

    void Update()
    {
        // Pressing A fires BuildEffect with no argument, for testing without a button.
        if(Input.GetKeyDown(KeyCode.A))
        {
            EventCenter.Invoke("BuildEffect", null);
        }
    }
	
	void OnSlowPlay()
	{
		// Compares exactly with 1, so any other scale, such as 0.5, goes back to 1.
		Time.timeScale = Time.timeScale == 1f ? 0.1f : 1f;
	}
	
	void OnShake()
	{
		Global.camera.StartCoroutine(Global.camera.Shake(0.4f));
	}
	
	void OnLoading()
	{
		Global.loadingActive = true;
	}

    void OnHideFindNewIsland(){
        FindNewIslandPanel.Hide();
    }
	
	void OnSelfBeAttacked()
	{
		JsonData data = new JsonData();
		data["id"] = 3;
		// There is an even chance of a defended hit. Building 0 gains 1 health if defended,
		// otherwise 0.5.
		bool defend = Random.value < 0.5f;
		data["defend"] = defend;
		Global.islandData.buildingHps[0] += defend ? 1 : 0.5f;
		EventCenter.Invoke("SelfBeAttacked", data);
	}
	
	void OnPauseGame()
	{
		GameController gameController = GameObject.Find("GameController").GetComponent<GameController>();
		gameController.BroadcastMessage("OnApplicationPause", false);
	}
	
	void OnTimeout()
	{
		// Flips between 10 and 0.01; any value other than 10 becomes 10.
		Config.DefaultTimeout = Config.DefaultTimeout == 10 ? 0.01f : 10;
	}
	
	void OnLogout()
	{
		EventCenter.Invoke("Logout", null);
	}
	
	void OnTest()
	{
		Debug.Log(buildButtons[0].gameObject.GetComponent<Image>() == null);
	}
	
	void OnShieldAttack()
	{
		EventCenter.Invoke("ShieldAttacked", null);
	}


    void OnDeletePrefs()
    {
        // Wipes all saved preferences and the cached downloaded asset bundles.
        PlayerPrefs.DeleteAll();
        Caching.CleanCache();
    }
	
	void OnAddEnergy()
	{
        // Requests energy five above the current value, with effect flag 1.
        EventCenter.Invoke("AddEnergy", Utils.Hash("energy", Global.wheelData.energy + 5, "effect", 1));
    }


    void OnUnloadResources()
    {
        // Forces a full managed garbage collection.
        System.GC.Collect();
    }

    
    void OnUpdateGame()
    {
        GameController gameController = GameObject.FindObjectOfType<GameController>();
        // The coroutine runs on this object, so it stops if this object is destroyed or
        // deactivated.
        StartCoroutine(gameController.UpdateGame());
    }
}
