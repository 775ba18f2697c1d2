/*
 * Root object LitJson maps a Move file onto, filling the list by member name.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveDataList
{
    public List<MoveData> MoveData;

    public MoveDataList()
    {

    }
}
