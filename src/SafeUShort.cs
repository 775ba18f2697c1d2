/*
 * Stores a ushort XORed with a fresh random key, plus a plain copy. A read that decodes to
 * anything but the copy increments the saved cheatTime count and calls Application.Quit.
 */
using UnityEngine;

/// <summary>
/// 安全16位无符号整形数字
/// </summary>
public class SafeUShort
{
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
	public SafeUShort(ushort value)
	{
		Num = value;
	}
    /// <summary>
    /// 值
    /// </summary>
	private 	ushort 	num;
	private 	ushort	realNum;
	private 	ushort 	numKey;
	
    /// <summary>
    /// 值
    /// </summary>
	public ushort Num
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
			return (ushort)(num^numKey);
		}
		set
		{
			realNum = value;
			numKey = (ushort)Random.Range(0, 255);
			// Keys run from 0 to 254, so only the low byte of the value flips.
			num = (ushort)(value ^ numKey);
		}
	}
}
