/*
 * Fills the user's id, name, gender and email from a raw JSON reply, each defaulting to an empty
 * string. A reply that fails to parse is logged together with its text. valid is true only if a
 * non-empty id was read.
 */
using LitJson;

/// <summary>
/// Facebook的/me?fields=name,first_name,gender,email,id返回的用户信息
/// </summary>
public class FacebookUserData {
    public bool valid;
    public string uid = string.Empty;
    public string nick = string.Empty;
    public string gender = string.Empty;
    public string email = string.Empty;

    public void Parse(string rawJson) {
        JsonData json = null;
        try {
            json = JsonMapper.ToObject(rawJson);
        } catch (System.Exception e) {
            Debug.LogError("[FacebookUserData] Parse failed: " + rawJson + "\n" + e.Message);
        }
        uid = JsonUtils.GetString(json, "id", string.Empty);
        nick = JsonUtils.GetString(json, "name", string.Empty);
        gender = JsonUtils.GetString(json, "gender", string.Empty);
        email = JsonUtils.GetString(json, "email", string.Empty);
        valid = !string.IsNullOrEmpty(uid);
    }
}
