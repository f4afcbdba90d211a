/*
 * Drives one carry socket whose id encodes its state: negative is a locked socket, 0 is an empty
 * one and a positive value is a carried pet. Init starts SetImg, which sets the sprite, rebuilds
 * the energy effect and can play a spin. A click on a locked socket shows a tip. On any other
 * socket the click marks it as UIPets.replaceCache, masks the pet list through UIPet and enlarges
 * it; Update shrinks it back on the next mouse press. While enabled, the socket follows the
 * "PetCarryEffect" event to show or hide its effect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class UIPetCarry : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Sprite socket;
    [SerializeField]
    private Sprite unlockSocket;
    [SerializeField]
    private GameObject effect;
    [SerializeField]
    private GameObject effectFull;
    [SerializeField]
    private GameObject iconChange;

    private GameObject curEffect;

    private Transform trans;
    private int _id;
    public int id { get { return _id; } }

    /// <summary>
    /// These are static, so all sockets share the parents found on the first click.
    /// </summary>
    private static UIPet uiPet;
    private static UIPets uiPets;

    private bool isFull;

    void Awake()
    {
        name = "_";
        isFull = true;
        trans = transform;
    }
    void OnEnable()
    {
        EventCenter.AddListener("PetCarryEffect", OnPetCarryEffectVisible);
    }
    void OnDisable()
    {
        EventCenter.RemoveListener("PetCarryEffect", OnPetCarryEffectVisible);
    }
    void OnPetCarryEffectVisible(object obj)
    {
        // Payloads that are not bool are ignored.
        if (!(obj is bool)) return;
        if ((bool)obj)
        {
            ShowEffect();
        }
        else
        {
            HideEffect();
        }
    }

    public void OnClick()
    {
        if (id < 0)
        {
            // The unlock tip shows -id * 3. Example: id -2 gives 6.
            TopTip.Show(string.Format(Language.GetText("UI.Pet.SocketUnlok"), -id * 3));
        }
        else
        {
            if (uiPets == null)
            {
                uiPets = GetComponentInParent<UIPets>();
            }
            uiPets.replaceCache = this;
            if (uiPet == null)
            {
                uiPet = uiPets.GetComponentInParent<UIPet>();
            }
            uiPet.MaskAll(true);
            HOTween.To(trans, 0.25f, new TweenParms().Prop("localScale", 1.2f * Vector3.one).Ease(EaseType.EaseOutBack));
        }
    }

    void Update()
    {
        // Empty sockets (id 0) skip the id check.
        if (id != 0 && !Pet.CheckID(id)) return;
        // A scale above 1 means OnClick enlarged this socket. The next mouse press resets it,
        // except while the guide runs.
        if (trans.localScale.x > 1 && !PetGuide.isGuiding && Input.GetMouseButtonDown(0))
        {
            HOTween.Kill(trans);
            trans.localScale = Vector3.one;
        }
    }

    public void Init(int id, bool withEffecct = false)
    {
        if (Pet.CheckID(id))
        {
            isFull = Pet.datas[id].isMpFull;
        }
        else
        {
            isFull = true;
        }

        trans.localScale = Vector3.one;
        CoroutineProxy.Start(SetImg(id, withEffecct));
    }

    public void Show()
    {
        icon.enabled = true;
    }
    public void Hide()
    {
        icon.enabled = false;
        iconChange.SetActive(false);
        CleanEffect();
    }

    public void ShowEffect()
    {
        if (!Pet.CheckID(id)) return;
        // An effect already built is reused rather than created again.
        if (curEffect != null)
        {
            curEffect.SetActive(true);
            return;
        }
        curEffect = Instantiate(Pet.datas[id].isMpFull ? effectFull : effect);
        curEffect.transform.SetParent(trans, false);
        // The full effect sits at the socket centre and the normal one 49 units below it.
        curEffect.transform.localPosition = (Pet.datas[id].isMpFull ? 0 : 49) * Vector3.down;
    }
    public void HideEffect()
    {
        if (curEffect == null) return;
        curEffect.SetActive(false);
    }
    public void CleanEffect()
    {
        if (curEffect != null)
        {
            Destroy(curEffect);
        }
    }

    /// <summary>
    /// Any old effect is removed before _id changes, so an effect never outlives the pet it belongs
    /// to.
    /// </summary>
    IEnumerator SetImg(int id, bool withEffect)
    {
        CleanEffect();
        _id = id;
        if (id < 0)
        {
            icon.sprite = unlockSocket;
            icon.SetNativeSize();
            iconChange.SetActive(false);
        }
        else if (id == 0)
        {
            icon.sprite = socket;
            icon.SetNativeSize();
            iconChange.SetActive(false);
        }
        else
        {
            icon.sprite = Global.assets.wantedAndPetIcon.sprites[id];
            icon.SetNativeSize();
            iconChange.SetActive(true);

            // Delayed 0.4 s while the detail panel is hiding.
            yield return new WaitForSeconds(UIPetDetail.isHiding ? 0.4f : 0);
            CleanEffect();
            ShowEffect();

            if (withEffect)
            {
                iconChange.SetActive(false);
                float duration = 0.3f;
                float time = 0;
                while (time < duration)
                {
                    // The Y angle falls from 720 to -720 along a cosine over 0.3 s. The change
                    // icon is hidden during the spin, and the rotation is zeroed afterwards.
                    trans.localEulerAngles = Mathf.Cos(time / duration * Mathf.PI) * Vector3.up * 720;
                    yield return null;
                    time += Time.deltaTime;
                }
                trans.localEulerAngles = Vector3.zero;
                iconChange.SetActive(true);
            }
        }
    }
}
