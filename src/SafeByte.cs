/*
 * Keeps a byte as its XOR with a random key beside a plain copy. A read whose decoded value
 * differs from the copy adds one to the saved cheatTime count and calls Application.Quit, then
 * returns the decoded value.
 */
using UnityEngine;

/// <summary>
/// 安全char8类型
/// </summary>
public class SafeByte
{

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
	public SafeByte(byte value)
	{
		Num = value;
	}
    /// <summary>
    /// 异或后的值
    /// </summary>
	private 	byte 		num;
	private			    byte		realNum;
	private 	byte 		numKey;
	
    /// <summary>
    /// 值
    /// </summary>
	public byte Num
	{
		get
		{
			if(realNum != (num^numKey))
			{
				int cheatTime = PlayerPrefs.GetInt("cheatTime", 0);
				
				cheatTime++;
				PlayerPrefs.SetInt("cheatTime", cheatTime);
				UnityEngine.Application.Quit();
			}
			return (byte)(num^numKey);
		}
		set
		{
			realNum = value;
			numKey = (byte)Random.Range(0, 255);
			num = (byte)(value ^ numKey);
		}
	}
}
