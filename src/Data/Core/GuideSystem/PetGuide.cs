/*
 * Runs a tutorial that walks the player through picking a skill option and then through the pet
 * screen: putting a pet card on a socket, feeding, levelling up and closing two panels. The static
 * coroutines GuideSteal and GuideCheckPet first check a per-pet step saved in UserPrefs, then load
 * the one guide prefab through Initialize. They then run instance coroutines that place the click
 * hint, mask and text panel over each target and poll static flags once per frame until the action
 * is done. Global.locked is switched on around short waits to hold input. SetGuideStep records
 * progress, and OnDestroy unloads the asset and clears the static flags.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween.Core;


public class PetGuide : MonoBehaviour
{
    /// <summary>
    /// Panel of guide texts; its Show and Hide fade a shared CanvasGroup (see PetGuideTexts).
    /// </summary>
    public PetGuideTexts texts;

    /// <summary>
    /// Used as the mask's top when the top mask is off; SetTopMaskActive switches between the two.
    /// </summary>
    public RectTransform maskNormalTop;

    public GuideMask mask;
    public GuideMask topMask;

    public GuideClick click;
    public GuideSwipe swipe;

    public static GuideClickTarget wheelButtonClickTarget;

    /// <summary>
    /// The single instance created by Initialize; the static coroutines reach their instance steps
    /// through it, so it must be loaded before they use it.
    /// </summary>
    public static PetGuide guide = null;

    public static bool isGuiding
    {
        get
        {
            return isGuidingSteal || isGuidingCheck || isGuidingSecondPet;
        }
    }

    static bool mIsGuidingCheck = false;

    public static bool isGuidingCheck
    {
        get
        {
            return mIsGuidingCheck;
        }
        set
        {
            // When it is PetGuide.isGuidingCheck = false, MapShip should not change status
            if (value && MapManager.Instance.mapshipguide != null)
                MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus = MapShipGuideStatus.Hide;
            mIsGuidingCheck = value;
        }
    }

    /// <summary>
    /// Kept after loading so OnDestroy can unload the prefab asset.
    /// </summary>
    static GameAssetRequest request;

    /// <summary>
    /// Creates the instance only when guide is null; it yields until the async load completes, then
    /// takes PetGuide from the spawned object.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (guide == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Guide/PetGuide");
            yield return request;
            guide = Instantiate(request.asset as GameObject).GetComponent<PetGuide>();
        }
    }

    void Awake()
    {
        // Mask and top mask start hidden; click, swipe and texts stay active so their Show and
        // Hide calls work later.
        mask.sliced = false;
        mask.gameObject.SetActive(false);
        topMask.gameObject.SetActive(false);
        click.gameObject.SetActive(true);
        swipe.gameObject.SetActive(true);
        texts.gameObject.SetActive(true);
    }

    void OnDestroy()
    {
        // Guide objects are destroyed with a delay at the end of each flow, so this clears every
        // static progress flag once a walkthrough ends.
        request.Unload();
        Reset();
    }

    static bool isGuidingSteal = false;

    /// <summary>
    /// Runs only when pet 4 is at step 1 and moves it to step 2, the step GuideCheckPet requires.
    /// isGuidingSteal is set before the check, so isGuiding already reports true while it runs.
    /// Input stays locked while the prefab loads.
    /// </summary>
    public static IEnumerator GuideSteal()
    {
        isGuidingSteal = true;
        if (!isValidStep(4, 1))
        {
            isGuidingSteal = false;
            yield break;
        }
        Global.locked = true;
        yield return Initialize();
        Global.locked = false;
        yield return guide.StartCoroutine(guide.UseOctopus());
        SetGuideStep(4, 2);
        isGuidingSteal = false;
    }

    /// <summary>
    /// Waits for the skill selector, locks input for half a second, then points the hint and a 1.6×
    /// mask at the first child of option 4. It then waits until the octopus skill is in use. If
    /// there is no option 4, the coroutine ends here.
    /// </summary>
    IEnumerator UseOctopus()
    {
        Global.locked = true;
        while (!UISkillSelector.active)
            yield return 0;
        yield return new WaitForSeconds(.5f);
        Global.locked = false;
        Transform option = UISkillSelector.GetOptionByID(4);
        if (option == null)
            yield break;
        option = option.GetChild(0);
        GuideClickTarget tar = new GuideClickTarget(option, 1f);
        click.Show(tar, 0f);
        mask.target = new GuideMaskTarget(option as RectTransform, Vector2.one * 1.6f);
        mask.Show(true);
        texts.Show(texts.skillInfo, true, 0f);
        while (!UISkillSelector.isUsingOctopus)
            yield return 0;
        CloseGuideComponents();
    }

    /// <summary>
    /// Requires pet 4 at step 2 and waits for the camera to reach Play. If the pet entrance is
    /// hidden, the step for id is cleared and the guide is destroyed after one second without
    /// showing anything; otherwise the pet-screen walkthrough runs first.
    /// </summary>
    public static IEnumerator GuideCheckPet(int id)
    {
        isGuidingCheck = true;
        if (!isValidStep(4, 2))
        {
            isGuidingCheck = false;
            yield break;
        }
        yield return Initialize();
        while (Global.camera.status != CameraStatus.Play)
            yield return 0;
        Global.locked = true;
        yield return new WaitForSeconds(.2f);
        Global.locked = false;

        if (UIPetEntrance.visible)
        {
            // Yielding the iterator runs CheckPet nested in this coroutine, which is hosted by
            // whatever started GuideCheckPet.
            yield return guide.CheckPet(id);
            SetGuideStep(id, 0);
            isGuidingCheck = false;
        }
        else
        {
            SetGuideStep(id, 0);
            isGuidingCheck = false;
            Destroy(guide.gameObject, 1f);
        }
    }


    /// <summary>
    /// Highlights the pet entrance button with a 1.8× mask until uiPetShow is set, then continues
    /// into socket placement and the detail panel.
    /// </summary>
    IEnumerator CheckPet(int id)
    {
        Global.locked = true;
        yield return new WaitForSeconds(.5f);
        Transform btnPet = UIPetEntrance.btn;
        Global.locked = false;

        var clickTar = new GuideClickTarget(btnPet, 1);
        click.Show(clickTar, 0f);
        texts.Show(texts.toUIPet, true, 0f);
        mask.target = new GuideMaskTarget(btnPet as RectTransform, Vector2.one * 1.8f);
        mask.Show(true);

        while (!uiPetShow)
            yield return 0;

        click.Hide();
        
        yield return Guide2Carry();
        yield return GuideToSecondaryPanel(id);
    }

    static bool isGuidingSecondPet = false;

    /// <summary>
    /// Highlights the carry area, then card 4, and after a 0.7 s pause highlights card 4 again so
    /// the player clicks it. It stops early if the carry area transform is null.
    /// </summary>
    IEnumerator Guide2Carry()
    {
        mask.Hide(true);
        var rect = UIPet.GetTransForPetGuide(PetGuideTrans.carryArea) as RectTransform;
        if (rect == null)
            yield break;
        yield return Wait4ClickSocket(rect);
        //Puts the 4th pet on the socket
        rect = UIPet.FindPetCard(4).transform as RectTransform;
        yield return Wait4Carry(rect);
        //Clicks the pet dragged onto
        rect = CarryPetRect();
        texts.Hide(true, 0f);
        mask.Hide(true);
        click.Hide();

        yield return new WaitForSeconds(.7f);
        click.Show(new GuideClickTarget(rect, 1), 0f);
        mask.target = new GuideMaskTarget(rect, Vector2.one);
        mask.Show(true);
    }

    /// <summary>
    /// Ends when draggingFinished is set or UIPet.isMask becomes true, checking once per frame.
    /// </summary>
    IEnumerator Wait4ClickSocket(RectTransform rect)
    {
        var clickTar = new GuideClickTarget(rect, 1);
        click.Show(clickTar, 0f);
        mask.target = new GuideMaskTarget(rect, Vector2.one * 2);
        mask.Show(true);
        texts.Show(texts.introMana, true, 0);
        while (!draggingFinished)
        {
            if (UIPet.isMask)
                break;
            yield return 0;
        }
        mask.Hide(true);
    }

    /// <summary>
    /// Moves the click hint onto the card and waits until draggingFinished or pet 4's status
    /// reaches 0.
    /// </summary>
    IEnumerator Wait4Carry(RectTransform rect)
    {
        click.Hide();
        var clickTar = new GuideClickTarget(rect, 1);
        click.Show(clickTar, 0f);
        while (!draggingFinished)
        {
            if (Pet.datas[4].status == 0)  //if the 4th pet card was put on a socket
                break;
            yield return 0;
        }
    }

    RectTransform CarryPetRect()
    {
        return UIPet.FindPetCard(4).transform as RectTransform;
    }

    /// <summary>
    /// Waits for the detail panel to show, then clears the hint and mask before the info steps.
    /// </summary>
    public IEnumerator GuideToSecondaryPanel(int id)
    {
        while (!UIPetDetail.isShowing)
            yield return 0;
        mask.Hide(true);
        click.Hide();
        yield return GuidePetInfo(id);
    }

    /// <summary>
    /// Each step places mask, hint and text on a target and waits on a flag: feed button, end of
    /// feeding, level-up button, end of level-up, first close, then any mouse press. Input stays
    /// locked between a click and its result. Afterwards the step for id is cleared and the object
    /// is destroyed after 5 s, which triggers Reset.
    /// </summary>
    IEnumerator GuidePetInfo(int id)
    {
        Transform maskTargetTrans = null;
        Transform clickTargetTrans = null;
        GuideClickTarget clickTarget = null;

        maskTargetTrans = UIPet.GetTransForPetGuide(PetGuideTrans.energy);   //Points to the role's info region
        mask.target = new GuideMaskTarget((maskTargetTrans as RectTransform), new Vector2(1.2f, 2f));
        mask.Show(true);

        // btnFeed is looked up as a sibling of the energy region through its parent.
        clickTargetTrans = UIPet.GetTransForPetGuide(PetGuideTrans.energy).parent.FindChild("btnFeed"); //Clicks "feed"
        click.gameObject.SetActive(true);
        clickTarget = new GuideClickTarget(clickTargetTrans, 1);
        click.Show(clickTarget, 0);
        texts.Show(texts.feed, true, 0f);
        while (!onFeedingBtnClick)
            yield return 0;

        Global.locked = true;
        texts.Hide(true, 0f);
        mask.Hide(true);
        click.Hide();
        // Escape ends this wait as well as feedingFinished.
        while (!feedingFinished)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                break;
            yield return 0;
        }

        //Clicks "levelUp"
        maskTargetTrans = UIPet.GetTransForPetGuide(PetGuideTrans.levelUp);
        mask.target = new GuideMaskTarget(maskTargetTrans as RectTransform, Vector2.one * 1.5f);
        mask.Show(true);
        clickTargetTrans = UIPet.GetTransForPetGuide(PetGuideTrans.levelUp);
        clickTarget = new GuideClickTarget(clickTargetTrans, 1);
        click.Show(clickTarget, 0);
        texts.Show(texts.levelUp, true, 0f);
        // Input stays locked for 0.2 s after the level-up hint appears.
        yield return new WaitForSeconds(.2f);
        Global.locked = false;
        while (!onLevelUpBtnClick)
            yield return 0;
        Global.locked = true;
        texts.Hide(true, 0f);
        mask.Hide(true);
        click.Hide();
        while (!levelUpFinished)
            yield return 0;

        //First close button
        clickTargetTrans = UIPet.GetTransForPetGuide(PetGuideTrans.firstClose);
        clickTarget = new GuideClickTarget(clickTargetTrans, 1f);
        click.Show(clickTarget, 0);
        texts.Hide(true, 0f);
        Global.locked = false;
        while (!closingFinished)
            yield return 0;
        mask.Hide(true);
        Global.locked = true;
        yield return new WaitForSeconds(.3f);
        Global.locked = false;
        //Second close button
        clickTargetTrans = UIPet.GetTransForPetGuide(PetGuideTrans.secondClose);
        clickTarget = new GuideClickTarget(clickTargetTrans, 1);
        click.Show(clickTarget, 0);

        // Any press of mouse button 0 ends the guide here, not only a press on the second close
        // button.
        yield return CloseComponentsWhenTouch();
        SetGuideStep(id, 0);
        Destroy(gameObject, 5f);
    }

    IEnumerator CloseComponentsWhenTouch()
    {
        while (!Input.GetMouseButtonDown(0))
            yield return 0;
        CloseGuideComponents();
    }

    /// <summary>
    /// Hides all four components; click and mask are reached through the static guide, the others
    /// through this instance.
    /// </summary>
    void CloseGuideComponents()
    {
        guide.click.Hide();
        swipe.Hide();
        guide.mask.Hide(true);
        texts.Hide(true, 0f);
    }

    /// <summary>
    /// isGuidingCheck is set through its setter with false, so the map ship guide status is left
    /// unchanged.
    /// </summary>
    private void Reset()
    {
        isGuidingSteal = false;
        isGuidingCheck = false;
        uiPetShow = false;
        onFeedingBtnClick = false;
        feedingFinished = false;
        onLevelUpBtnClick = false;
        levelUpFinished = false;
        closingFinished = false;
        needPetGuide = false;
        isGuidingSecondPet = false;
    }


    /// <summary>
    /// Makes the mask's top either the top mask or maskNormalTop and activates only that one.
    /// </summary>
    private void SetTopMaskActive(bool value)
    {
        mask.top = value ? topMask.transform as RectTransform : maskNormalTop;
        topMask.gameObject.SetActive(value);
        maskNormalTop.gameObject.SetActive(!value);
    }

    public static bool isValidStep(int petId, int step)
    {
        return GetGuideStep(petId) == step;
    }

    /// <summary>
    /// Returns 0 when uid is 0 or no key is stored. Keys are per pet, e.g. pet 4 gives
    /// "PetGuide.Step4".
    /// </summary>
    public static int GetGuideStep(int petId)
    {
        if (Global.userData.uid == 0)
            return 0;
        var key = "PetGuide.Step" + petId;
        return UserPrefs.GetInt(key, 0);
    }

    /// <summary>
    /// Step 0 deletes the key, which then reads back as 0 through the default; other steps are
    /// written and saved at once.
    /// </summary>
    public static void SetGuideStep(int petId, int step)
    {
        if (Global.userData.uid == 0)
            return;
        var key = "PetGuide.Step" + petId;
        if (step == 0)
            UserPrefs.DeleteKey(key);
        else
        {
            UserPrefs.SetInt(key, step);
            UserPrefs.Save();
        }
    }

    /// <summary>
    /// Flags polled by the guide coroutines; Reset clears all of them except draggingFinished.
    /// </summary>
    public static bool draggingFinished;

    public static bool uiPetShow;

    public static bool onFeedingBtnClick;

    public static bool feedingFinished;

    public static bool onLevelUpBtnClick;

    public static bool levelUpFinished;

    public static bool closingFinished;

    public static bool needPetGuide;
}
