/*
 * Runs the staged gift-box reveal for a newly found island. Init loads the text window and the box
 * prefab and instantiates both the first time; later calls only Reset. OpenGiftBox plays the box
 * intro, then runs OpenGiftStep1 and OpenGiftStep2 in turn. A click can skip either step, and
 * either way everything the step recorded in goList and audioList is turned off or stopped before
 * moving on. ShowReward plays the final reveal and parents the given reward object under the
 * tiliping root.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GiftBox : MonoBehaviour {
    public static GiftBox Instance;
    public static JsonData nextRewardJson;
    private static GameAssetRequest request ;
    private static GameAssetRequest textRequest;
    public Animation boxAnimation1;
    public Animation boxAnimation2;
    public GameObject cannon;
    public GameObject TilipingRoot;
    public GameObject giftBoxShowEffect;
    public GameObject showItemEffect;
    public GameObject backgroundEffect;
    public GameObject islandUpgradeEffect;
    public GameObject effectMask;
    private Vector3 tilipingRootInitLocalPos;
    private Vector3 tilipingRootInitLocalScale;
    private UIFindNewIsland texts;
    /// <summary>
    /// Set true by OpenGiftBox when a step starts and false by the step when its timed part ends;
    /// OpenGiftBox waits on it together with a click.
    /// </summary>
    private bool isCorouting;
    /// <summary>
    /// Objects and sound ids a step turned on, kept so OpenGiftBox can switch them off and stop
    /// them whether the step finished or was cut short by a click.
    /// </summary>
    private List<GameObject> goList = new List<GameObject>();
    private List<int> audioList = new List<int>();

    void Awake()
    {
        boxAnimation1.gameObject.SetActive(false);
        boxAnimation2.gameObject.SetActive(false);
        cannon.SetActive(false);

        // Captured before any reward is shown, so Reset can put the root back to the pose it had
        // when loaded.
        tilipingRootInitLocalPos = TilipingRoot.transform.localPosition;
        tilipingRootInitLocalScale= TilipingRoot.transform.localScale;
    }

    public static IEnumerator Init()
    {
        if (Instance == null)
        {
            textRequest = GameAssets.LoadAsync<GameObject>("SmallFunction/UI_FindNewIsland");
            yield return textRequest;

            request = GameAssets.LoadAsync<GameObject>("NewIslandGift/GiftBox");
            yield return request;

            GameObject go = Instantiate(request.asset as GameObject);
            Instance = go.GetComponent<GiftBox>();

            go = Instantiate(textRequest.asset as GameObject);
            Instance.texts = go.GetComponent<UIFindNewIsland>();

        }
        else
        {
            // Later calls reuse the existing objects and only return them to their hidden start
            // state.
            Instance.Reset();
        }
    }

    void OnDestroy()
    {
        request.Unload();
        textRequest.Unload();
    }

    public IEnumerator OpenGiftBox()
    {
        yield return new WaitForSeconds(1f);

        Instance.gameObject.SetActive(true);
        boxAnimation1.gameObject.SetActive(true);
        boxAnimation1.Play();
        AudioPlayer.Play("NewIslandGiftBoxShow.mp3");
        effectMask.SetActive(true);

        giftBoxShowEffect.SetActive(true);

        yield return new WaitForSeconds(1.7f);

        // Started by name so the StopCoroutine call below can stop it by the same name.
        // isCorouting is set after the start; this works because the step yields before it clears
        // the flag.
        StartCoroutine("OpenGiftStep1");
        isCorouting = true;
        while(!Input.GetMouseButtonDown(0)&&isCorouting)
        {
            yield return null;
        }
        StopCoroutine("OpenGiftStep1");
        texts.Hide(false, 0f);
        foreach(GameObject go in goList)
        {
            go.gameObject.SetActive(false);
        }
        goList.Clear();
        foreach (int i in audioList)
        {
            AudioPlayer.Stop(i);
        }
        audioList.Clear();
        // Waits a frame because GetMouseButtonDown stays true for the whole frame of the click.
        // Without this wait, the click that skipped step 1 would also end step 2 at once.
        yield return null;
        StartCoroutine("OpenGiftStep2");
        isCorouting = true;
        while (!Input.GetMouseButtonDown(0) && isCorouting)
        {
            yield return null;
        }
        StopCoroutine("OpenGiftStep2");
        texts.Hide(false, 0f);
        effectMask.gameObject.SetActive(true);
        foreach (GameObject go in goList)
        {
            go.gameObject.SetActive(false);
        }
        goList.Clear();
        foreach (int i in audioList)
        {
            AudioPlayer.Stop(i);
        }
        audioList.Clear();

    }

    private IEnumerator OpenGiftStep1()
    {
        showItemEffect.SetActive(true);
        goList.Add(showItemEffect);

        audioList.Add(AudioPlayer.Play("NewIslandGiftBoxShowItem.mp3"));
       
        cannon.SetActive(true);
        goList.Add(cannon);

        texts.Show(texts.CannonInfo, true, 0.6f);
        yield return new WaitForSeconds(0.6f);
        backgroundEffect.SetActive(false);
        // Turning it off and on again re-enables it, so anything it starts on enable runs again.
        backgroundEffect.SetActive(true);
        goList.Add(backgroundEffect);

        audioList.Add(AudioPlayer.Play("NewIslandGiftBoxCannon.mp3"));
        
        yield return new WaitForSeconds(1.8f);

        texts.Hide(true, 0f);

        cannon.SetActive(false);

        // After clearing the flag the step idles forever; OpenGiftBox ends it with StopCoroutine.
        isCorouting=false; 
        while (true)
        {
            yield return null;
        }
    }

    private IEnumerator OpenGiftStep2()
    {
        boxAnimation1.gameObject.SetActive(false);
        boxAnimation2.gameObject.SetActive(true);
        boxAnimation2.Play();
        AudioPlayer.Play("NewIslandGiftBoxShowItem.mp3");

        audioList.Add(AudioPlayer.Play("NewIslandGiftBoxShowItem.mp3"));

        yield return new WaitForSeconds(0.3f);

        showItemEffect.SetActive(false);
        showItemEffect.SetActive(true);
        goList.Add(showItemEffect);

        texts.Show(texts.IslandInfo, true, 0.6f);
        yield return new WaitForSeconds(0.6f);

        effectMask.SetActive(false);
        islandUpgradeEffect.SetActive(true);
        goList.Add(islandUpgradeEffect);

        audioList.Add(AudioPlayer.Play("NewIslandGiftBoxShow.mp3"));

        yield return new WaitForSeconds(1.8f);

        effectMask.SetActive(true);

        islandUpgradeEffect.SetActive(false);

        texts.Hide(true, 0f);

        isCorouting = false;
        while (true)
        {
            yield return null;
        }
    }

    public IEnumerator ShowReward(Transform tiliping)
    {
        Transform postionHolder = TilipingRoot.transform.FindChild("PositionHolder");

        showItemEffect.SetActive(false);
        showItemEffect.SetActive(true);
        AudioPlayer.Play("NewIslandGiftBoxShowItem.mp3");

        yield return new WaitForSeconds(0.3f);

        TilipingRoot.SetActive(true);
        // A null tiliping is allowed; the root is still shown, just without a reward attached.
        if (tiliping != null)
        {
            tiliping.SetParent(postionHolder);
        }

        yield return new WaitForSeconds(0.5f);

        boxAnimation2.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        backgroundEffect.SetActive(false);
        backgroundEffect.SetActive(true);
        AudioPlayer.Play("NewIslandGiftBoxShow.mp3");

        yield return new WaitForSeconds(1.8f);

        effectMask.SetActive(false);

    }

    /// <summary>
    /// Returns every part to its hidden start state and restores the root position and scale taken
    /// in Awake. The next OpenGiftBox then starts from the same state as the first.
    /// </summary>
    private void Reset()
    {
        boxAnimation1.gameObject.SetActive(false);
        boxAnimation2.gameObject.SetActive(false);
        cannon.SetActive(false);
        TilipingRoot.SetActive(false);
        TilipingRoot.transform.localPosition = tilipingRootInitLocalPos;
        TilipingRoot.transform.localScale = tilipingRootInitLocalScale;
        giftBoxShowEffect.SetActive(false);
        showItemEffect.SetActive(false);
        backgroundEffect.SetActive(false);
        islandUpgradeEffect.SetActive(false);
        effectMask.SetActive(false);
    }
}
