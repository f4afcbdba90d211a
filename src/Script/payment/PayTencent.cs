/*
 * Payment channel that PayController selects on the Tencent platform. It inherits ordering,
 * delivery retries and cleanup from PayBase.
 */
using UnityEngine;

using LitJson;

public partial class PayTencent : PayBase
{
    public PayTencent()
    {
    }

    public override void Pay()
    {
    }
}
