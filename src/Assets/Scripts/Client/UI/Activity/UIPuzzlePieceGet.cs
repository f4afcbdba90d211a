/*
 * Shows a popup for each puzzle piece the player receives, then animates the piece flying toward
 * the activity panel. Init loads and instantiates the prefab once, then runs Show. Show waits for
 * a permitted camera state and walks a hashtable of piece number to count, one popup at a time.
 * Each popup waits on the static visible flag until Claim runs Close, which hides the popup, plays
 * PieceFly and clears the flag so the next entry can appear. PieceFly hands a PieceFly object to
 * HOTween, which drives its linear property to move a sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
using Holoville.HOTween;

public class UIPuzzlePieceGet : MonoBehaviour
{
    public Popup popUp;
    public Text pieceCount;
    public Text pieceCode;
    public Image img;

    public GameObject apear;
    public Image apearImg;

    static GameAssetRequest request;
    public static UIPuzzlePieceGet mInstance;
    /// <summary>
    /// Set true when a piece popup opens and set false only after Close has finished the fly
    /// animation; Show polls it to pause between entries.
    /// </summary>
    public static bool visible = false;
    Vector3 startPos;

    /// <summary>
    /// Callers yield on this; the prefab is loaded only when no instance exists. hash maps piece
    /// number (boxed int key) to the count received.
    /// </summary>
    public static IEnumerator Init(Hashtable hash)
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("PuzzleGet/UI_PuzzlePieceGet");
            yield return request;
            mInstance = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<UIPuzzlePieceGet>();
        }
        yield return mInstance.Show(hash);
    }

    void Awake()
    {
        apear.gameObject.SetActive(false);
    }

    IEnumerator Show(Hashtable hash)
    {
        if (Global.assets.puzzle == null)
            yield return PuzzleAssets.LoadPuzzleAssets();
        // Waits until the camera is in Play, Island, Mapgold or Map status and no island search,
        // busy state, user guide or ship guide is running.
        while ((Global.camera.status != CameraStatus.Play && Global.camera.status != CameraStatus.Island &&
            Global.camera.status != CameraStatus.Mapgold && Global.camera.status != CameraStatus.Map) || Global.isFindingNewIsland || Global.busy || Global.userData.guide != 0 || MapShipGuide.isGuiding)
            yield return null;
        foreach (DictionaryEntry de in hash)
        {
            // Keys are 1-based piece numbers, so piece 3 uses spColor[2].
            img.sprite = Global.assets.puzzle.spColor[(int)de.Key - 1];
            img.SetNativeSize();
            pieceCount.text = "X " + de.Value.ToString();
            pieceCode.text = Language.GetText("UI.Puzzle.PieceGet") + " " + de.Key.ToString();
            visible = true;
            EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "pic", "notice", true));
            AudioPlayer.Play("cong.mp3");
            yield return popUp.Show(true);
            // Stays here until Close clears visible, so only one piece popup is shown at a time.
            while (visible)
                yield return null;
        }
     }

    IEnumerator Close()
    {
        yield return popUp.Hide(true);
        yield return PieceFly(); 
        visible = false;
    }

    public void Claim()
    {
        CoroutineProxy.Start(Close());
    }

    public IEnumerator PieceFly()
    {
        // The flight runs only in Play or Island status; in Mapgold or Map nothing happens and
        // Close finishes at once.
        if (Global.camera.status == CameraStatus.Play || Global.camera.status == CameraStatus.Island)
        {
            Global.locked = true;
            apear.gameObject.SetActive(true);
            apearImg.sprite = img.sprite;
            apearImg.SetNativeSize();
            yield return new WaitForSeconds(0.7f);
            apear.gameObject.SetActive(false);
            Rect start = UIUtils.UISpaceToScreen(img.transform as RectTransform);
            if (Global.camera.cameraEnabled)
            {
                startPos = Global.camera.cameraComponent.ScreenToWorldPoint(new Vector3(start.center.x, start.center.y, 2));
            }
            else
            {
                Global.locked = false;
                yield break;
            }

            PieceFly flyer = new PieceFly();
            flyer.piece = CreatePiece();
            flyer.startPos = startPos;
            // Tweens flyer.linear from 0 to 1 over 0.65 s; each set moves the sprite along the
            // lerp in PieceFly, and completion destroys the sprite and unlocks.
            HOTween.To(flyer, 0.65f, new TweenParms().
                 Prop("linear", 1).
                 OnComplete(() =>
                 {
                     Destroy(flyer.piece);
                     Global.locked = false;
                 }));
            HOTween.To(flyer.piece.transform, 0.6f, new TweenParms().Prop("localScale", Vector3.one * 0.08f));
        }
    }

    GameObject CreatePiece()
    {
        GameObject piece = new GameObject();
        piece.AddComponent<SpriteRenderer>();
        piece.GetComponent<SpriteRenderer>().sprite = img.sprite;   
        piece.transform.localScale = Vector3.one * 0.18f;
        return piece;
    }

    void OnDestroy()
    {
        request.Unload();
    }
} 

/// <summary>
/// Tween target whose linear value from 0 to 1 places piece between startPos and the second child
/// of the activity container; the end point is read again on every set.
/// </summary>
public class PieceFly
{
    public GameObject piece;
    float mLinear;

    public Vector3 startPos;

    public float linear
    {
        get { return mLinear; }
        set
        {
            mLinear = value;
            if (piece != null)
                piece.transform.position = Vector3.Lerp(startPos, ActivityCenter.mInstance.container.GetChild(1).position, linear);
        }
    }
}
