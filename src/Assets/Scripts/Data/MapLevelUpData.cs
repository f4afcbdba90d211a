/*
 * Parses map upgrade settings: an open flag, a list of maximum outputs, and for each island a rate
 * plus five product values already multiplied by that rate.
 */
using System;
using LitJson;

public class MapLevelUpData
{
    public int open;
    public int[,] upDatas;
    public float[] rate;
    public int[] maxProduct;

    public void Parse(JsonData json)
    {
        open = JsonUtils.GetInt(json, "open", 0);

        //最大产量
        JsonData maxProductJson = JsonUtils.GetJson(json, "maxProduct");
        maxProduct = new int[maxProductJson.Count];
        for ( int i = 0 ; i < maxProduct.Length ; i++ )
        {
            maxProduct[i] = JsonUtils.ToInt( maxProductJson[i] );
        }

        json = JsonUtils.GetJson(json, "island");

        //升级数据
        upDatas = new int[json.Count, 5];
        rate = new float[json.Count];
        for (int i = 0; i < json.Count; i++)
        {
            // Island i is read from the string key i+1, so the keys must run "1" to N with no
            // gaps, each with at least five product entries.
            JsonData jd = json[(i + 1).ToString()];
            rate[i] = JsonUtils.GetFloat(jd, "rate", 0);
            JsonData[] jds = JsonUtils.GetArray(jd, "product");
            for (int j = 0; j < 5 ; j++)
            {
                // The scaled value is truncated: product 33 at rate 1.5 stores 49.
                upDatas[i, j] = (int)(JsonUtils.ToInt(jds[j]) * rate[i]);
            }
        }
    }
}
