using System.Collections.Generic;

/// <summary>
/// 解析 "key = value" 格式的文本（语言文件、配置文件），每行一项，值中的 \n 还原为换行。
/// 空行和 # 或 // 开头的注释行跳过。
/// </summary>
public static class TextParser
{
	public static void Parse(string text, ref Dictionary<string, string> dictionary, bool clear)
	{
		if (dictionary == null)
			dictionary = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(text))
			return;

		foreach (string rawLine in text.Split('\n'))
		{
			string line = rawLine.Trim();
			if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
				continue;
			int index = line.IndexOf('=');
			if (index <= 0)
				continue;
			string key = line.Substring(0, index).Trim();
			string value = line.Substring(index + 1).Trim();
			dictionary[key] = value.Replace("\\n", "\n");
		}
	}
}
