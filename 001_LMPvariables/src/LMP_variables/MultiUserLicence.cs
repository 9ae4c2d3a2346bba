/*
 * Serializable shape for reading a multi-user list with JsonUtility: a root object that wraps a
 * records array, with one entry per multi-user record.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class multiusers_Group
{
    public int id;
    public string username;
    public string password;
    public int active;
    public string license;
}

[System.Serializable]
public class multiuserJson
{
    public List<multiusers_Group> records;
}

}
