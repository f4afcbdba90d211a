/*
 * Replaces each key's {key} case-insensitively, and doubles "$" so Regex.Replace keeps it literal.
 * For example, "{MONEY} coins" with money=50 gives "50 coins", and a null value becomes empty.
 */
using System.Collections;
using System.Text.RegularExpressions;

/// <summary>
/// 把模板中的 {key} 替换为 values[key]（key 不区分大小写，如 {MONEY} 对应 "money"）
/// </summary>
public static class StringTemplate
{
	public static string Parse(string template, Hashtable values)
	{
		if (string.IsNullOrEmpty(template) || values == null)
			return template;
		foreach (DictionaryEntry entry in values)
		{
			string value = entry.Value == null ? string.Empty : entry.Value.ToString();
			template = Regex.Replace(template, Regex.Escape("{" + entry.Key + "}"), value.Replace("$", "$$"), RegexOptions.IgnoreCase);
		}
		return template;
	}
}
