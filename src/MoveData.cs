/*
 * One boss waypoint from JSON; all fields are strings that BossEntity converts with float.Parse.
 */
using UnityEngine;

public class MoveData
{
    public string x;
    public string y;
    public string time;
    public MoveData()
    {

    }
}
