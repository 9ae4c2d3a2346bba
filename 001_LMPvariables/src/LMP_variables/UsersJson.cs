/*
 * Shape of a users.php reply; AddUser fills its form from records[0] and reads every field except
 * id.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class Users_Group
{
    public int id;
    public string username;
    public string password;
    public string email;
    public int active;
}

[System.Serializable]
public class userJson
{
    public List<Users_Group> records;
}

}
