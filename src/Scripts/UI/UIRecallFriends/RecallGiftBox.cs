/*
 * Switches one reward box on the recall screen between three looks by toggling its glow effect,
 * number label and check mark whenever Status changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecallGiftBox: MonoBehaviour
{

    #region fields

    [SerializeField]
    private GameObject effect;
    [SerializeField]
    private Text text;

    [SerializeField]
    private GameObject gou;

    private RecallGiftBoxStatus _currentStatus;

    #endregion fields

    public RecallGiftBoxStatus Status
    {
        get
        {
            return _currentStatus;
        }
        set
        {
            // Setting the current value again does nothing. The field starts at the enum's default
            // value, so assigning that value first leaves the objects as they are in the scene.
            if (value == _currentStatus)
            {
                return;
            }

            switch (value)
            {
                case RecallGiftBoxStatus.CannotGet:
                    CanNotGet();
                    break;
                case RecallGiftBoxStatus.CanGet:
                    CanGet();
                    break;
                case RecallGiftBoxStatus.Got:
                    Got();
                    break;
                default:
                    break;
            }
            _currentStatus = value;
        }
    }
	#region unity method
	void Awake()
	{
	}
	
	void Start()
	{
	}
	#endregion

    #region logic method

    /// <summary>
    /// The claimable look turns the effect and number on and the check mark off. The other two
    /// looks differ only in turning the effect off, or the effect and number off with the check
    /// mark on.
    /// </summary>
    private void CanGet()
    {
        ShowEffect();
        ShowNumber();
        ShowGou(false);
    }

    private void CanNotGet()
    {
        ShowEffect(false);
        ShowNumber();
        ShowGou(false);
    }

    private void Got()
    {
        ShowEffect(false);
        ShowNumber(false);
        ShowGou();

    }

    private void ShowEffect(bool show = true)
    {
        effect.SetActive(show);
    }

    private void ShowNumber(bool show = true)
    {
        text.gameObject.SetActive(show);
    }

    private void ShowGou(bool show = true)
    {
        gou.SetActive(show);
    }

    private void SetNumber(int number)
    {
        text.text = number.ToString();
    }
    #endregion
}
