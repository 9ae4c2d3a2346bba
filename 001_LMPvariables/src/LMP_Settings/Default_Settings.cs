using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LMP_MainMenu;
using ObdaVik;

namespace LMP_Settings{
/// <summary>
/// Singleton that survives scene loads. It holds the server address, the admin key, the settings
/// copied from the server, and the load flags that the list and edit screens share.
/// </summary>
public class Default_Settings : MonoBehaviour
{

public static Default_Settings Instance;

//start of basic info needed for the app to connect
public string debugloadingdata;
[Header("Your Site Info")]
public string SiteToPostURL;// please make sure this has a / at the end, for example https://www.yoursite.com/LMP/
/// <summary>
/// hiddenKey is sent as admin_api_key with every request from the add forms.
/// </summary>
[Tooltip("This API Key can be found within your site settings.\n This is the Admin API Key not the one for users.")] 
public string hiddenKey;
//end of basic info needed for the app to connect
[Header("Email Settings")]
[HideInInspector] public string emailAddress;
[HideInInspector] [TextArea(10, 10)] public string MultiUserEmailMessage;
/// <summary>
/// 0 means not requested, -1 means a request is under way, 1 means settingsjsondata holds a reply
/// to parse, and 2 means the reply has been parsed and copied into the fields below.
/// </summary>
public int LoadedSettings = 0;
[Header("Setting information loaded from database.")]
public string settingsjsondata;
[HideInInspector] public int id;
[HideInInspector] public string fromemail;
[HideInInspector] [TextArea(10, 10)] [Tooltip("HTML can be used within this textarea.")] public string emailMessage;
[HideInInspector] [TextArea(10, 10)] [Tooltip("HTML can be used within this textarea.")] public string emailmultiusermessage;
[HideInInspector] public string secretKey;//this can be anything, dont give this out
[HideInInspector] public int uploadsperpage;//Sets the per page uploads on the site. 15 per page etc
[HideInInspector] public int default_group; //which is the default user group id
[HideInInspector] public string group_Array;//Groups created within the site.
//siteinfo
[HideInInspector]public string siteURL;//enter your website url
[HideInInspector]public string sitename;//enter your website name
[HideInInspector]public string filetypes;//allowed file uploads within the site
[HideInInspector]public string imagetypes;//allowed image uploads within the site
//eocomerce
[HideInInspector]public string currencysymbol;// currency symbol to use
[HideInInspector]public int taxfee;// tax fee
[HideInInspector]public string paypal_currency_code;//paypal currency code
[HideInInspector]public string paypal_shopping_url;//paypal shopping url
[HideInInspector]public string paypal_cancel_return;//paypal cancel return
[HideInInspector]public string paypal_return;//paypal return url
[HideInInspector]public bool paypal_live_sandbox;// live or sandbox mode
[HideInInspector]public string paypal_business_email;//paypal email
[HideInInspector]public bool use_paypal;//use paypal
[HideInInspector]public bool use_stripe;//use stripe
[HideInInspector]public string stripe_currency_code;//stripe currency code
[HideInInspector]public string stripe_publishable_key;//stripe publishable key
[HideInInspector]public string stripe_secret_key;//stripe secret key
//eocomerce
[HideInInspector]public string site_logo;
[HideInInspector]public string admin_api_key;
[HideInInspector]public string disclaimerpage;
[HideInInspector]public string privacypolicypage;
[HideInInspector]public string termsandconditionspage;

//start of usergroups
[Header("Usergroup information loaded from database.")]
[HideInInspector]public string ArrayUsergroups; // all the loaded usergroups get placed into this variable
/// <summary>
/// AddUserGroup uses 0 for a form that needs setup, 1 for a ready form, and 2 while an edit load is
/// under way.
/// </summary>
[HideInInspector]public int LoadedUsergroups = 0; // checks if usergroups has loaded and not been completed
public int UsergroupsListPageOn = 0; //sets the current usergroup page we are on when scrolling through the pages
//end of usergroups

//usergroup permissions
[Header("Usergroup Permissions information loaded from database.")]
[HideInInspector] public string ArrayUsergroupPermissions;
[HideInInspector] public int LoadedUsergroupPermissions = 0;
//usergroup permissions

//start of products
[Header("Product information loaded from database.")]
[Header("Do not add or edit below this, loaded from database.")]
[HideInInspector]public string ArrayProducts; // all the loaded products get placed into this variable
[HideInInspector]public int LoadedProducts = 0; // checks if products has loaded and not been completed
/// <summary>
/// AddUser also uses this as its once-per-visit setup flag, where 0 means the form still needs
/// setting up.
/// </summary>
[HideInInspector]public int LoadedProduct = 0; // checks if products has loaded and not been completed
[HideInInspector]public int ProductsListPageOn=0; //sets the current products page we are on when scrolling through the pages
//end of products

//start of users
[Header("User information loaded from database.")]
[HideInInspector]public int UsersListPageOn=0;//sets the current users page we are on when scrolling through the pages
[HideInInspector]public int LoadedUsers=0;// checks if users has loaded and not been completed
[HideInInspector]public string ArrayUsers;// all the loaded users get placed into this variable
//end of users

//start of license
[Header("License information loaded from database.")]
[HideInInspector] public int LoadedLicenses=0; // checks if license has loaded and not been completed
[HideInInspector] public int LicenseListPageOn = 0; //sets the current license page we are on when scrolling through the pages
public string ArrayLicenses; //license array
//end of license

//edit buttons functions
[Header("Edit/Delete/Email information loaded from buttons.")]
[HideInInspector]public int itemID=0;
//edit buttons functions
//start of multiusers
[Header("Multiusers information loaded from database.")]
[HideInInspector] public int MultiUsersListPageOn = 0; //sets the current multiusers page we are on when scrolling through the pages
[HideInInspector] public int LoadedMultiUsers=0; // checks if multiusers has loaded and not been completed
[HideInInspector] public string ArrayMultiUsers; //multiusers array
//end of multiusers
public string doOption;


void Awake()
{
    // The first instance survives scene loads. Any later copy destroys its whole GameObject,
    // including every other component on that object.
    if (Instance == null)
    {
      DontDestroyOnLoad(gameObject);
      Instance = this;
    }
    else if (Instance != this)
    {
      Destroy(gameObject);
    }
}
  


/// <summary>
/// Runs every frame. The offline panel follows the connection flags, and the settings steps below
/// move forward only while both flags are true.
/// </summary>
void Update()
{

// The status and the done flag must both be true, so the panel stays shown until the check
// finishes.
if(CheckInterNetConnected.Instance.newstatus && CheckInterNetConnected.Instance.newisDone)
{
  CheckInterNetConnected.Instance.noInternetConnection.SetActive(false);
}
else
{
  CheckInterNetConnected.Instance.noInternetConnection.SetActive(true);
}

if(LoadedSettings == 1 && CheckInterNetConnected.Instance.newstatus && CheckInterNetConnected.Instance.newisDone)
{
  // Parsing runs once, because LoadedSettings then becomes 2. Only records[0] is read, and
  // group_Array is not copied.
  LMP_variables.SettingsJson getsettingsinfo = JsonUtility.FromJson<LMP_variables.SettingsJson>(settingsjsondata);
     id = getsettingsinfo.records[0].id;
     fromemail = getsettingsinfo.records[0].fromemail;
     emailMessage = getsettingsinfo.records[0].emailMessage;
     emailmultiusermessage = getsettingsinfo.records[0].emailmultiusermessage;
     secretKey = getsettingsinfo.records[0].secretKey;
     uploadsperpage = getsettingsinfo.records[0].uploadsperpage;
     default_group = getsettingsinfo.records[0].default_group;
     siteURL = getsettingsinfo.records[0].siteURL;
     sitename = getsettingsinfo.records[0].sitename;
     filetypes = getsettingsinfo.records[0].filetypes;
     imagetypes = getsettingsinfo.records[0].imagetypes;
     currencysymbol = getsettingsinfo.records[0].currencysymbol;
     taxfee = getsettingsinfo.records[0].taxfee;
     paypal_currency_code = getsettingsinfo.records[0].paypal_currency_code;
     paypal_shopping_url = getsettingsinfo.records[0].paypal_shopping_url;
     paypal_cancel_return = getsettingsinfo.records[0].paypal_cancel_return;
     paypal_return = getsettingsinfo.records[0].paypal_return;
     paypal_live_sandbox = getsettingsinfo.records[0].paypal_live_sandbox;
     paypal_business_email = getsettingsinfo.records[0].paypal_business_email;
     use_paypal = getsettingsinfo.records[0].use_paypal;
     use_stripe = getsettingsinfo.records[0].use_stripe;
     stripe_currency_code = getsettingsinfo.records[0].stripe_currency_code;
     stripe_publishable_key = getsettingsinfo.records[0].stripe_publishable_key;
     stripe_secret_key = getsettingsinfo.records[0].stripe_secret_key;
     site_logo = getsettingsinfo.records[0].site_logo;
     admin_api_key = getsettingsinfo.records[0].admin_api_key;
  LoadedSettings = 2;
}
else if(LoadedSettings == 0 && CheckInterNetConnected.Instance.newstatus && CheckInterNetConnected.Instance.newisDone)
{
  // The request starts only from state 0 while online, so a device that starts offline waits here
  // until the check passes.
  StartCoroutine(LMP_MainMenu.MainMenu.Instance.GetSettings());
  LoadedSettings = -1; // under way: one request, not one a frame until the reply
}  
}


}
}
