/*
 * Holds the parts of a reward effect view: it shows or hides the extra-energy line with a
 * localized count and plays a named reward animation through the spine controller.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween.Core;
using Holoville.HOTween;

public class UIEffect : MonoBehaviour
{
    public Text msg;
    public GameObject UI;
    public Button btnHide;
    public GameObject extraEnergy;
    public PropSpineController spineController;
    public FadeImage mask;
    public void SetExtraEnergyNum(int num) {
        extraEnergy.SetActive(num > 0);
        if (!extraEnergy.activeSelf) { return;}
        extraEnergy.GetComponentInChildren<Text>().text = string.Format(Language.GetText("UI.actionBonusExplain.vipEnergy.left"), num);
    }
    public void SetReward(string type)
    {
        if (!gameObject.activeInHierarchy)
        {
            // Activates only this object, so it stays hidden if a parent is inactive.
            gameObject.SetActive(true);
        }
        spineController.Play(type);
    }
}
