/*
 * Shape of a usergroups.php reply; AddUserGroup reads role_name from records[0] as the group name.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class Usergroup_Group
{
      
    public int role_id;
    public string role_name;

}

[System.Serializable]
public class UsergroupJson
{
    public List<Usergroup_Group> records;
}

}
