/*
 * Keeps the latest status text on the last-awoken UI, set as inst, and logs it.
 */
using UnityEngine;

public class UI : MonoBehaviour
{
    public static UI inst;
    // 状态栏文字
    public string status = "";

    void Awake()
    {
        inst = this;
    }

    public void info(string s)
    {
        status = s;
        Debug.Log(s);
    }
}
