using UnityEngine;

/// <summary>
/// 安全的uint32类型
/// </summary>
public class SafeUInt {
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
	public SafeUInt(uint value)
	{
		// The setter draws a new key on each write.
		Num = value;
	}
    /// <summary>
    /// 异或后的值
    /// </summary>
	private 	uint 	num;
    /// <summary>
    /// 真正的值 的副本
    /// </summary>
	private 	uint	realNum;
    /// <summary>
    /// 密钥
    /// </summary>
	private 	uint 	numKey;
	
    /// <summary>
    /// 值
    /// </summary>
	public uint Num
	{
		get
		{			
			// If the copy no longer matches the decoded value, cheatTime is incremented and the
			// application quits.
			if(realNum != (num^numKey))
			{
				int cheatTime = PlayerPrefs.GetInt("cheatTime", 0);

				cheatTime++;
				PlayerPrefs.SetInt("cheatTime", cheatTime);
				UnityEngine.Application.Quit();
			}
			return num ^ numKey;
		}
		set
		{
			realNum = value;
			// A new key from 0 to 254 is drawn on every write, so the stored num changes even when
			// the value does not.
			numKey = (uint)Random.Range(0, 255);
			num = value ^ numKey;
		}
	}
	
}
