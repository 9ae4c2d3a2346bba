/*
 * Drives an admin client's menu: it switches which of many UI panels is visible and fetches
 * product, user, license, multi-user, user-group and permission data from server scripts, storing
 * each reply as raw text in the shared LMP_Settings.Default_Settings.Instance. Each public screen
 * method first starts any fetch coroutine it needs, then activates one panel and deactivates the
 * others in the same frame, so the panel appears before its data arrives. Each coroutine posts
 * admin_api_key plus option and paging fields to SiteToPostURL joined with a script name, waits
 * for the reply, and on success stores the body and sets a matching Loaded flag to 1. A panel must
 * therefore watch those flags rather than assume the data is ready. GoHome clears the stored text,
 * drops the flags to 0 and returns the page counters to 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace LMP_MainMenu{
	/// <summary>
	/// Every panel field below must be assigned in the scene, because Start and the screen methods
	/// call SetActive on each one without a null check. An unassigned reference raises an exception
	/// at that call and stops the rest of that method's switching.
	/// </summary>
	public class MainMenu:MonoBehaviour
	
	{



        /// <summary>
        /// Stays active beside the options panels opened by OpenProductMenu, OpenUsergroupMenu,
        /// OpenLicenseMenu and OpenUserMenu, and is hidden by each of the full-screen views.
        /// </summary>
        public GameObject MainMenuScript;
        /// <summary>
        /// ListProducts, ListUsers, ListLicenses, MultiUserList and ListUsergroups are the paged
        /// list screens; each is activated by the method that also starts its matching fetch
        /// coroutine.
        /// </summary>
        public GameObject ListProducts;
        public GameObject ListUsers;
        public GameObject ListLicenses;
        /// <summary>
        /// AddEditProduct, AddEditUser, RemoveProduct, RemoveUser and the other form or
        /// confirmation panels are opened without a fetch, except in three cases. AddLicense waits
        /// on GetAllProducts, AddUserLicense on GetAllProducts and GetUsers, and EditLicense on
        /// GetUsers.
        /// </summary>
        public GameObject AddEditProduct;
        public GameObject AddEditUser;
        public GameObject AddLicense;
        public GameObject RemoveProduct;
        public GameObject RemoveUser;
        public GameObject EditLicense;
        public GameObject RemoveLicense;
        public GameObject AddUserLicense;
        /// <summary>
        /// SendingEmail is shown while SendEmail runs. SendEmail then turns on SendingEmailSent or
        /// SendingEmailFailed on top of it, and only GoHome hides SendingEmail again.
        /// </summary>
        public GameObject SendingEmail;
        public GameObject SendingEmailFailed;
        public GameObject SendingEmailSent;
        public GameObject MultiUserList;
        public GameObject MultiEditUser;
        public GameObject RemoveMultiUser;
        public GameObject SettingsPanal;
        /// <summary>
        /// The four options panels are the only screens shown together with MainMenuScript still
        /// active.
        /// </summary>
        public GameObject ProductOptionsPanal;
        public GameObject LicenseOptionsPanal;
        public GameObject UsersOptionsPanal;
        public GameObject UserGropsOptionsPanal;
        public GameObject ListUsergroups;
        public GameObject AddEditUserGroup;
        /// <summary>
        /// Activated only by PermissionsList, which also resets two fields on this object's
        /// UserGroupPermissionsPanel component, so that component must be attached to it.
        /// </summary>
        public GameObject PermissionsPanal;
        public GameObject RemoveUserGroup;
        public GameObject NoWifiConnection;
        /// <summary>
        /// Filled only by DestroyAllObjects in this class. HideInInspector hides the array in the
        /// Inspector without changing how it is set from code.
        /// </summary>
        [HideInInspector]
		public GameObject [] ClonedgameObjects;

        /// <summary>
        /// Static so that any script can reach the surviving menu without holding a reference.
        /// SendEmail also goes through it to switch the email result panels.
        /// </summary>
        public static MainMenu Instance;

        /// <summary>
        /// A second MainMenu that wakes while Instance is already set destroys its own GameObject.
        /// Instance therefore keeps pointing at the first one, which DontDestroyOnLoad carries
        /// across scene loads.
        /// </summary>
        private void Awake()
        {

            if (Instance == null) //Else, if singleton has not been created, either through editor or script
            {
                DontDestroyOnLoad(gameObject); //Mark it to be kept loaded, even on load of a new scene
                Instance = this;               //Set itself to be the singleton
            }
            else if (Instance != this) //If another singleton exists that isn't this one
            {
                Destroy(gameObject);    //Destroy it
            }

		}



		// Use this for initialization
		void Start () {

           

            // Leaves only the main menu visible, the same layout GoHome produces, but none of the
            // shared settings are reset here.
            MainMenuScript.SetActive(true);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);

        }

		/// <summary>
		/// Only collects objects. ClonedgameObjects is replaced with every active object carrying
		/// TagName. FindGameObjectsWithTag gives an empty array when nothing matches, and throws
		/// when the tag is not defined in the project.
		/// </summary>
		public void DestroyAllObjects(string TagName) {

			ClonedgameObjects = GameObject.FindGameObjectsWithTag(TagName);

		}


		/// <summary>
		/// Refetches the products page named by ProductsListPageOn without changing the visible
		/// panel. A pager can raise the counter and call this to load the next page.
		/// </summary>
		public void reloadproducts(){
			StartCoroutine(GetProducts());
		}
		/// <summary>
		/// Same as reloadproducts, for user groups, using UsergroupsListPageOn.
		/// </summary>
		public void reloadusergroups(){
			StartCoroutine(GetUsergroups());
		}

		/// <summary>
		/// Resets the shared state and returns to the main menu. After this call, any list that is
		/// opened starts from page 1, is unfiltered, and has to be fetched again.
		/// </summary>
		public void GoHome(){


            // Clearing itemID and doOption makes a later LicensesList fetch all licenses instead
            // of one product's or one user's. GetLicenses adds do and id fields only when doOption
            // holds one of its two keywords.
            LMP_Settings.Default_Settings.Instance.itemID = 0;
            LMP_Settings.Default_Settings.Instance.doOption = "";
            LMP_Settings.Default_Settings.Instance.ArrayUsergroups = "";
            LMP_Settings.Default_Settings.Instance.ArrayProducts = "";
            LMP_Settings.Default_Settings.Instance.ArrayUsers = "";
            LMP_Settings.Default_Settings.Instance.ArrayLicenses = "";

			
			// Each list has a pair of values: a Loaded flag (0 means no data yet, 1 means the text
			// is stored) and a page counter sent as pageno. Here every flag goes to 0 and every
			// counter to 1.
			LMP_Settings.Default_Settings.Instance.LoadedUsergroups=0;
			LMP_Settings.Default_Settings.Instance.UsergroupsListPageOn=1;

            LMP_Settings.Default_Settings.Instance.LoadedProducts = 0;
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            LMP_Settings.Default_Settings.Instance.ProductsListPageOn = 1;
            

            LMP_Settings.Default_Settings.Instance.UsersListPageOn =1;
            LMP_Settings.Default_Settings.Instance.LoadedUsers =0;

            LMP_Settings.Default_Settings.Instance.LoadedLicenses = 0;
            LMP_Settings.Default_Settings.Instance.LicenseListPageOn = 1;
           

            LMP_Settings.Default_Settings.Instance.MultiUsersListPageOn = 1;
            LMP_Settings.Default_Settings.Instance.LoadedMultiUsers = 0;
            LMP_Settings.Default_Settings.Instance.ArrayMultiUsers = "";
            

            // Same panel layout as Start: the main menu alone.
            MainMenuScript.SetActive(true);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
            LMP_Settings.Default_Settings.Instance.ArrayLicenses = "";
        }

        /// <summary>
        /// Shows the product options panel over the main menu, which stays active. Nothing is
        /// fetched and no shared state changes.
        /// </summary>
        public void OpenProductMenu()
        {
            MainMenuScript.SetActive(true);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(true);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);

        }

		/// <summary>
		/// Shows the user-group options panel over the main menu. Nothing is fetched.
		/// </summary>
		public void OpenUsergroupMenu()
		{
			MainMenuScript.SetActive(true);
			
			ListProducts.SetActive(false);
			ListUsers.SetActive(false);
			ListLicenses.SetActive(false);
			AddEditProduct.SetActive(false);
			AddEditUser.SetActive(false);
			AddLicense.SetActive(false);
			RemoveProduct.SetActive(false);
			RemoveUser.SetActive(false);
			EditLicense.SetActive(false);
			RemoveLicense.SetActive(false);
			AddUserLicense.SetActive(false);
			SendingEmail.SetActive(false);
			SendingEmailFailed.SetActive(false);
			SendingEmailSent.SetActive(false);
			MultiUserList.SetActive(false);
			MultiEditUser.SetActive(false);
			RemoveMultiUser.SetActive(false);
			SettingsPanal.SetActive(false);
			ProductOptionsPanal.SetActive(false);
			LicenseOptionsPanal.SetActive(false);
			UsersOptionsPanal.SetActive(false);
			UserGropsOptionsPanal.SetActive(true);
			ListUsergroups.SetActive(false);
			AddEditUserGroup.SetActive(false);
			PermissionsPanal.SetActive(false);
			RemoveUserGroup.SetActive(false);
			
		}

		/// <summary>
		/// Shows the license options panel over the main menu. Nothing is fetched.
		/// </summary>
		public void OpenLicenseMenu()
        {
            MainMenuScript.SetActive(true);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(true);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
	        }

		/// <summary>
		/// Shows the user options panel over the main menu. Nothing is fetched.
		/// </summary>
		public void OpenUserMenu()
		{
			MainMenuScript.SetActive(true);
			
			ListProducts.SetActive(false);
			ListUsers.SetActive(false);
			ListLicenses.SetActive(false);
			AddEditProduct.SetActive(false);
			AddEditUser.SetActive(false);
			AddLicense.SetActive(false);
			RemoveProduct.SetActive(false);
			RemoveUser.SetActive(false);
			EditLicense.SetActive(false);
			RemoveLicense.SetActive(false);
			AddUserLicense.SetActive(false);
			SendingEmail.SetActive(false);
			SendingEmailFailed.SetActive(false);
			SendingEmailSent.SetActive(false);
			MultiUserList.SetActive(false);
			MultiEditUser.SetActive(false);
			RemoveMultiUser.SetActive(false);
			SettingsPanal.SetActive(false);
			ProductOptionsPanal.SetActive(false);
			LicenseOptionsPanal.SetActive(false);
			UsersOptionsPanal.SetActive(true);
			UserGropsOptionsPanal.SetActive(false);
			ListUsergroups.SetActive(false);
			AddEditUserGroup.SetActive(false);
			PermissionsPanal.SetActive(false);
			RemoveUserGroup.SetActive(false);
			
		}

        /// <summary>
        /// Hides only the GameObject passed in, whatever panel it is. No other panel and no shared
        /// setting is touched, so the screen underneath keeps whatever state it already had.
        /// </summary>
        public void CloseProductMenu(GameObject menutoclose)
        {
            menutoclose.SetActive(false);

        }


        /// <summary>
        /// Shows the settings panel on its own, with even the main menu hidden. It does not start
        /// GetSettings.
        /// </summary>
        public void ViewandUpdateSettings()
        {
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(true);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }



        /// <summary>
        /// pid is written to the log only; no shared field receives it here. The method then opens
        /// the remove-product confirmation panel on its own.
        /// </summary>
        public void RemoveProductItem(int pid)
        {
            Debug.Log(pid);
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(true);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

		/// <summary>
		/// Dropping LoadedUsergroups to 0 marks the cached user-group list as not loaded. Nothing
		/// here fetches it again, so the flag stays 0 until UsergroupList or reloadusergroups runs
		/// GetUsergroups.
		/// </summary>
		public void RemoveUserGroupItem(int pid)
		{
			Debug.Log(pid);
			LMP_Settings.Default_Settings.Instance.LoadedUsergroups = 0;
			
			MainMenuScript.SetActive(false);
			
			ListProducts.SetActive(false);
			ListUsers.SetActive(false);
			ListLicenses.SetActive(false);
			AddEditProduct.SetActive(false);
			AddEditUser.SetActive(false);
			AddLicense.SetActive(false);
			RemoveProduct.SetActive(false);
			RemoveUser.SetActive(false);
			EditLicense.SetActive(false);
			RemoveLicense.SetActive(false);
			AddUserLicense.SetActive(false);
			SendingEmail.SetActive(false);
			SendingEmailFailed.SetActive(false);
			SendingEmailSent.SetActive(false);
			MultiUserList.SetActive(false);
			MultiEditUser.SetActive(false);
			RemoveMultiUser.SetActive(false);
			SettingsPanal.SetActive(false);
			ProductOptionsPanal.SetActive(false);
			LicenseOptionsPanal.SetActive(false);
			UsersOptionsPanal.SetActive(false);
			UserGropsOptionsPanal.SetActive(false);
			ListUsergroups.SetActive(false);
			AddEditUserGroup.SetActive(false);
			PermissionsPanal.SetActive(false);
			RemoveUserGroup.SetActive(true);

		}


        /// <summary>
        /// Starts two fetches that run side by side and can finish in either order. GetAllProducts
        /// sets LoadedProducts and GetUsers sets LoadedUsers, so a panel that needs both lists has
        /// to check both flags. The users come from the page in UsersListPageOn.
        /// </summary>
        public void AddLicenseToUser()
        {
           
            // Both coroutines run up to their first yield inside StartCoroutine. Each request is
            // therefore already built from the current settings before the panels below switch.
            StartCoroutine(GetAllProducts());
            StartCoroutine(GetUsers());
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(true);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

         /// <summary>
         /// lid is written to the log only, and the remove-license confirmation panel is shown
         /// alone.
         /// </summary>
         public void RemoveLicenseItem(int lid)
        {
            Debug.Log(lid);
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(true);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

            /// <summary>
            /// uid is written to the log only, and the remove-multi-user confirmation panel is
            /// shown alone.
            /// </summary>
            public void RemoveMultiUserItem(int uid)
        {
            Debug.Log(uid);
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(true);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }


        /// <summary>
        /// uid is written to the log only, and the remove-user confirmation panel is shown alone.
        /// </summary>
        public void RemoveUserItem(int uid)
        {
            Debug.Log(uid);
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(true);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

        

        /// <summary>
        /// Opens the add/edit product panel alone, with LoadedProduct set back to 0 first.
        /// </summary>
        public void AddProduct()
        {
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(true);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

		/// <summary>
		/// Opens the permissions editor for the user group whose id is in itemID. Both the shared
		/// text and the panel component's own fields are cleared before the new fetch, so nothing
		/// from an earlier group is kept in them.
		/// </summary>
		public void PermissionsList()
		{
			// Until GetUsergroupPermissions succeeds, ArrayUsergroupPermissions stays empty and
			// LoadedUsergroupPermissions stays 0. On a failed request they stay that way.
			LMP_Settings.Default_Settings.Instance.ArrayUsergroupPermissions="";
			LMP_Settings.Default_Settings.Instance.LoadedUsergroupPermissions = 0;
			
			// GetComponent is called twice. If PermissionsPanal lacks a UserGroupPermissionsPanel,
			// the null result throws here, before the fetch starts and before any panel switches.
			PermissionsPanal.GetComponent<ZenriBex.UserGroupPermissionsPanel>().HasLoaded=false;
			PermissionsPanal.GetComponent<ZenriBex.UserGroupPermissionsPanel>().myoptions.Clear();
			
			// The request sends itemID as the group id, so a caller has to store the group's id in
			// itemID before calling this method.
			StartCoroutine(GetUsergroupPermissions());
			MainMenuScript.SetActive(false);
			
			ListProducts.SetActive(false);
			ListUsers.SetActive(false);
			ListLicenses.SetActive(false);
			AddEditProduct.SetActive(false);
			AddEditUser.SetActive(false);
			AddLicense.SetActive(false);
			RemoveProduct.SetActive(false);
			RemoveUser.SetActive(false);
			EditLicense.SetActive(false);
			RemoveLicense.SetActive(false);
			AddUserLicense.SetActive(false);
			SendingEmail.SetActive(false);
			SendingEmailFailed.SetActive(false);
			SendingEmailSent.SetActive(false);
			MultiUserList.SetActive(false);
			MultiEditUser.SetActive(false);
			RemoveMultiUser.SetActive(false);
			SettingsPanal.SetActive(false);
			ProductOptionsPanal.SetActive(false);
			LicenseOptionsPanal.SetActive(false);
			UsersOptionsPanal.SetActive(false);
			UserGropsOptionsPanal.SetActive(false);
			ListUsergroups.SetActive(false);
			AddEditUserGroup.SetActive(false);
			PermissionsPanal.SetActive(true);
			RemoveUserGroup.SetActive(false);
			
		}

        
        /// <summary>
        /// ProductsListPageOn is not reset here. Reopening the list after paging therefore fetches
        /// the page last viewed; only GoHome puts the counter back to 1.
        /// </summary>
        public void ProductsList()
        {
            StartCoroutine(GetProducts());
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(true);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

		/// <summary>
		/// Like ProductsList: fetches the page in UsergroupsListPageOn, which this method leaves
		/// unchanged, and shows the user-group list alone.
		/// </summary>
		public void UsergroupList()
		{
			StartCoroutine(GetUsergroups());
			MainMenuScript.SetActive(false);
			
			ListProducts.SetActive(false);
			ListUsers.SetActive(false);
			ListLicenses.SetActive(false);
			AddEditProduct.SetActive(false);
			AddEditUser.SetActive(false);
			AddLicense.SetActive(false);
			RemoveProduct.SetActive(false);
			RemoveUser.SetActive(false);
			EditLicense.SetActive(false);
			RemoveLicense.SetActive(false);
			AddUserLicense.SetActive(false);
			SendingEmail.SetActive(false);
			SendingEmailFailed.SetActive(false);
			SendingEmailSent.SetActive(false);
			MultiUserList.SetActive(false);
			MultiEditUser.SetActive(false);
			RemoveMultiUser.SetActive(false);
			SettingsPanal.SetActive(false);
			ProductOptionsPanal.SetActive(false);
			LicenseOptionsPanal.SetActive(false);
			UsersOptionsPanal.SetActive(false);
			UserGropsOptionsPanal.SetActive(false);
			ListUsergroups.SetActive(true);
			AddEditUserGroup.SetActive(false);
			PermissionsPanal.SetActive(false);
			RemoveUserGroup.SetActive(false);
		}



        /// <summary>
        /// Opens the multi-user edit panel alone, with LoadedProduct set back to 0 first.
        /// </summary>
        public void MultiEditUserPanel()
        {
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(true);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

        /// <summary>
        /// Opens the add/edit user panel alone, with LoadedProduct set back to 0 first.
        /// </summary>
        public void AddUser()
        {
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(true);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

		/// <summary>
		/// As in RemoveUserGroupItem, LoadedUsergroups goes to 0 and is not refetched here. The
		/// add/edit user-group panel is then shown alone.
		/// </summary>
		public void AddUserGroup()
		{
			LMP_Settings.Default_Settings.Instance.LoadedUsergroups = 0;
			
			MainMenuScript.SetActive(false);
			
			ListProducts.SetActive(false);
			ListUsers.SetActive(false);
			ListLicenses.SetActive(false);
			AddEditProduct.SetActive(false);
			AddEditUser.SetActive(false);
			AddLicense.SetActive(false);
			RemoveProduct.SetActive(false);
			RemoveUser.SetActive(false);
			EditLicense.SetActive(false);
			RemoveLicense.SetActive(false);
			AddUserLicense.SetActive(false);
			SendingEmail.SetActive(false);
			SendingEmailFailed.SetActive(false);
			SendingEmailSent.SetActive(false);
			MultiUserList.SetActive(false);
			MultiEditUser.SetActive(false);
			RemoveMultiUser.SetActive(false);
			SettingsPanal.SetActive(false);
			ProductOptionsPanal.SetActive(false);
			LicenseOptionsPanal.SetActive(false);
			UsersOptionsPanal.SetActive(false);
			UserGropsOptionsPanal.SetActive(false);
			ListUsergroups.SetActive(false);
			AddEditUserGroup.SetActive(true);
			PermissionsPanal.SetActive(false);
			RemoveUserGroup.SetActive(false);
		}

        public void UsersList()
        {
            // The users are fetched afresh, as the other lists are, so the rows are rebuilt on every visit.
            LMP_Settings.Default_Settings.Instance.LoadedUsers = 0;
            // StartCoroutine runs GetUsers up to its first yield right away, so the form is built
            // from UsersListPageOn as it stands now. This method leaves that page number
            // unchanged.
            reloadusers();
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(true);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);

        }


        /// <summary>
        /// Refetches the current users page without switching panels.
        /// </summary>
        public void reloadusers()
        {
            StartCoroutine(GetUsers());
        }


        /// <summary>
        /// Opens the license list unfiltered at page 1. With itemID at 0 and doOption empty,
        /// GetLicenses sends only pageno, admin_api_key and option.
        /// </summary>
        public void MainLicensesList()
        {

            
            LMP_Settings.Default_Settings.Instance.LicenseListPageOn = 1;
            LMP_Settings.Default_Settings.Instance.itemID = 0;
            LMP_Settings.Default_Settings.Instance.doOption = "";
            reloadLicense();
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(true);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

        /// <summary>
        /// Resets only the page and keeps itemID and doOption, so a caller that set a filter first
        /// gets the filtered list. For example, doOption "userLicense" and itemID 12 make
        /// GetLicenses post do=userLicense, id=12, pageno=1 and option=all.
        /// </summary>
        public void LicensesList()
        {

            
            LMP_Settings.Default_Settings.Instance.LicenseListPageOn = 1;
            reloadLicense();
            
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(true);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

        /// <summary>
        /// Starts at page 1. reloadMiltiUsers sends the itemID stored in the shared settings as the
        /// id field, so that field must already hold the wanted id.
        /// </summary>
        public void ListMultiUsersForLicense(int id)
        {

           

            LMP_Settings.Default_Settings.Instance.MultiUsersListPageOn = 1;
            reloadMiltiUsers();
            MultiUserList.SetActive(true);
           
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

        /// <summary>
        /// Shows the sending panel at once while SendEmail posts lid. lid travels only in the form,
        /// and itemID is cleared to 0 before the request.
        /// </summary>
        public void EmailLicenseInfo(int lid)
        {

            LMP_Settings.Default_Settings.Instance.itemID = 0;

            // The request is already started before the panels switch below, because
            // StartCoroutine runs SendEmail up to its yield on SendWebRequest.
            StartCoroutine(SendEmail(lid));
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(true);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

        /// <summary>
        /// Refetches the current users page and opens the edit-license panel alone.
        /// </summary>
        public void GetLicenseInfo(int lid)
        {
            StartCoroutine(GetUsers());
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(false);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(true);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);
        }

        /// <summary>
        /// Sets LoadedMultiUsers to 0 before starting the fetch. GetMiltiUsers also does this as
        /// its first step.
        /// </summary>
        public void reloadMiltiUsers()
        {
            LMP_Settings.Default_Settings.Instance.LoadedMultiUsers = 0;
            StartCoroutine(GetMiltiUsers());
        }
        /// <summary>
        /// Uses whatever doOption, itemID and LicenseListPageOn are set when it is called. Callers
        /// adjust those first, as MainLicensesList and LicensesList do.
        /// </summary>
        public void reloadLicense()
        {
            StartCoroutine(GetLicenses());
        }

        /// <summary>
        /// Shows the add-license panel alone. Unlike AddLicenseToUser, the users list is not
        /// fetched.
        /// </summary>
        public void AddLicenses()
        {


            // Fetches every product for the new-license form, as AddLicenseToUser does.
            StartCoroutine(GetAllProducts());
            MainMenuScript.SetActive(false);

            ListProducts.SetActive(false);
            ListUsers.SetActive(false);
            ListLicenses.SetActive(false);
            AddEditProduct.SetActive(false);
            AddEditUser.SetActive(false);
            AddLicense.SetActive(true);
            RemoveProduct.SetActive(false);
            RemoveUser.SetActive(false);
            EditLicense.SetActive(false);
            RemoveLicense.SetActive(false);
            AddUserLicense.SetActive(false);
            SendingEmail.SetActive(false);
            SendingEmailFailed.SetActive(false);
            SendingEmailSent.SetActive(false);
            MultiUserList.SetActive(false);
            MultiEditUser.SetActive(false);
            RemoveMultiUser.SetActive(false);
            SettingsPanal.SetActive(false);
            ProductOptionsPanal.SetActive(false);
            LicenseOptionsPanal.SetActive(false);
            UsersOptionsPanal.SetActive(false);
            UserGropsOptionsPanal.SetActive(false);
            ListUsergroups.SetActive(false);
            AddEditUserGroup.SetActive(false);
            PermissionsPanal.SetActive(false);
            RemoveUserGroup.SetActive(false);


        }

        
        /// <summary>
        /// Public so another script can start it. Calling it without StartCoroutine only creates
        /// the iterator and sends nothing.
        /// </summary>
        public IEnumerator GetSettings()
        {
            // The flag drops to 0 before the request, so a reader that sees 1 later knows
            // settingsjsondata was written by this run.
            LMP_Settings.Default_Settings.Instance.LoadedSettings = 0;

            WWWForm form = new WWWForm();

            

            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);

            


            // settings.php receives only the key and option=loadsettings, with no paging.
            form.AddField("option", "loadsettings");

            //Post the URL to the site and create a download object to get the result.
            UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "settings.php", form);
            yield return www.SendWebRequest();
            if(www.result == UnityWebRequest.Result.ConnectionError)
            {

            }
            else if(www.result == UnityWebRequest.Result.ProtocolError)
            {

            }
            else if(www.result == UnityWebRequest.Result.InProgress)
            {

            }
            else if (www.result == UnityWebRequest.Result.Success) { }

            

            // The response body is copied into settingsjsondata, and then LoadedSettings becomes 1
            // to signal that the text is in place.
            string results = www.downloadHandler.text;

            LMP_Settings.Default_Settings.Instance.settingsjsondata = results;

            LMP_Settings.Default_Settings.Instance.LoadedSettings = 1;


        }




        /// <summary>
        /// Posts lid with admin_api_key to senduserinformation.php. It then switches the email
        /// result panels on Instance according to the reply text.
        /// </summary>
        IEnumerator SendEmail(int lid)
        {
            // Marks the cached license list as not loaded. No license fetch is started here, so
            // the flag stays 0 until GetLicenses runs or GoHome resets everything.
            LMP_Settings.Default_Settings.Instance.LoadedLicenses = 0;

            WWWForm form = new WWWForm();


            form.AddField("lid", lid);

           

            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);

            //Post the URL to the site and create a download object to get the result.
            UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "senduserinformation.php", form);
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError)
            {

            }
            else if (www.result == UnityWebRequest.Result.ProtocolError)
            {

            }
            else if (www.result == UnityWebRequest.Result.InProgress)
            {

            }
            else if (www.result == UnityWebRequest.Result.Success) { }





            string results = www.downloadHandler.text;



            // The server answers with a bare keyword; Trim lets a trailing newline or space still
            // match. Any other body, including an empty one from a failed request, shows the
            // failed panel.
            if (results.Trim() == "emailsent")
            {

                Instance.SendingEmailFailed.SetActive(false);
                Instance.SendingEmailSent.SetActive(true);
                // WaitForSeconds counts scaled time. At a timeScale of 1 the sent panel shows for
                // three seconds before GoHome clears state and returns to the main menu; at a
                // timeScale of 0 the wait would not end.
                yield return new WaitForSeconds(3f);
                Instance.GoHome();

            }
            else
            {

                // On failure nothing returns to the menu on its own. The sending and failed panels
                // stay visible until another screen method or GoHome is called.
                Instance.SendingEmailFailed.SetActive(true);
                Instance.SendingEmailSent.SetActive(false);
            }


            

        }

		/// <summary>
		/// Fetches one page of multi-user entries for the id in itemID. The body is stored only
		/// when the request succeeds.
		/// </summary>
		IEnumerator GetMiltiUsers() {

           

            LMP_Settings.Default_Settings.Instance.ArrayMultiUsers = "";
            LMP_Settings.Default_Settings.Instance.LoadedMultiUsers = 0;

            WWWForm form = new WWWForm();

            // itemID goes as a string here, while GetUsergroupPermissions passes it as an int.
            // WWWForm writes both as text in the posted form.
            form.AddField("id", LMP_Settings.Default_Settings.Instance.itemID.ToString());

            form.AddField("option", "all");

            // MultiUsersListPageOn selects the page. ListMultiUsersForLicense sets it to 1, and
            // GoHome resets it to 1.
            form.AddField("pageno", LMP_Settings.Default_Settings.Instance.MultiUsersListPageOn);

			form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);

			//Post the URL to the site and create a download object to get the result.
			UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "multiusers.php", form);
			// Cleared again after the request is built. Both clears run before the first yield, so
			// no reader can see anything between them.
			LMP_Settings.Default_Settings.Instance.ArrayMultiUsers = "";
			yield return www.SendWebRequest();




			// The extra flag check matters when two fetches overlap. Each one sets the flag to 0
			// when it starts, so whichever finishes first stores its body and sets the flag to 1,
			// and the later one then sees 1 and skips its write.
			if (www.result == UnityWebRequest.Result.Success && LMP_Settings.Default_Settings.Instance.LoadedMultiUsers == 0)
			{
				
				// Only a successful reply's body is stored; a failed request leaves ArrayMultiUsers
				// empty and LoadedMultiUsers at 0.
				string _jsonResultscompleted2 = www.downloadHandler.text;
				
				
				LMP_Settings.Default_Settings.Instance.ArrayMultiUsers = _jsonResultscompleted2;
				LMP_Settings.Default_Settings.Instance.LoadedMultiUsers = 1;
			}



		}




		/// <summary>
		/// Fetches one page of licenses, optionally narrowed by doOption and itemID, and stores the
		/// body only when it is non-empty and the request succeeded.
		/// </summary>
		IEnumerator GetLicenses() {

          

            LMP_Settings.Default_Settings.Instance.ArrayLicenses = "";
            LMP_Settings.Default_Settings.Instance.LoadedLicenses = 0;

            WWWForm form = new WWWForm();

            // Only the exact keywords "productLicenses" and "userLicense" add a filter. Any other
            // doOption, including the empty one GoHome sets, sends neither do nor id, and the
            // whole list is paged.
            if (LMP_Settings.Default_Settings.Instance.doOption == "productLicenses")
            {
                form.AddField("do", "productLicenses");
                form.AddField("id", LMP_Settings.Default_Settings.Instance.itemID.ToString());

            }
            else if (LMP_Settings.Default_Settings.Instance.doOption == "userLicense")
            {
                form.AddField("do", "userLicense");
                form.AddField("id", LMP_Settings.Default_Settings.Instance.itemID.ToString());

            }

            form.AddField("pageno", LMP_Settings.Default_Settings.Instance.LicenseListPageOn);

			form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
		
			form.AddField("option", "all");



			

			//Post the URL to the site and create a download object to get the result.
			UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form);
			// ArrayLicenses stays empty for the whole request, so a reader never sees the previous
			// page's text while LoadedLicenses is 0.
			LMP_Settings.Default_Settings.Instance.ArrayLicenses = "";
			yield return www.SendWebRequest();




			// The body is read before the result is checked; the check just below decides whether
			// it is kept.
			string results = www.downloadHandler.text;

			// A failed request or an empty body leaves ArrayLicenses empty and LoadedLicenses at 0,
			// so a panel waiting on the flag keeps waiting. Only a non-empty body from a
			// successful request is accepted as loaded.
			if (www.result == UnityWebRequest.Result.Success && results != "")
			{

				LMP_Settings.Default_Settings.Instance.ArrayLicenses = results;
				LMP_Settings.Default_Settings.Instance.LoadedLicenses = 1;
			}



		}


        /// <summary>
        /// Fetches the users page in UsersListPageOn and stores the body on success.
        /// </summary>
        IEnumerator GetUsers() {

            LMP_Settings.Default_Settings.Instance.LoadedUsers = 0;

            WWWForm form = new WWWForm();

            form.AddField("pageno", LMP_Settings.Default_Settings.Instance.UsersListPageOn);

			form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);

			form.AddField("option", "all");

            //Post the URL to the site and create a download object to get the result.
            UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "users.php", form);
            // Emptied before the request is sent. Until GetUsers finishes, and after a failed
            // request, ArrayUsers reads as empty.
            LMP_Settings.Default_Settings.Instance.ArrayUsers = "";
            yield return www.SendWebRequest();

            bool IsError = false;
            // Once SendWebRequest has been awaited, the request is done, so InProgress does not
            // occur here. Each failure result is logged and sets IsError.
            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(" Error: " + www.error);
                    IsError = true;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(" HTTP Error: " + www.error);
                    IsError = true;
                    break;
                case UnityWebRequest.Result.Success:
                    IsError = false;
                    break;
            }




            // On error, ArrayUsers stays empty and LoadedUsers stays 0.
            if (IsError == true)
            {
                Debug.Log(www.error);

            }
            else
            {


                // A successful reply is stored even when its body is empty, and LoadedUsers still
                // becomes 1. GetLicenses, by contrast, needs non-empty text.
                string results = www.downloadHandler.text;

                LMP_Settings.Default_Settings.Instance.ArrayUsers = results;

                LMP_Settings.Default_Settings.Instance.LoadedUsers = 1;


            }



        }
        /// <summary>
        /// Fetches the products page in ProductsListPageOn. Unlike GetAllProducts, it does not
        /// empty ArrayProducts first. During the request, and after a failed one, the field still
        /// holds the last stored text while LoadedProducts is 0.
        /// </summary>
        IEnumerator GetProducts() {

            
            LMP_Settings.Default_Settings.Instance.LoadedProducts = 0;

            WWWForm form = new WWWForm();

            // pageno comes from ProductsListPageOn, which reloadproducts and ProductsList send
            // unchanged; GoHome resets it to 1.
            form.AddField("pageno", LMP_Settings.Default_Settings.Instance.ProductsListPageOn);

			form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);

			form.AddField("option", "all");

            //Post the URL to the site and create a download object to get the result.
            UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "products.php", form);

            

            yield return www.SendWebRequest();

            bool IsError = false;
            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(" Error: " + www.error);
                    IsError = true;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(" HTTP Error: " + www.error);
                    IsError = true;
                    break;
                case UnityWebRequest.Result.Success:
                    IsError = false;
                    break;
            }




            if (IsError == true)
            {
                Debug.Log(www.error);

            }
            else
            {


                string results = www.downloadHandler.text;

                // Overwrites whatever GetAllProducts or an earlier page left in the shared field.
                LMP_Settings.Default_Settings.Instance.ArrayProducts = results;


                
                LMP_Settings.Default_Settings.Instance.LoadedProducts = 1;

            }



        }

		/// <summary>
		/// Posts to the same usergroups.php as GetUsergroups, but with option=editpermissions and
		/// the group id from itemID instead of a page number.
		/// </summary>
		IEnumerator GetUsergroupPermissions() {
			
			
			LMP_Settings.Default_Settings.Instance.LoadedUsergroupPermissions = 0;
			
			WWWForm form = new WWWForm();
			
			// The int overload of AddField is used here; the value is still sent as text.
			form.AddField("id", LMP_Settings.Default_Settings.Instance.itemID);
			
			form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
			
			form.AddField("option", "editpermissions");
			
			//Post the URL to the site and create a download object to get the result.
			UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "usergroups.php", form);
			
			
			
			yield return www.SendWebRequest();
			
			switch (www.result)
			{
			case UnityWebRequest.Result.ConnectionError:
			case UnityWebRequest.Result.DataProcessingError:
				break;
			case UnityWebRequest.Result.ProtocolError:
				break;
			case UnityWebRequest.Result.Success:
				break;
			}
			
			
			
			
			string results = www.downloadHandler.text;
			
			// A failed request or an empty body counts as failure, so an error body is never
			// stored as the permissions data.
			if(www.result != UnityWebRequest.Result.Success || results.Length <= 0)
			{
				// On failure nothing is stored, so the fields keep the empty text and the 0 flag
				// that PermissionsList set before starting this coroutine.
				Debug.Log(www.error);
				
			} else {
				
				LMP_Settings.Default_Settings.Instance.ArrayUsergroupPermissions = results;
				LMP_Settings.Default_Settings.Instance.LoadedUsergroupPermissions = 1;
				
			}
			
			
			
		}
		/// <summary>
		/// Fetches the user-group page in UsergroupsListPageOn. ArrayUsergroups is not emptied
		/// first, so after a failed request it still holds the last stored page while
		/// LoadedUsergroups is 0.
		/// </summary>
		IEnumerator GetUsergroups() {
			
			
			LMP_Settings.Default_Settings.Instance.LoadedUsergroups = 0;
			
			WWWForm form = new WWWForm();
			
			// UsergroupsListPageOn is reset to 1 by GoHome; UsergroupList and reloadusergroups
			// send it as it stands.
			form.AddField("pageno", LMP_Settings.Default_Settings.Instance.UsergroupsListPageOn);
			
			form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
			
			form.AddField("option", "all");
			
			//Post the URL to the site and create a download object to get the result.
			UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "usergroups.php", form);
			
			
			
			yield return www.SendWebRequest();
			
			switch (www.result)
			{
			case UnityWebRequest.Result.ConnectionError:
			case UnityWebRequest.Result.DataProcessingError:
				break;
			case UnityWebRequest.Result.ProtocolError:
				break;
			case UnityWebRequest.Result.Success:
				break;
			}
			
			
			
			
			string results = www.downloadHandler.text;
			
			// As with permissions, a failed request or an empty body is treated as failure; only a
			// successful reply is stored and flagged as loaded.
			if(www.result != UnityWebRequest.Result.Success || results.Length <= 0)
			{
				Debug.Log(www.error);
				
			} else {
				
				LMP_Settings.Default_Settings.Instance.ArrayUsergroups = results;
				LMP_Settings.Default_Settings.Instance.LoadedUsergroups = 1;
				
			}
			
			
			
		}


		/// <summary>
		/// Fetches products with option=allprods and no pageno field. It writes the same
		/// ArrayProducts and LoadedProducts as GetProducts, so if the two overlap, the one that
		/// finishes last decides the stored text.
		/// </summary>
		IEnumerator GetAllProducts() {

          

            LMP_Settings.Default_Settings.Instance.LoadedProducts = 0;

            WWWForm form = new WWWForm();

            form.AddField("option", "allprods");
			
			form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);

            //Post the URL to the site and create a download object to get the result.
            UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "products.php", form);

            // Emptied before sending, so a reader cannot take an earlier paged product list for
            // this one while the request runs.
            LMP_Settings.Default_Settings.Instance.ArrayProducts = "";

            yield return www.SendWebRequest();

            bool IsError = false;
            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(" Error: " + www.error);
                    IsError = true;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(" HTTP Error: " + www.error);
                    IsError = true;
                    break;
                case UnityWebRequest.Result.Success:
                    IsError = false;
                    break;
            }




            // On error, ArrayProducts stays empty and LoadedProducts stays 0. AddLicenses and
            // AddLicenseToUser show their panels anyway, with no product data available to them.
            if (IsError == true)
            {
                Debug.Log(www.error);

            }
            else
            {


                string results = www.downloadHandler.text;

                // A successful reply is stored even if empty, and the flag is set to 1 as in
                // GetUsers.
                LMP_Settings.Default_Settings.Instance.ArrayProducts = results;

                LMP_Settings.Default_Settings.Instance.LoadedProducts = 1;

            }



        }

        






	}
}
