using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System.Collections;

public class AndroidNative : MonoBehaviour
{
    private static JsonData products;
    private static string pids;
    public static string language = "Unknown";
    private static int isSupported = -1;
    private static string registrationId;
    private static bool isBluePayInited;

#if UNITY_ANDROID
    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        if (!Utils.IsAndroid())
            Destroy(this);
    }

    void Start()
    {
        if (Global.platform != Platform.Tencent)
        {
            PaymentInit();
            SetupPayment();
        }
    }

    public static void ShareText(string subject, string body)
    {
        
        if (Utils.IsAndroid())
        {
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("shareText", subject, body);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }

    #region BluePay Payment
    #region Init
    private void PaymentInit()
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("[Unity PaymentInit]");
            bool debuggable = true;
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("init", Config.Base64EncodedPublicKey, debuggable);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// 初始化回调
    /// </summary>
    public void OnSetupComplete(string result)
    {
        isSupported = int.Parse(result);
        if (isSupported == 0)
            Debug.LogError("[AndroidNative]Setup Failed.");
    }

    private void SetupPayment()
    {
        if (Utils.IsAndroid())
        {
            try
            {
                Debug.Log("[Unity SetupPayment]");
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("setup");
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }
    #endregion

    #region Get Products
    public static void QueryProductInfo(string[] ids)
    {
        string t = string.Join(",", ids);
        if (pids != t)
        {
            products = null;
        }
        pids = t;

        if (products != null)
        {
            EventCenter.Invoke("ProductInfoBack", products);
        }
        else
        {
            if (isSupported == 1)
            {
                Query(pids);
            }
            else
            {
                CoroutineProxy.Start(WaitForSetup(pids));
            }
        }
    }

    private static IEnumerator WaitForSetup(string pids)
    {
        while (true)
        {
            if (isSupported == 0)
            {
                yield break;
            }
            else if (isSupported == -1)
            {
                yield return 0;
            }
            else
            {
                break;
            }
        }

        Query(pids);
    }

    private static void Query(string ids)
    {
        if (Utils.IsAndroid())
        {
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("loadProductList", ids);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// 成功获得产品信息回调
    /// </summary>
    public void OnProductInfoBack(string param)
    {
        if (Utils.IsAndroid())
        {
            try
            {
                Debug.Log("[Unity OnProductInfoBack]" + param);
                products = JsonMapper.ToObject(param);
                EventCenter.Invoke("ProductInfoBack", products);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }
    #endregion

    public void OnMessage(string message)
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("[Unity]OnMessage Param:" + message);
        }
    }

    #region Blue Pay
    public static void BluePayInit()
    {
        if (Utils.IsAndroid())
        {
            if (isBluePayInited)
                return;

            try
            {
                isBluePayInited = true;
                AndroidJavaClass bluePayPlugin = new AndroidJavaClass("com.aladin.bulepaylibrary.BluePayPlugin");
                bluePayPlugin.CallStatic("init");
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }
    #endregion

    #region Google Payment
    /// <summary>
    /// 谷歌支付
    /// </summary>
    public static void PayGoogle(System.Collections.Hashtable ht)
    {
        if (!ht.ContainsKey("orderId") ||
            !ht.ContainsKey("sku"))
            return;

        string _orderId = (string)ht["orderId"];
        string _sku = (string)ht["sku"];
        Debug.Log("[Unity Buy]orderId:" + _orderId + ",sku:" + _sku);
        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("makePurchase", _orderId, _sku, Global.userData.uid.ToString(), Global.userData.channel);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + "\n" + e.StackTrace);
        }
    }
    #endregion

    #region CashCard Payment
    public static void PayCashCard(System.Collections.Hashtable ht)
    {
        if (!ht.ContainsKey("customId") ||
            !ht.ContainsKey("transactionId") ||
            !ht.ContainsKey("propsName") ||
            !ht.ContainsKey("publisher") ||
            !ht.ContainsKey("cardNo") ||
            !ht.ContainsKey("serialNo"))
            return;

        string _customID = (string)ht["customId"];
        string _transactionID = (string)ht["transactionId"];
        string _propsName = (string)ht["propsName"];
        string _publisher = (string)ht["publisher"];
        string _cardNo = (string)ht["cardNo"];
        string _serialNo = (string)ht["serialNo"];

        AndroidJavaClass bluePayPlugin = new AndroidJavaClass("com.aladin.bulepaylibrary.BluePayPlugin");
        try
        {
            bluePayPlugin.CallStatic("payByCashcard",
            _customID, //customId
            _transactionID,//交易ID
            _propsName, //道具名稱
            _publisher, //發行商
            _cardNo, //序號
            _serialNo);//密碼
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + "\n" + e.StackTrace);
        }
    }
    #endregion

    #region SMS Payment
    public static void PayMSM(System.Collections.Hashtable ht)
    {
        if (!ht.ContainsKey("transactionId") ||
            !ht.ContainsKey("currency") ||
            !ht.ContainsKey("price") ||
            !ht.ContainsKey("smsId") ||
            !ht.ContainsKey("propsName") ||
            !ht.ContainsKey("isShowDialog"))
            return;

        string _transactionID = (string)ht["transactionId"];
        string _currency = (string)ht["currency"];
        string _price = (string)ht["price"];
        int _smsID = (int)ht["smsId"];
        string _propsName = (string)ht["propsName"];
        bool _isShowDialog = (bool)ht["isShowDialog"];

        try
        {
            AndroidJavaClass bluePayPlugin = new AndroidJavaClass("com.aladin.bulepaylibrary.BluePayPlugin");
            bluePayPlugin.CallStatic("payBySMS",
                _transactionID,//交易ID
                _currency,//境內
                _price,//道具價格
                _smsID,//簡訊資費代碼
                _propsName,//道具名稱
                _isShowDialog);//(true)This params determine whether show download dialog or show payment result information
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + "\n" + e.StackTrace);
        }
    }
    #endregion
    #endregion

    public void OnTransactionComplete(string param)
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("[Unity OnTransactionComplete]" + param);
            EventCenter.Invoke("PaymentDelivery", JsonMapper.ToObject(param));
        }
    }

    public void OnTransactionCanceled(string param)
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("[Unity OnTransactionCanceled]");

            EventCenter.Invoke("TransactionCanceled", null);
            PayController.loadingActive = false;
        }
    }

    public void OnTransactionFailed(string param)
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("[Unity OnTransactionFailed]");
            EventCenter.Invoke("TransactionFailed", null);
            PayController.loadingActive = false;
            TopTip.Show(Language.GetText("UI.shop.payFail"));
        }
    }

    public void Log(string message)
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("[Android]" + message);
        }
    }
#endif

#if UNITY_IOS || UNITY_ANDROID

    /// <summary>
    /// 付款完成品项发货
    /// </summary>
    public static void FinishTransaction(string pid)
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("[Unity FinishTransaction]pid:" + pid);
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("consume", pid);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }
#endif
#if UNITY_ANDROID
    public void OnRegistered(string json)
    {
        if (Utils.IsAndroid())
        {
            Debug.Log("ReportRegId:" + json);
            JsonData jsonData = JsonMapper.ToObject(json);
            string regId = JsonUtils.GetString(jsonData, "regId", string.Empty);

            if (!string.IsNullOrEmpty(regId))
            {
                registrationId = regId;
                if (Global.userData.uid > 0)
                {
                    CoroutineProxy.Start(Report(registrationId));
                }
            }
        }
    }

    private static IEnumerator Report(string regId)
    {
        if (string.IsNullOrEmpty(regId))
            yield break;

        var form = new WWWForm();
        form.AddField("token", regId);

        float retryDelay = 2;
        while (true)
        {
            var operation = HTTP.Submit("report/token/", form);
            yield return operation;

            var json = operation.GetJsonData();

            if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
            {
                break;
            }

            yield return new WaitForSeconds(retryDelay);

            retryDelay = Mathf.Min(retryDelay * 1.5f, 30);
        }
    }

    public void OnRegisterError(string error)
    {
        if (Utils.IsAndroid())
        {
            Debug.LogError(error);
        }
    }

    public static void RegisterNotify(string account = "")
    {
        if (Utils.IsAndroid())
        {
            if (Global.platform == Platform.Tencent)
            {
                Debug.Log("[Unity RegisterXG]" + account);
                try
                {
                    AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    jo.Call("RegisterXGWithAccout", account);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message + "\n" + e.StackTrace);
                }
            }
            else
            {
                Debug.Log("[Unity RegisterGcm]");
                if (string.IsNullOrEmpty(registrationId))
                {
                    try
                    {
                        AndroidJavaClass gcmPlugin = new AndroidJavaClass("com.aladin.gcmlibrary.GcmPlugin");
                        gcmPlugin.CallStatic("register");
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.Message + "\n" + e.StackTrace);
                    }
                }
                else
                {
                    if (Global.userData.uid > 0)
                    {
                        CoroutineProxy.Start(Report(registrationId));
                    }
                }
            }
        }
    }

    public static void DisposePush()
    {
        if (Utils.IsAndroid())
        {
            if (Global.platform != Platform.Tencent)
            {
                string custom = null;
                try
                {
                    AndroidJavaClass gcmPlugin = new AndroidJavaClass("com.aladin.gcmlibrary.GcmPlugin");
                    custom = gcmPlugin.CallStatic<string>("getLastClickedNotification");

                    gcmPlugin.CallStatic("clearAllNotification");
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message + "\n" + e.StackTrace);
                }



                if (!string.IsNullOrEmpty(custom))
                {
                    var wwwForm = new WWWForm();
                    var customJsonData = JsonMapper.ToObject(custom);
                    wwwForm.AddField("custom_content", JsonUtils.GetString(customJsonData, "custom_content", string.Empty));
                    HTTP.Submit("xinge/report/", wwwForm);
                }
            }
        }
    }

    public static SystemLanguage GetSystemLanguage()
    {
        SystemLanguage sysLanguage = SystemLanguage.Unknown;
        if (Utils.IsAndroid())
        {
            var lowerLanguage = language.ToLower();
            switch (lowerLanguage)
            {
                case "id_id":
                case "in_id":
                    sysLanguage = SystemLanguage.Indonesian;
                    break;
                default:
                    break;
            }
        }

        return sysLanguage;
    }
#endif
}
