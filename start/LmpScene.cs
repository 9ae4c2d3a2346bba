// The `lmp` scene: the licence-management admin panel (LMP_MainMenu.MainMenu and its panels), talking to the site's
// stand-in (stubs/LmpSite) that the scene starts on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace IveStart
{
    public static partial class Scenes
    {
        /// <summary>
        /// The lmp scene is built entirely in LmpUi.Build; Scenes only routes to it.
        /// </summary>
        private static void Lmp() => LmpUi.Build();
    }

    /// <summary>The lmp scene's uGUI parts (kept apart from the other parts' helpers in Scenes).</summary>
    internal static class LmpUi
    {
        /// <summary>
        /// Forwards to Scenes.Go with the same optional parent and tag, so calls in this class read
        /// as they do in Scenes.
        /// </summary>
        static GameObject Go(string name, Transform parent = null, string tag = null) => Scenes.Go(name, parent, tag);

        internal static void Build()
        {
            // A new key for each build: 16 random bytes become 32 lowercase hex characters. The
            // same string goes to the site and to settings.hiddenKey, so both ends hold one
            // matching key.
            string key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            // Releases a site that an earlier scene build left in Scenes.Site (the licence scene
            // sets the same field). On the first build it is null and the call is skipped.
            Scenes.Site?.Dispose();
            // Passed to the site whether or not the file exists; the log line below mentions it
            // only when File.Exists finds it.
            string records = Path.Combine(Stage.WorkDir, "lmp-site.json");  // the site's starting records, when there
            var host = Scenes.Site = LmpSite.Site.Start(0, Path.Combine(Stage.WorkDir, "outbox"), key, records);
            Runtime.Log("[lmp] site stand-in at " + host.BaseUrl + ", e-mails to " + Path.Combine(Stage.WorkDir, "outbox")
                + (File.Exists(records) ? ", starting records from " + records : ""));

            // Add, not AddComponent, so the string, array and list fields start empty rather than
            // null before the URL and key are set.
            var settings = Add<LMP_Settings.Default_Settings>(Go("Default_Settings"));
            settings.SiteToPostURL = host.BaseUrl;
            settings.hiddenKey = key;
            GameObject canvas = Go("Canvas");
            var connection = Add<ObdaVik.CheckInterNetConnected>(Go("CheckInterNetConnected"));
            // The same label object is also assigned to MainMenu.NoWifiConnection further down, so
            // the checker and the menu hold one and the same GameObject.
            connection.noInternetConnection = Label("NoInternetConnection", canvas.transform, "No connection to the licence site").gameObject;

            GameObject menuObject = Go("MainMenu");
            // MainMenu sits on menuObject, not on a panel. That object is handed to every list as
            // ButtonCodes and to the product and group rows as MenuOptions.
            var mm = Add<LMP_MainMenu.MainMenu>(menuObject);
            Transform ui = canvas.transform;

            // The tooltip (an inspector event passes its text).
            var tip = Add<SoltaBex.ToolTip>(Go("ToolTip", ui));
            // ToolPanel is a child of the tooltip object and the text is a child of ToolPanel, so
            // the text sits inside the panel's hierarchy.
            tip.ToolPanel = Go("ToolPanel", tip.transform);
            tip.ToolTipText = Label("ToolTipText", tip.ToolPanel.transform, "");

            // p is the current parent for controls and is reassigned for each panel below, so
            // every Btn, Field and Label call lands on the panel last assigned to p.
            mm.MainMenuScript = Panel("MainMenuPanel", ui);
            Transform p = mm.MainMenuScript.transform;
            Btn("MenuHome", p, mm.GoHome);
            Btn("MenuProducts", p, mm.OpenProductMenu);
            Btn("MenuLicenses", p, mm.OpenLicenseMenu);
            Btn("MenuUsers", p, mm.OpenUserMenu);
            Btn("MenuUserGroups", p, mm.OpenUsergroupMenu);
            Btn("MenuSettings", p, mm.ViewandUpdateSettings);
            // The only menu button not bound to a MainMenu method: it passes a fixed text to the
            // tooltip's ToolTipInfo.
            Btn("MenuHelp", p, () => tip.ToolTipInfo("Products, licences, users and user groups of the licence site."));

            // The parenthesised assignment stores the panel in the MainMenu field and yields that
            // same GameObject, whose transform becomes p.
            p = (mm.ProductOptionsPanal = Panel("ProductOptionsPanal", ui)).transform;
            Btn("ProductListBtn", p, mm.ProductsList);
            Btn("ProductAddBtn", p, mm.AddProduct);
            p = (mm.LicenseOptionsPanal = Panel("LicenseOptionsPanal", ui)).transform;
            Btn("LicenseListBtn", p, mm.MainLicensesList);
            Btn("LicenseGenerateBtn", p, mm.AddLicenses);
            Btn("LicenseAssignBtn", p, mm.AddLicenseToUser);
            p = (mm.UsersOptionsPanal = Panel("UsersOptionsPanal", ui)).transform;
            Btn("UserListBtn", p, mm.UsersList);
            Btn("UserAddBtn", p, mm.AddUser);
            p = (mm.UserGropsOptionsPanal = Panel("UserGropsOptionsPanal", ui)).transform;
            Btn("UserGroupListBtn", p, mm.UsergroupList);
            Btn("UserGroupAddBtn", p, mm.AddUserGroup);

            // One page-button prefab, registered once, is shared by all five lists below.
            GameObject pageBtn = PageButtonPrefab();

            // Lists.
            var products = Add<LMP_ListProducts.ListProducts>(mm.ListProducts = Panel("ListProducts", ui));
            // Each list gets two empty children, Rows as Spacer and Pages as PageSpacerObj. The
            // five lists repeat this pattern and differ only in component type, row prefab and
            // field names.
            products.productListItemProfab = ProductRowPrefab(menuObject);
            products.PageButton = pageBtn;
            products.Spacer = Go("Rows", products.transform).transform;
            products.PageSpacerObj = Go("Pages", products.transform).transform;
            products.ButtonCodes = menuObject;

            var users = Add<FenneVik.UserList>(mm.ListUsers = Panel("ListUsers", ui));
            users.UserListItemPrefab = UserRowPrefab();
            users.PageButton = pageBtn;
            users.Spacer = Go("Rows", users.transform).transform;
            users.PageSpacerObj = Go("Pages", users.transform).transform;
            users.ButtonCodes = menuObject;

            var groups = Add<LMP_ListUsergroup.ListUsergroup>(mm.ListUsergroups = Panel("ListUsergroups", ui));
            groups.UsergroupListItemProfab = GroupRowPrefab(menuObject);
            groups.PageButton = pageBtn;
            groups.Spacer = Go("Rows", groups.transform).transform;
            groups.PageSpacerObj = Go("Pages", groups.transform).transform;
            groups.ButtonCodes = menuObject;

            var licenses = Add<LMP_LicenseList.LicenseList>(mm.ListLicenses = Panel("ListLicenses", ui));
            licenses.LicenseItemPrefab = LicenseRowPrefab();
            licenses.PageButton = pageBtn;
            licenses.Spacer = Go("Rows", licenses.transform).transform;
            licenses.PageSpacerObj = Go("Pages", licenses.transform).transform;
            licenses.ButtonCodes = menuObject;

            // The only panel given a tag.
            var multi = Add<LMP_MultiUserList.MultiUserList>(mm.MultiUserList = Panel("MultiUserList", ui, "MultiUserList"));
            multi.MultiUserListItemPrefab = MultiUserRowPrefab();
            multi.PageButton = pageBtn;
            multi.Spacer = Go("Rows", multi.transform).transform;
            multi.PageSpacerObj = Go("Pages", multi.transform).transform;
            multi.ButtonCodes = menuObject;
            // The e-mail form is a child of the MultiUserList panel rather than of the canvas, and
            // its close button calls the list's ClosePanel.
            var mail = Add<LMP_EmailMultiUserLogin.EmailMultiUserLogin>(multi.SendEmailPanel = Go("SendEmailPanel", multi.transform));
            mail.Usersname = Label("Usersname", mail.transform, "");
            mail.UsersEmailAddress = Field("UsersEmailAddress", mail.transform);
            Btn("SendEmailBtn", mail.transform, mail.SendMultiUserInformation);
            Btn("CloseEmailBtn", mail.transform, multi.ClosePanel);

            // Forms.
            var product = Add<QuavoTec.SaveProduct>(mm.AddEditProduct = Panel("AddEditProduct", ui));
            p = product.transform;
            product.PageTitle = Label("PageTitle", p, "");
            product.ProdName = Field("ProductName", p);
            product.ProdDescription = Field("ProductDescription", p);
            // Defaults are written as text: price 1.99 and discount 0.00. The form starts active
            // and not as a subscription.
            product.ProdPrice = Field("ProductPrice", p, "1.99");
            product.ProdDiscount = Field("ProductDiscount", p, "0.00");
            product.ProdActive = Tog("ProductActive", p, true);
            product.ProdIsSubscription = Tog("ProductSubscription", p, false);
            // Four periods starting at Daily. Drop appends them in order, so Daily is index 0 and
            // Yearly index 3.
            product.subType = Drop("ProductSubType", p, "Daily", "Weekly", "Monthly", "Yearly");
            product.ServerMessage = Label("ServerMessage", p, "");
            // Both buttons exist on the form. The component gets their GameObjects, while each
            // click is bound to DoSaveProduct or DoUpdateProduct.
            product.SaveButton = Btn("SaveBtn", p, product.DoSaveProduct).gameObject;
            product.UpdateButton = Btn("UpdateBtn", p, product.DoUpdateProduct).gameObject;
            // This form's own way back, which is why AddEditProduct is left out of the home-button
            // loop at the end.
            Btn("ReturnHomeBtn", p, product.Returnhome);

            var user = Add<LMP_AddUser.AddUser>(mm.AddEditUser = Panel("AddEditUser", ui));
            p = user.transform;
            user.PageTitle = Label("PageTitle", p, "");
            user.UserName = Field("UserName", p);
            user.EmailAddress = Field("EmailAddress", p);
            user.Password = Field("Password", p);
            user.UserActive = Tog("UserActive", p, true);
            user.ServerMessage = Label("ServerMessage", p, "");
            user.SaveButton = Btn("SaveBtn", p, user.DoSaveUser).gameObject;
            user.UpdateButton = Btn("UpdateBtn", p, user.DoUpdateUser).gameObject;

            var group = Add<LMP_AddUserGroup.AddUserGroup>(mm.AddEditUserGroup = Panel("AddEditUserGroup", ui));
            p = group.transform;
            group.PageTitle = Label("PageTitle", p, "");
            group.UserGroupName = Field("UserGroupName", p);
            group.ServerMessage = Label("ServerMessage", p, "");
            group.SaveButton = Btn("SaveBtn", p, group.DoSaveUserGroup).gameObject;
            group.UpdateButton = Btn("UpdateBtn", p, group.DoUpdateUserGroup).gameObject;

            var keys = Add<LMP_GetProducts.GetProducts>(mm.AddLicense = Panel("AddLicense", ui));
            p = keys.transform;
            // Created with no options, because Drop adds none when no names are passed.
            keys.userDropdown = Drop("Product", p);
            // Defaults: 10 licences, 0 segments and 0 characters per segment.
            keys.numberLicense = Field("LicenseCount", p, "10");
            keys.numberSegments = Field("Segments", p, "0");
            keys.numberSegChars = Field("SegmentChars", p, "0");
            // The discard parameter drops the edited text. updateoninputchange runs when editing
            // of either count field ends, not on every keystroke.
            keys.numberSegments.onEndEdit.AddListener(_ => keys.updateoninputchange());
            keys.numberSegChars.onEndEdit.AddListener(_ => keys.updateoninputchange());
            keys.ServerMessage = Label("ServerMessage", p, "");
            Btn("AutoBtn", p, keys.AutoLicense);
            Btn("GenerateBtn", p, keys.DoSaveLicenses);

            var assign = Add<LMP_AddLicenseToUser.AddLicenseToUser>(mm.AddUserLicense = Panel("AddUserLicense", ui));
            p = assign.transform;
            assign.productDropdown = Drop("Product", p);
            assign.userDropdown = Drop("User", p);
            assign.Username = Label("Username", p, "");
            assign.LicensCode = Field("LicenseKey", p);
            assign.LicenseActive = Tog("LicenseActive", p, true);
            assign.LicenseSubscription = Tog("LicenseSubscription", p, false);
            // Three periods starting at Weekly, unlike the four starting at Daily on the product
            // and edit forms. Index 1 reads Monthly here but Weekly there.
            assign.subType = Drop("SubType", p, "Weekly", "Monthly", "Yearly");
            // Each date label is handed over as a GameObject and each date input as an InputField,
            // one pair each for start, end and last checked.
            assign.LicensSubStartDateText = Label("SubStartLabel", p, "Start").gameObject;
            assign.LicensSubStartDate = Field("SubStart", p);
            assign.LicensSubEndDateText = Label("SubEndLabel", p, "End").gameObject;
            assign.LicensSubEndDate = Field("SubEnd", p);
            assign.LicensSubCheckedDateText = Label("SubCheckedLabel", p, "Last checked").gameObject;
            assign.LicensSubCheckedDate = Field("SubChecked", p);
            assign.ServerMessage = Label("ServerMessage", p, "");
            assign.randomeLicenseBTN = Btn("RandomLicenseBtn", p, assign.GetRandomLicense).gameObject;
            assign.saveLicenseBTN = Btn("SaveLicenseBtn", p, assign.DoSaveLicense).gameObject;

            var edit = Add<LMP_LicenseUpdate.LicenseUpdate>(mm.EditLicense = Panel("EditLicense", ui));
            p = edit.transform;
            edit.Product = Label("Product", p, "");
            edit.Username = Label("Username", p, "");
            edit.userDropdown = Drop("User", p);
            edit.LicensCode = Field("LicenseKey", p);
            edit.LicenseActive = Tog("LicenseActive", p, true);
            // Same date trio as the assign form, plus a multi-user toggle and a max-users label
            // and input.
            edit.LicenseMultiUser = Tog("LicenseMultiUser", p, false);
            edit.MaxUsersPerLicenseTitle = Label("MaxUsersLabel", p, "Max users").gameObject;
            edit.MaxUsersPerLicenseInput = Field("MaxUsers", p);
            edit.LicenseSubscription = Tog("LicenseSubscription", p, false);
            edit.subType = Drop("SubType", p, "Daily", "Weekly", "Monthly", "Yearly");
            edit.LicensSubStartDateText = Label("SubStartLabel", p, "Start").gameObject;
            edit.LicensSubStartDate = Field("SubStart", p);
            edit.LicensSubEndDateText = Label("SubEndLabel", p, "End").gameObject;
            edit.LicensSubEndDate = Field("SubEnd", p);
            edit.LicensSubCheckedDateText = Label("SubCheckedLabel", p, "Last checked").gameObject;
            edit.LicensSubCheckedDate = Field("SubChecked", p);
            edit.ServerMessage = Label("ServerMessage", p, "");
            Btn("UpdateLicenseBtn", p, edit.DoUpdateLicense);

            var multiEdit = Add<NorriVia.MultiEditUser>(mm.MultiEditUser = Panel("MultiEditUser", ui));
            p = multiEdit.transform;
            multiEdit.PageTitle = Label("PageTitle", p, "");
            multiEdit.UserName = Field("UserName", p);
            multiEdit.Password = Field("Password", p);
            multiEdit.UserActive = Tog("UserActive", p, true);
            multiEdit.ServerMessage = Label("ServerMessage", p, "");
            multiEdit.SaveButton = Btn("SaveBtn", p, () => { }).gameObject;
            multiEdit.UpdateButton = Btn("UpdateBtn", p, multiEdit.DoUpdateUser).gameObject;

            // Removal confirmations.
            var removeProduct = Add<LMP_RemoveProductItem.RemoveProductItem>(mm.RemoveProduct = Panel("RemoveProduct", ui));
            // Each removal panel has labels for the item's details, a ServerMessage label and one
            // confirm button bound to its remove method. Its way back is added by the final loop.
            removeProduct.ProductTitle = Label("ProductTitle", removeProduct.transform, "");
            removeProduct.ServerMessage = Label("ServerMessage", removeProduct.transform, "");
            Btn("ConfirmRemoveBtn", removeProduct.transform, removeProduct.doRemoveProductItem);
            var removeUser = Add<LMP_RemoveUser.RemoveUser>(mm.RemoveUser = Panel("RemoveUser", ui));
            removeUser.Username = Label("Username", removeUser.transform, "");
            removeUser.ServerMessage = Label("ServerMessage", removeUser.transform, "");
            Btn("ConfirmRemoveBtn", removeUser.transform, removeUser.doRemoveUserItem);
            var removeLicense = Add<LMP_RemoveLicense.RemoveLicense>(mm.RemoveLicense = Panel("RemoveLicense", ui));
            removeLicense.ProductTitle = Label("ProductTitle", removeLicense.transform, "");
            removeLicense.LicenseUser = Label("LicenseUser", removeLicense.transform, "");
            removeLicense.LicenseKey = Label("LicenseKey", removeLicense.transform, "");
            removeLicense.ServerMessage = Label("ServerMessage", removeLicense.transform, "");
            Btn("ConfirmRemoveBtn", removeLicense.transform, removeLicense.doRemoveLicenseItem);
            var removeMulti = Add<LMP_RemoveMultiUser.RemoveMultiUser>(mm.RemoveMultiUser = Panel("RemoveMultiUser", ui));
            removeMulti.Username = Label("Username", removeMulti.transform, "");
            removeMulti.ServerMessage = Label("ServerMessage", removeMulti.transform, "");
            Btn("ConfirmRemoveBtn", removeMulti.transform, removeMulti.doRemoveUserItem);
            var removeGroup = Add<LMP_RemoveUserGroupItem.RemoveUserGroupItem>(mm.RemoveUserGroup = Panel("RemoveUserGroup", ui));
            removeGroup.UserGroupTitle = Label("UserGroupTitle", removeGroup.transform, "");
            removeGroup.ServerMessage = Label("ServerMessage", removeGroup.transform, "");
            Btn("ConfirmRemoveBtn", removeGroup.transform, removeGroup.doRemoveTheGroupItem);

            // Settings and permissions.
            var site = Add<LMP_EditSettings.EditSettings>(mm.SettingsPanal = Panel("SettingsPanal", ui));
            p = site.transform;
            // Type.GetFields() returns the public fields. Each field typed exactly InputField,
            // Toggle or Dropdown gets a control named after the field: toggles start off,
            // dropdowns start empty. Fields of other types keep whatever Add gave them.
            foreach (FieldInfo f in typeof(LMP_EditSettings.EditSettings).GetFields())
            {
                if (f.FieldType == typeof(InputField)) f.SetValue(site, Field(f.Name, p));
                else if (f.FieldType == typeof(Toggle)) f.SetValue(site, Tog(f.Name, p, false));
                else if (f.FieldType == typeof(Dropdown)) f.SetValue(site, Drop(f.Name, p));
            }
            // Added after the loop, so this button follows the generated controls among the
            // panel's children.
            Btn("SaveSettingsBtn", p, site.savettings);

            var permissions = Add<ZenriBex.UserGroupPermissionsPanel>(mm.PermissionsPanal = Panel("PermissionsPanal", ui));
            p = permissions.transform;
            permissions.PageTitle = Label("PageTitle", p, "");
            // Rows is the permissions panel's Spacer. There is no Pages child, because no
            // PageSpacerObj is set here.
            permissions.Spacer = Go("Rows", p).transform;
            permissions.ButtonCodes = menuObject;
            // Both permission prefabs share the PermissionItems tag. The title row holds one
            // label; the option row holds two labels and a toggle that starts off.
            permissions.PermisstionsTitlePrefab = Prefab("LMP/PermissionsTitle", "PermissionsTitle", "PermissionItems", row =>
                Add<LMP_PermissionsTitlePrefab.PermissionsTitlePrefab>(row).PermissionsTitle = Label("Title", row.transform, ""));
            permissions.PermisstionsOptionPrefab = Prefab("LMP/PermissionsOption", "PermissionsOption", "PermissionItems", row =>
            {
                var option = Add<LMP_PermisstionsOptionPrefab.PermisstionsOptionPrefab>(row);
                option.PermissionsTitle = Label("Title", row.transform, "");
                option.PermissionsDescription = Label("Description", row.transform, "");
                option.AvtiveDeactive = Tog("Allowed", row.transform, false);
            });
            Btn("SavePermissionsBtn", p, permissions.savePermissions);

            // Three status panels, each a plain object holding one Label with a fixed message.
            mm.SendingEmail = Panel("SendingEmail", ui);
            Label("Message", mm.SendingEmail.transform, "Sending the e-mail...");
            mm.SendingEmailFailed = Panel("SendingEmailFailed", ui);
            Label("Message", mm.SendingEmailFailed.transform, "The e-mail could not be sent.");
            mm.SendingEmailSent = Panel("SendingEmailSent", ui);
            Label("Message", mm.SendingEmailSent.transform, "E-mail sent.");
            // Assigned after every panel exists, so the loop below finds a value in every
            // GameObject field it visits.
            mm.NoWifiConnection = connection.noInternetConnection;

            // The panels that cover the main menu each have a way back to it.
            foreach (FieldInfo f in typeof(LMP_MainMenu.MainMenu).GetFields())
            {
                // Skipped: fields that are not GameObjects, the menu panel, the four options
                // panels (matched by name), the connection label, the product form with its own
                // return button, and the sending and sent panels. Everything else gets a HomeBtn,
                // SendingEmailFailed and the lists included.
                if (f.FieldType != typeof(GameObject) || f.Name == "MainMenuScript" || f.Name.Contains("OptionsPanal") || f.Name == "NoWifiConnection"
                    || f.Name == "AddEditProduct" || f.Name == "SendingEmail" || f.Name == "SendingEmailSent") continue;
                // The cast value is used without a null check, so any public GameObject field of
                // MainMenu left unassigned above would throw here. A new panel field on MainMenu
                // must be assigned in Build or excluded in the condition.
                Btn("HomeBtn", ((GameObject)f.GetValue(mm)).transform, mm.GoHome);
            }
        }


        // ---- the row prefabs (assets: out of the scene until cloned) ----

        internal static GameObject Prefab(string path, string name, string tag, Action<GameObject> build)
        {
            // The row is created with no parent and the given tag, built by the callback, then
            // registered under path. The same object is returned so callers can store it as a
            // list's prefab.
            GameObject row = Go(name, null, tag);
            build(row);
            Resources.Register(path, row);
            return row;
        }

        /// <summary>
        /// A Button with no listener, plus itemsPerPageUI whose PageText is a child Text.
        /// </summary>
        internal static GameObject PageButtonPrefab() => Prefab("LMP/PageButton", "PageBtn", "PerPageBtn", row =>
        {
            row.AddComponent<Button>();
            Add<LMP_itemsPerPageUI.itemsPerPageUI>(row).PageText = Label("PageText", row.transform, "");
        });

        /// <summary>
        /// Each row button is created with no click listener; a script added to that button holds
        /// the row as ProductButton. The row component also keeps menu as MenuOptions.
        /// </summary>
        internal static GameObject ProductRowPrefab(GameObject menu) => Prefab("LMP/ProductRow", "ProductRow", "ProductItem", row =>
        {
            var item = Add<LMP_productprefab.productprefab>(row);
            item.prodIDText = Label("Id", row.transform, "");
            item.productTitle = Label("Product", row.transform, "");
            item.productActive = Label("Active", row.transform, "");
            item.MenuOptions = menu;
            item.editBtn = Btn("EditBtn", row.transform, null).gameObject;
            Add<LMP_productEditBtnScript.productEditBtnScript>(item.editBtn).ProductButton = row;
            item.removeBtn = Btn("RemoveBtn", row.transform, null).gameObject;
            Add<LMP_productRemoveBtnScript.productRemoveBtnScript>(item.removeBtn).ProductButton = row;
            item.licensesBtn = Btn("LicensesBtn", row.transform, null).gameObject;
            Add<LMP_productlicenses.productlicenses>(item.licensesBtn).ProductButton = row;
        });

        /// <summary>
        /// The same three buttons as the product row, linked back through UserPrefab. No
        /// MenuOptions is set on this row.
        /// </summary>
        internal static GameObject UserRowPrefab() => Prefab("LMP/UserRow", "UserRow", "UserListItem", row =>
        {
            var item = Add<SelbeNex.userprefab>(row);
            item.userIDText = Label("Id", row.transform, "");
            item.userName = Label("Username", row.transform, "");
            item.userActive = Label("Active", row.transform, "");
            item.editBtn = Btn("EditBtn", row.transform, null).gameObject;
            Add<TortaNor.UserEditBtn>(item.editBtn).UserPrefab = row;
            item.removeBtn = Btn("RemoveBtn", row.transform, null).gameObject;
            Add<LorviTia.UserRemoveBtn>(item.removeBtn).UserPrefab = row;
            item.licensesBtn = Btn("LicensesBtn", row.transform, null).gameObject;
            Add<RenroDex.UserLicenseBtn>(item.licensesBtn).UserPrefab = row;
        });

        /// <summary>
        /// Keeps menu as MenuOptions, like the product row; its third button is the permissions
        /// editor's.
        /// </summary>
        internal static GameObject GroupRowPrefab(GameObject menu) => Prefab("LMP/UserGroupRow", "UserGroupRow", "UsergroupsItem", row =>
        {
            var item = Add<VelteRel.Usergroupprefab>(row);
            item.roleidtext = Label("Id", row.transform, "");
            item.role_name = Label("Name", row.transform, "");
            item.MenuOptions = menu;
            item.editBtn = Btn("EditBtn", row.transform, null).gameObject;
            Add<DalroRio.UserGroupEditBtn>(item.editBtn).UserGroupPrefab = row;
            item.removeBtn = Btn("RemoveBtn", row.transform, null).gameObject;
            Add<BeldaTec.UserGroupRemoveBtn>(item.removeBtn).UserGroupPrefab = row;
            item.permissionsBtn = Btn("PermissionsBtn", row.transform, null).gameObject;
            Add<CaldaLia.UserGrouppermissionsEditBtn>(item.permissionsBtn).UserGroupPrefab = row;
        });

        /// <summary>
        /// The SingleUser and MultiUser labels get fixed text and are passed as GameObjects. The
        /// four buttons are not stored on the row component; each is only linked back to the row
        /// through LicensePrefab.
        /// </summary>
        internal static GameObject LicenseRowPrefab() => Prefab("LMP/LicenseRow", "LicenseRow", "LicenseItem", row =>
        {
            var item = Add<LMP_LicenseItemUI.LicenseItemUI>(row);
            item.LicenseIDText = Label("Id", row.transform, "");
            item.ProdID = Label("Product", row.transform, "");
            item.UserID = Label("Username", row.transform, "");
            item.NotMultiUser = Label("SingleUser", row.transform, "Single user").gameObject;
            item.IsMultiUser = Label("MultiUser", row.transform, "Multi-user").gameObject;
            Add<LMP_LicenseEditBtn.LicenseEditBtn>(Btn("EditBtn", row.transform, null).gameObject).LicensePrefab = row;
            Add<LMP_LicenseEmailBtn.LicenseEmailBtn>(Btn("EmailBtn", row.transform, null).gameObject).LicensePrefab = row;
            Add<LMP_LicenseRemoveBtn.LicenseRemoveBtn>(Btn("RemoveBtn", row.transform, null).gameObject).LicensePrefab = row;
            Add<LMP_MultiUserListBtn.MultiUserListBtn>(Btn("MultiUsersBtn", row.transform, null).gameObject).LicensePrefab = row;
        });

        /// <summary>
        /// Edit and remove are stored on MultiUserPrefab, while the e-mail button is only linked
        /// back to the row.
        /// </summary>
        internal static GameObject MultiUserRowPrefab() => Prefab("LMP/MultiUserRow", "MultiUserRow", "MultiUserListItem", row =>
        {
            var item = Add<LMP_MultiUserPrefab.MultiUserPrefab>(row);
            item.userName = Label("Username", row.transform, "");
            item.LicenseText = Label("License", row.transform, "");
            item.userActive = Label("Active", row.transform, "");
            item.editBtn = Btn("EditBtn", row.transform, null).gameObject;
            Add<LMP_MultiUserEditBtn.MultiUserEditBtn>(item.editBtn).UserPrefab = row;
            item.removeBtn = Btn("RemoveBtn", row.transform, null).gameObject;
            Add<LMP_MultiUserRemoveBtn.MultiUserRemoveBtn>(item.removeBtn).UserPrefab = row;
            Add<LMP_LicenseMultiEmailBtn.LicenseMultiEmailBtn>(Btn("EmailBtn", row.transform, null).gameObject).LicensePrefab = row;
        });

        // ---- uGUI controls as the inspector would hold them ----

        /// <summary>Adds a project component with its serialized fields as Unity gives them: strings "", arrays and lists empty.</summary>
        internal static T Add<T>(GameObject go) where T : Component
        {
            // AddComponent runs first, so values already set by field initializers are in place;
            // the loop fills only fields that are still null.
            T c = go.AddComponent<T>();
            // Only public instance fields are visited; non-public fields are left as they are.
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(c) != null) continue;
                // A null string field becomes "", a null int[] becomes new int[0] and a null
                // List<string> becomes an empty List<string>. Any other null reference, such as a
                // GameObject field, stays null for the caller to assign.
                if (f.FieldType == typeof(string)) f.SetValue(c, "");
                else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
            return c;
        }

        /// <summary>
        /// Adds no component: a panel is a named object whose children are its controls.
        /// </summary>
        internal static GameObject Panel(string name, Transform parent, string tag = null) => Go(name, parent, tag);

        internal static Text Label(string name, Transform parent, string text)
        {
            var t = Go(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        internal static Button Btn(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            var b = Go(name, parent).AddComponent<Button>();
            // Row-prefab buttons pass null, so no listener is added and the scripts attached to
            // them supply the behaviour.
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        internal static InputField Field(string name, Transform parent, string text = "")
        {
            var f = Go(name, parent).AddComponent<InputField>();
            // Defaults to empty text. Forms pass starting values such as 1.99 or 10.
            f.text = text;
            return f;
        }

        internal static Toggle Tog(string name, Transform parent, bool on)
        {
            var t = Go(name, parent).AddComponent<Toggle>();
            t.isOn = on;
            return t;
        }

        internal static Dropdown Drop(string name, Transform parent, params string[] options)
        {
            var d = Go(name, parent).AddComponent<Dropdown>();
            // AddOptions appends to whatever the Dropdown already holds. With no names passed the
            // list stays empty, as for the product and user pickers.
            d.AddOptions(new List<string>(options));
            return d;
        }
    }
}
