/*
 * Boss properties mapped from the Property JSON file; holds only stoprate, as a string.
 */
using UnityEngine;

public class Property
{
    public string stoprate;

    public Property()
    {

    }
}
