using UnityEngine;
using LitJson;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

public class IOSNative : MonoBehaviour
{
    public static string deviceModel;
    public static string language;
    public static string deviceName = null;
    public static bool isOpenPush;

#if UNITY_IOS
    [DllImport("__Internal")]
    private static extern void _QueryProductInfo(string ids);
#else
    private static void _QueryProductInfo(string ids)
    {
    }
#endif

#if UNITY_IPHONE
    [DllImport("__Internal")]
    private static extern void _Init();
#else
    private static void _Init()
    {
    }
#endif

    #region Native on mobile phone
#if UNITY_IPHONE
    [DllImport("__Internal")]
    private static extern string __getVersion();

    [DllImport("__Internal")]
    private static extern string getDiveceInfo();

    [DllImport("__Internal")]
    private static extern void _Buy(string id);

    [DllImport("__Internal")]
    private static extern void _FinishTransaction(string key);
#else
    private static string __getVersion()
    {
        return string.Empty;
    }

    private static string getDiveceInfo()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    private static void _Buy(string id)
    {
    }

    private static void _FinishTransaction(string key)
    {
    }
#endif
    #endregion

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        if (isIPhone)
        {
            #region DeviceInfo
            string data = getDiveceInfo();
            JsonData jsonData = JsonMapper.ToObject(data);
            deviceName = JsonUtils.GetString(jsonData, "deviceName", string.Empty);
            deviceModel = JsonUtils.GetString(jsonData, "deviceModel", string.Empty);
            language = JsonUtils.GetString(jsonData, "Language", string.Empty);
            if (deviceName.Length > 0)
            {
                deviceName = IOSDeviceName(deviceName);
            }
            #endregion
        }
        else
        {
            deviceName = string.Empty;
            deviceModel = string.Empty;
            Destroy(this);
        }
    }

    public static string IOSDeviceName(string deviceName)
    {
        string[] tm = new string[] {
            "^\"(?<name>.*)\"'s\\s+" + deviceModel + "$",
            "^(?<name>.*)'s\\s+" + deviceModel + "$",
            "^\"(?<name>.*)\"的\\s*" + deviceModel + "$",
            "^“(?<name>.*)”的\\s*" + deviceModel + "$",
            "^(?<name>.*)的\\s*" + deviceModel + "$",
            "^" + deviceModel + "(\\s+)(of|de)(?<name>.*)$" };

        string name = string.Empty;
        for (int i = 0, len = tm.Length; i < len; i++)
        {
            Regex regex = new Regex(tm[i]);
            Match m = regex.Match(deviceName);
            if (m.Success)
            {
                name = m.Groups["name"].Value;
                if (name != deviceName)
                {
                    break;
                }
            }

        }
        if (string.IsNullOrEmpty(name))
        {
            name = deviceName;
        }
        return name;
    }

    #region Exposed Service
    public static void QueryProductInfo(string[] ids)
    {
        _QueryProductInfo(string.Join(",", ids));
    }

    public static string GetVersion()
    {
        return __getVersion();
    }

    public static IEnumerator ReportToken()
    {
        while (string.IsNullOrEmpty(token))
            yield return 0;

        int delay = 3;
        int retryTimes = 5;
        while (--retryTimes > 0)
        {
            WWWForm form = new WWWForm();
            form.AddField("token", token);
            HTTPOperation operation = HTTP.Submit("report/token/", form);

            yield return operation;

            JsonData json = operation.GetJsonData();
            int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
            if (ret == 0)
            {
                Debug.Log("Report Token success:" + token);
                yield break;
            }
            else
            {
                Debug.Log("Report Token failed. ret:" + ret);
                yield return new WaitForSeconds(delay * 1.5f);
            }
        }
    }
    #endregion

    #region IOS Interface
    public void OnProductInfoBack(string param)
    {
        if (Utils.IsIPhone())
        {
            EventCenter.Invoke("ProductInfoBack", JsonMapper.ToObject(param));
        }
    }

    public void OnTransactionCanceled(string param)
    {
        if (Utils.IsIPhone())
        {
            EventCenter.Invoke("TransactionCanceled", null);
            PayController.loadingActive = false;
        }
    }

    public void OnTransactionFailed(string param)
    {
        if (Utils.IsIPhone())
        {
            EventCenter.Invoke("TransactionFailed", null);
            PayController.loadingActive = false;
            TopTip.Show(Language.GetText("UI.shop.payFail"));
        }
    }

    public void OnTransactionComplete(string param)
    {
        if (Utils.IsIPhone())
        {
            EventCenter.Invoke("PaymentDelivery", JsonMapper.ToObject(param));
        }
    }

    public static void FinishTransaction(string key)
    {
        _FinishTransaction(key);
    }

    public static void Buy(string productId)
    {
        _Buy(productId);
    }

    static string token;
    public void ReportRegId(string pToken)
    {
        token = pToken;
    }

    public void Log(string message)
    {
        if (Utils.IsIPhone())
        {
            Debug.Log("[iOS]" + message);
        }
    }

    public void OnMessage(string param)
    {
        if (Utils.IsIPhone())
        {
            Debug.Log("[Unity]OnMessage Param:" + param);
        }
    }
    #endregion

    static bool isIPhone
    {
        get { return Application.platform == RuntimePlatform.IPhonePlayer; }
    }
}
