using UnityEngine;

public static class Env
{
	/// <summary>
	/// 可写的数据目录，以 "/" 结尾
	/// </summary>
	public static string dataPath
	{
		get { return Application.persistentDataPath + "/"; }
	}
}
