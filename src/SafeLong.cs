using UnityEngine;

public class SafeLong {

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
	public SafeLong(long value)
	{
		// The setter draws a new key on each write.
		Num = value;
	}
    /// <summary>
    /// 异或后的值
    /// </summary>
	private 	long 	num;
    /// <summary>
    /// 真正的值 的副本
    /// </summary>
    private long realNum;
    /// <summary>
    /// 密钥
    /// </summary>
	private		long	numKey;
	
    /// <summary>
    /// 值
    /// </summary>
	public long Num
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
			// The key is drawn from 0 to 254, so only the low 8 bits of the value are ever masked.
			numKey = Random.Range(0, 255);
			num = value ^ numKey;
		}
	}
}
