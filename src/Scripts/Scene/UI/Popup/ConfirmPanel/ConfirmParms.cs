/*
 * Builds the options for ConfirmPanel from a JSON reply: whether sharing is offered and preset,
 * plus an optional dictionary of extra messages keyed by ConfirmMsgType and taken from the "via"
 * array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ConfirmParms
{
    public string content = string.Empty;

    public bool showConfirm = true;

    public UnityAction OnConfirm;

    public bool showShare = true;

    public bool shareIsOn = true;

    public UnityAction OnShare;

    public string tName;
    public Dictionary<ConfirmMsgType, string> msgs;
    public ConfirmParms(LitJson.JsonData json, bool defend = true)
    {
        // Sharing is offered only to non-guest users whose guide value is 0 or less, and only when
        // sharing is enabled in Config.
        showShare = !Global.isGuest
                    && Global.userData.guide <= 0
                    && Config.ShareEnabled;

        // A nonzero "share" value presets the toggle on.
        shareIsOn = JsonUtils.GetInt(json, "share", 0) == 0 ? false : true;
        if (json != null && json.Keys.Contains("via"))
        {
            var via = JsonUtils.GetArray(json, "via");
            // msgs stays null when there is no "via"; entries with an unknown "t" add nothing, and
            // a second entry of a type already present makes Dictionary.Add throw.
            msgs = new Dictionary<ConfirmMsgType, string>();
            foreach (var item in via)
            {
                switch (JsonUtils.GetString(item, "t", string.Empty))
                {
                    case "wanted": // via: [{"t": "wanted", "tName": "Pirate", "reward": 300}]
                        tName = JsonUtils.GetString(item, "tName", string.Empty);
                        msgs.Add(ConfirmMsgType.wanted,
                            string.Format(
                                Language.GetText("UI.Confirm.Wanted"),
                                Utils.FormatNum(JsonUtils.GetInt(item, "reward", 0))));
                        break;
                    case "pet": // via: [{"t": "pet", "petId": 3, "extra": 3600}]
                        int petId = JsonUtils.GetInt(item, "petId", 0);
                        // Pet 2 maps to electricEel with fixed text; other ids are cast to the
                        // enum and use the key "UI.Confirm.Pet" plus the id, with "{0}" filled
                        // from extra, so petId 3 with extra 3600 reads "UI.Confirm.Pet3" with
                        // FormatNum(3600) inserted.
                        if (petId == 2)
                        {
                            msgs.Add(ConfirmMsgType.electricEel,
                                                Language.GetText("UI.Confirm.Pet2Shield"));
                        }
                        else
                        {
                            msgs.Add((ConfirmMsgType) petId,
                                     Language.GetText(string.Format("UI.Confirm.Pet{0}", petId))
                                             .Replace("{0}", Utils.FormatNum(JsonUtils.GetInt(item, "extra", 0))));
                        }
                        break;
                }
            }
        }
    }
}
