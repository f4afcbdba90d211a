/// <summary>
/// 一次播放的参数：音频文件名、是否循环、延迟、类型（音效或音乐）
/// </summary>
public class AudioParms
{
	public string name;
	public bool loop;
	public float delay;
	public AudioType type = AudioType.Sound;

	public AudioParms()
	{
	}

	public AudioParms(string name)
	{
		this.name = name;
	}

	/// <summary>
	/// Setters return this so calls can chain, e.g. new AudioParms("hit").Loop().Delay(0.5f).
	/// AudioPlayer applies a delay only when it is above 0.
	/// </summary>
	public AudioParms Loop()
	{
		loop = true;
		return this;
	}

	public AudioParms Delay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public AudioParms Type(AudioType type)
	{
		this.type = type;
		return this;
	}
}
