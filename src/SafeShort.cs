/*
 * Stores a short XORed with a fresh random key, plus a plain copy. A read that decodes to anything
 * but the copy increments the saved cheatTime count and calls Application.Quit.
 */
using UnityEngine;

/// <summary>
/// 安全short类型
/// </summary>
public class SafeShort
{
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
	public SafeShort(short value) 
	{
		Num = value;
	}
    /// <summary>
    /// 异或后的值
    /// </summary>
	private 	short 	num;
	private 	short	realNum;
	private 	short 	numKey;

    /// <summary>
    /// 值
    /// </summary>
    public short Num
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
			
			return (short)(num^numKey);
		}
		set
		{
			realNum = value;
			numKey = (short)Random.Range(0, 255);
			// Keys run from 0 to 254, so only the low byte of the value flips.
			num = (short)(value ^ numKey);
		}
	}
}
