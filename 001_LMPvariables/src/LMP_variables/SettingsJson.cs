/*
 * Serializable shapes for the settings reply that Default_Settings parses with JsonUtility,
 * copying records[0] into its own fields of the same names. group_Array and message are the only
 * fields that this copy step skips.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class UserGroup
{
    public int role_id;
    public string role_name;
}

[System.Serializable]
public class GroupsJson
{
    public List<UserGroup> groups;
}

[System.Serializable]
public class SettingsGroup
{
  
    public int id;
    public string fromemail;
    public string emailMessage;
    public string emailmultiusermessage;
    public string secretKey;
    public int uploadsperpage;
    public int default_group;
    /// <summary>
    /// JsonUtility reads nested data only into serializable classes, so the list of role id and
    /// name pairs sits inside GroupsJson under the key groups.
    /// </summary>
    public GroupsJson group_Array;
    public string siteURL;
    public string sitename;
    public string filetypes;
    public string imagetypes;
    public string currencysymbol;
    public int taxfee;
    public string paypal_currency_code;
    public string paypal_shopping_url;
    public string paypal_cancel_return;
    public string paypal_return;
    public bool paypal_live_sandbox;
    public string paypal_business_email;
    public bool use_paypal;
    public bool use_stripe;
    public string stripe_currency_code;
    public string stripe_publishable_key;
    public string stripe_secret_key;
    public string site_logo;
    public string admin_api_key;
    public string message;
}

[System.Serializable]
public class SettingsJson
{
    public List<SettingsGroup> records;
}

}
