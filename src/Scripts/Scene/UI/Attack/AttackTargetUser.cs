/*
 * Shows the attacked player's name and head as a lazily loaded singleton popup from
 * "Attack/AttackTargetUser". Show sets data, which fills the labels, and ShowInternal then spins
 * and scales the container in, optionally after a shield break effect. Hide reverses the tween and
 * destroys the whole object when it ends, which releases the shared request, so the next Show
 * loads the prefab again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Holoville.HOTween;

public class AttackTargetUser : MonoBehaviour
{
    public Transform container;
    public Transform shield;
    public Text nick;

    private static AttackTargetUser mInstance;
    private static GameAssetRequest request;

    void Awake()
    {
        // The root scale at load time is the target size for every show tween.
        showScale = transform.localScale;
        container.gameObject.SetActive(false);
        shield.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        request.Unload();
    }

    private IslandData mData;

    public IslandData data
    {
        get { return mData; }
        set
        {
            mData = value;
            if (mData != null)
            {
                var old = container.gameObject.activeSelf;
                // BroadcastMessage does not reach inactive objects, so the container is switched
                // on for the call and its previous state is restored afterwards.
                container.gameObject.SetActive(true);
                nick.text = mData.nick;
                // The head key is "head/" plus the id when head is positive, and headUrl
                // otherwise.
                gameObject.BroadcastMessage("updateData",
                    Utils.Hash(
                        "head",
                        mData.head > 0 ? "head/" + mData.head : mData.headUrl));
                container.gameObject.SetActive(old);
            }
        }
    }

    public static IEnumerator Show(IslandData data, bool isShowShield)
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Attack/AttackTargetUser");
            yield return request;

            GameObject go = Instantiate(request.asset as GameObject);
            go.name = "AttackTargetUser";
            mInstance = go.GetComponent<AttackTargetUser>();
        }

        mInstance.data = data;

        mInstance.ShowInternal(isShowShield);
    }

    private Vector3 showScale;

    public void ShowInternal(bool isShowShield)
    {
        var t = 2f;
        container.localScale = showScale * 0.1f;
        // A rotation of 0.25 is a quarter turn, 90 degrees about Z, which the tween unwinds to 0.
        rotation = 0.25f;

        HOTween.Kill(container);
        HOTween.Kill(this);
        if (isShowShield)
        {
            shield.gameObject.SetActive(true);
            AudioPlayer.Play("ShieldBreakWhenAttackOthers.mp3");
        }

        container.localScale = Vector3.zero;
        container.gameObject.SetActive(true);
        // With a shield, both tweens start after 2 * 0.6 = 1.2 seconds; without one they start at
        // once.
        HOTween.To(container, 0.5f, new TweenParms().Prop("localScale", showScale)
            .Delay(isShowShield ? (t * 0.6f) : 0));

        HOTween.To(this, 0.5f, new TweenParms().Prop("rotation", 0)
            .Delay(isShowShield ? (t * 0.6f) : 0));
    }

    public static void Hide()
    {
        if (mInstance != null)
        {
            mInstance.HideInternal();
        }
    }

    public void HideInternal()
    {
        // A popup that is already hidden is left alone, so no second destroy tween starts.
        if (!container.gameObject.activeSelf) return;

        HOTween.Kill(container);
        HOTween.Kill(this);

        HOTween.To(container, 0.3f, new TweenParms().Prop("localScale", showScale * 0.1f));
        HOTween.To(this, 0.3f, new TweenParms().Prop("rotation", 0.25f)
            .OnComplete(OnHideComplete));
    }

    void OnHideComplete()
    {
        container.gameObject.SetActive(false);
        shield.gameObject.SetActive(false);
        Destroy(gameObject);
    }

    private float mRotation;

    public float rotation
    {
        get { return mRotation; }
        set
        {
            if (mRotation == value)
            {
                return;
            }

            mRotation = value;
            container.localEulerAngles = Vector3.forward * mRotation * 360f;
        }
    }
}
