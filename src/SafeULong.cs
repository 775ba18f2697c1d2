using UnityEngine;

/// <summary>
/// 安全的ulong64类型
/// </summary>
public class SafeULong {

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
	public SafeULong(ulong value)
	{
		// The setter draws a new key on each write.
		Num = value;
	}
    /// <summary>
    /// 异或后的值
    /// </summary>
	private ulong 	num;
    /// <summary>
    /// 真正的值 的副本
    /// </summary>
    private ulong realNum;
    /// <summary>
    /// 密钥
    /// </summary>
	private ulong 	numKey;
	
    /// <summary>
    /// 值
    /// </summary>
	public ulong Num
	{
		get
		{
			// A mismatch between the copy and the decoded value increments cheatTime and quits the
			// application.
			if(realNum != (num^numKey))
			{
				int cheatTime = PlayerPrefs.GetInt("cheatTime", 0);

				cheatTime++;
				PlayerPrefs.SetInt("cheatTime", cheatTime);
				UnityEngine.Application.Quit();
			}
			return num^numKey;
		}
		set
		{
			realNum = value;
			// The key is from 0 to 254, so only the low byte of the stored value differs from the
			// real one.
			numKey = (ulong)Random.Range(0, 255);
			num = value ^ numKey;
		}
	}
}
