/*
 * Shows one pet from Pet.datas as a card: a gray sprite and "???" when the pet is not owned,
 * otherwise a camera render texture with name, level, level-up arrows and an energy bar. Init
 * stores the id, builds the whole card through RefreshPanel and sizes the render image on a later
 * frame. Update refreshes only the energy part, every 10 seconds, for owned pets. Leap and
 * LightRawImg give visual feedback. OnPointerClick either swaps a resting pet into a carry socket
 * through the parent UIPets or opens the detail view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Holoville.HOTween;

public class UIPetCard : MonoBehaviour
{
    [SerializeField]
    private RectTransform rawImg;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Sprite[] iconGray;
    [SerializeField]
    private GameObject status;
    [SerializeField]
    private GameObject light;
    [SerializeField]
    private GameObject btnUnlock;
    [SerializeField]
    private Text nick;
    [SerializeField]
    private Text lv;
    [SerializeField]
    private GameObject upArrows;
    [SerializeField]
    private RectTransform energySocket;
    [SerializeField]
    private RectTransform energyBar;
    [SerializeField]
    private Text energyText;
    [SerializeField]
    private GameObject newTag;
    [SerializeField]
    private Sprite enerBarSprite;
    [SerializeField]
    private Sprite enerBarCanUseSprite;

    private int _id;
    public int id { get { return _id; } }

    private UIPets _uiPets;
    /// <summary>
    /// Looked up from the parents on first use and cached after that.
    /// </summary>
    private UIPets uiPets
    {
        get
        {
            if (_uiPets == null)
            {
                _uiPets = GetComponentInParent<UIPets>();
            }
            return _uiPets;
        }
    }

    public void Init(int id)
    {
        CoroutineProxy.Start(ResetRawImgSize());
        _id = id;
        RefreshPanel();
    }

    /// <summary>
    /// Waits until the end of the frame so the card's own rect has its final height. Example: a
    /// card 200 high gives (200 / 2 - 32) * 1.7 = 115.6, so the image becomes a 115.6 square.
    /// </summary>
    private IEnumerator ResetRawImgSize()
    {
        yield return new WaitForEndOfFrame();

        float height = (transform as RectTransform).rect.height;
        height = height / 2 - 32;
        height *= 1.7f;
        rawImg.sizeDelta = new Vector2(height, height);
    }

    /// <summary>
    /// Time of the last energy refresh. It is reset on enable, so the first refresh comes 10
    /// seconds after the card appears.
    /// </summary>
    private float time;
    void OnEnable()
    {
        time = Time.time;
    }

    void Update()
    {
        // The id is validated before Pet.datas is indexed.
        if (!Pet.CheckID(id)) return;
        if (Pet.datas[id].status == PetStatus.notOwn) return;
        if (Time.time - time > 10)
        {
            time = Time.time;
            RefreshEnergy();
        }
    }

    void RefreshPanel()
    {
        // Re-parents the image to this card and clears any scale left by Leap before the card
        // picks its look.
        rawImg.SetParent(transform);
        rawImg.gameObject.SetActive(false);
        rawImg.localScale = Vector3.one;
        switch (Pet.datas[id].status)
        {
            case PetStatus.notOwn:
                icon.gameObject.SetActive(true);
                rawImg.gameObject.SetActive(false);
                // The gray sprites are indexed by id - 1, so pet ids start at 1 and need one
                // sprite each.
                icon.sprite = iconGray[id - 1];
                icon.SetNativeSize();
                break;
            default:
                icon.gameObject.SetActive(false);
                rawImg.gameObject.SetActive(true);
                rawImg.GetComponent<RawImage>().texture = PetCameraController.getPetShow(id, false);
                LightRawImg();
                break;
        }
        status.SetActive(Pet.datas[id].status != PetStatus.notOwn);
        btnUnlock.SetActive(!status.activeSelf);
        RefreshLv();
        RefreshEnergy();
        if (Pet.datas[id].status == PetStatus.notOwn)
        {
            nick.text = "???";
        }
        else
        {
            nick.text = Pet.datas[id].name;
        }
        //new
        string key = string.Format("PetNew{0}{1}", Global.userData.uid, id);
        if (PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) == 0)
        {
            newTag.SetActive(true);
        }
        else
        {
            newTag.SetActive(false);
        }
    }

    void RefreshLv()
    {
        if (Pet.datas[id].status == PetStatus.notOwn)
        {
            lv.text = "?";
        }
        else
        {
            lv.text = Pet.datas[id].level.ToString();
        }
        upArrows.SetActive(Pet.datas[id].canLevelUp);
    }

    public void RefreshEnergy()
    {
        int mp = Pet.datas[id].mp;
        int mpMax = Pet.datas[id].mpMax;
        float offsetMin = 0;
        energyText.text = string.Format("{0}/{1}", mp, mpMax);
        // An empty bar has width 0. Otherwise the width runs from 17 to the socket width minus 7.
        // Example: a socket 207 wide with 50/100 gives Lerp(17, 200, 0.5) = 108.5.
        if (mp > 0)
        {
            offsetMin = Mathf.Lerp(17, energySocket.sizeDelta.x - 7, (float)mp / mpMax);
        }
        
        energyBar.GetComponent<Image>().sprite = Pet.datas[id].canUseSkill ? enerBarCanUseSprite : enerBarSprite;
        energyBar.sizeDelta = new Vector2(offsetMin, 14);

        // The glow shows only for a carried pet that is not yet full, and the RectMask2D on its
        // parent is switched in step with it.
        light.SetActive(Pet.datas[id].status == PetStatus.carry && !Pet.datas[id].isMpFull);
        //重置下 不然显示不出来 -_-||
        light.transform.parent.GetComponent<RectMask2D>().enabled = light.activeSelf;
    }

    public void LightRawImg()
    {
        rawImg.GetComponent<RawImage>().color = Color.white;
    }

    /// <summary>
    /// Resting pets pulse to 1.1 scale and back over 0.2 s each way. Any running tween on the image
    /// is killed first so pulses do not stack.
    /// </summary>
    public void Leap()
    {
        switch (Pet.datas[id].status)
        {
            case PetStatus.rest:
                HOTween.Kill(rawImg);
                HOTween.To(rawImg, 0.2f, new TweenParms().Prop("localScale", 1.1f * Vector3.one).OnComplete(delegate
                {
                    HOTween.To(rawImg, 0.2f, new TweenParms().Prop("localScale", Vector3.one));
                }));
                break;
            default:
                // Other pets are dimmed to dark gray; LightRawImg, called from RefreshPanel,
                // restores white.
                rawImg.GetComponent<RawImage>().color = new Color(0.2f, 0.2f, 0.2f);
                break;
        }
    }

    public void OnPointerClick()
    {
        if (UIPet.isMask)
        {
			// During the guide, only a resting pet with id 4 reacts, and every other click is
			// swallowed.
			if(PetGuide.isGuiding)
			{
				if(id == 4 && Pet.datas[id].status == PetStatus.rest)
				{
					CoroutineProxy.Start(uiPets.ReplaceCarry(id));
				}
				return;
			}

            switch (Pet.datas[id].status)
            {
                case PetStatus.rest:
                    CoroutineProxy.Start(uiPets.ReplaceCarry(id));
                    break;
                default:
                    // A click on a pet that is not resting while masked just removes the mask.
                    uiPets.GetComponentInParent<UIPet>().MaskAll(false);
                    break;
            }
        }
        else
        {
            UIPet.Go2Detail(id);
        }
    }
}
