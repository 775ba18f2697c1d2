using UnityEngine;

/// <summary>
/// 安全地int32类型
/// </summary>
public class SafeInt {
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
	public SafeInt(int value)
	{
		// The setter draws a new key on each write.
		Num = value;
	}
    /// <summary>
    /// 异或后的值
    /// </summary>
	private 	int 	num;
    /// <summary>
    /// 真正的值 的副本
    /// </summary>
	private 	int		realNum;
    /// <summary>
    /// 密钥
    /// </summary>
	private 	int 	numKey;
	
    /// <summary>
    /// 值
    /// </summary>
	public int Num
	{
		get
		{
			// The stored copy must equal the decoded value. On a mismatch, the cheatTime counter
			// is raised and the application quits, yet the decoded value is still returned.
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
			// The key is a fresh value from 0 to 254, since the int overload of Random.Range
			// excludes its upper bound.
			numKey = Random.Range(0, 255);
			num = value ^ numKey;
		}
	}
	
}
