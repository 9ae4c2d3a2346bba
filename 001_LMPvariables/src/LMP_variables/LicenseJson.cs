/*
 * Defines the shape JsonUtility needs to read a license list: a root object holding a records
 * array of LicensesGroup entries, since JsonUtility cannot parse a bare top-level array. Field
 * names must match the JSON keys exactly, and missing keys stay at their defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class LicensesGroup
{
    public int id;
    public int prodID;
    public string productname;
    public int uid;
    public string username;
    public string license;
    public int active;
    public int isSub;
    public int SubT;
    public int startDate;
    public int endDate;
    public int lastChecked;
    public int isMultiUser;
    public int MaxMultiUser;
    public int isoldformat;
    public string trans_id;
    public int MultiUserCount;
}

[System.Serializable]
public class LicenseJson
{
    public List<LicensesGroup> records;
}

}
