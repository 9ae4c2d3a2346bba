/*
 * Nested shapes for a user group permissions reply, read with JsonUtility. Each record is a role
 * whose permissiontitles object holds a titles list, and each title's perams object holds a perams
 * list of permission entries. Every list sits inside a wrapper class because JsonUtility reads
 * arrays only as fields of serializable objects.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class permissionPerams_Group
{      
public int id;
public int role_id;
public int perm_id;
public int haspermissions;
public string perm_desc;
public string perm_var;
public string description;
}

[System.Serializable]
public class peramsJson
{
    public List<permissionPerams_Group> perams;
}

[System.Serializable]
public class permissionTitles_Group
{      
public int id;
public string permission_title;
public int permission_id;
public int istitle;
public peramsJson perams;
}

[System.Serializable]
public class permissionsJson
{
    public List<permissionTitles_Group> titles;
}


[System.Serializable]
public class Usergrouppermissions_Group
{      
public int role_id;
public string role_name;
public permissionsJson permissiontitles;
}

[System.Serializable]
public class UsergrouppermissionsJson
{
    public List<Usergrouppermissions_Group> records;
}

}
