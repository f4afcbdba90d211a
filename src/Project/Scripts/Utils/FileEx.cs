/*
 * Wraps File writes so the target's parent folder is created first; a bare file name with no
 * directory part skips that step. GetLastWriteTime passes straight through to File.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// 文件读写，写入前先建好所在目录
/// </summary>
public static class FileEx
{
	public static void WriteAllText(string path, string contents, Encoding encoding)
	{
		CreateDirectory(path);
		File.WriteAllText(path, contents, encoding);
	}

	public static void WriteAllBytes(string path, byte[] bytes)
	{
		CreateDirectory(path);
		File.WriteAllBytes(path, bytes);
	}

	public static DateTime GetLastWriteTime(string path)
	{
		return File.GetLastWriteTime(path);
	}

	static void CreateDirectory(string path)
	{
		string directory = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			Directory.CreateDirectory(directory);
	}
}
