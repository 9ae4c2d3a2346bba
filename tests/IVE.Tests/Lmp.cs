/*
 * UI tests that drive two scenes through their on-screen controls and check the outcome both on
 * screen and on the site behind them. The `lmp` tests click, type and choose by control name, wait
 * a number of frames, and compare the text dump from `Shown` or `Column`. They check the site's
 * stored records with `Ask`, which posts form requests to `Scenes.Site.BaseUrl`. `Ask` also seeds
 * records before a test opens a list and removes them while a panel is open. The `LicenceGate`
 * tests reuse the same `Click`, `Type` and `Shown` helpers and check `PlayerPrefs`, the loaded
 * scenes and the console for what a refused validation leaves behind.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using IveStart;
using LMP_Settings;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace IVE.Tests
{
    /// <summary>The licence-management panel (`lmp`) against the site's stand-in, driven through its uGUI controls.</summary>
    public class Lmp : StageTest
    {
        /// <summary>
        /// One client is shared by every `Ask` call in every test, so no connection is opened per
        /// request.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        // ---- products ----

        [Fact]
        public void AProductAddedInTheFormIsListed()
        {
            // The product is added through the form rather than by `Ask`, so this test covers the
            // save path and the list together.
            Start("lmp", 5);
            AddProduct("Studio");
            // The list request goes out on the click, and `Wait` gives the response the frames it
            // needs to be built into rows before the dump is read.
            Click("MenuProducts"); Click("ProductListBtn"); Wait();
            Assert.Contains("Product: Text \"Studio\"", Shown());
            // The screen alone could show a row built locally, so the site's own product records
            // are read back as well.
            Assert.Contains("\"product\":\"Studio\"", Ask("products.php", "allprods"));
        }

        /// <summary>
        /// The product is seeded through the site, so the row the edit button opens is built from a
        /// server record and not from the form.
        /// </summary>
        [Fact]
        public void AProductIsEditedFromItsRow()
        {
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"), ("prodactive", "1"));
            Click("MenuProducts"); Click("ProductListBtn"); Wait();
            // With only one product seeded, the unsuffixed `EditBtn` is that product's row.
            Click("EditBtn"); Wait();
            Assert.Contains("ProductName: InputField \"Studio\"", Shown());
            Type("ProductName", "Studio Pro");
            // The frames after `UpdateBtn` let the request finish before the site is asked for the
            // stored name.
            Click("UpdateBtn"); Runtime.Frames(130);
            Assert.Contains("\"product\":\"Studio Pro\"", Ask("products.php", "allprods"));
        }

        /// <summary>
        /// Two products are seeded so that removal is done from a row other than the first.
        /// </summary>
        [Fact]
        public void AProductIsRemovedFromItsRow()
        {
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("products.php", "saveproduct", ("prodname", "Viewer"));
            Click("MenuProducts"); Click("ProductListBtn"); Wait();
            // The confirmation naming the second product saved shows which row `RemoveBtn#2`
            // belongs to.
            Click("RemoveBtn#2"); Wait();
            Assert.Contains("ProductTitle: Text \"Viewer\"", Shown());
            Click("ConfirmRemoveBtn"); Runtime.Frames(130);
            // Only the second product must be gone from the site; the first is not checked and is
            // left in place.
            Assert.DoesNotContain("Viewer", Ask("products.php", "allprods"));
        }

        // ---- users ----

        [Fact]
        public void AUserAddedInTheFormIsListedOnEveryVisit()
        {
            // One user is created on the site first, so the list already has a row before the form
            // adds another.
            Start("lmp", 5);
            Ask("users.php", "adduser", ("UserName", "alice"));
            Click("MenuUsers"); Click("UserListBtn"); Wait();
            // `Column` returns the visible `Username` texts top to bottom, so comparing the whole
            // sequence also checks the row order and that no row is repeated.
            Assert.Equal(new[] { "alice" }, Column("Username"));
            // Going home and back through the menu each time checks that every visit rebuilds the
            // list from the site rather than reusing the first one.
            Click("HomeBtn"); Click("MenuUsers"); Click("UserAddBtn");
            Type("UserName", "bob"); Type("EmailAddress", "bob@example.org"); Type("Password", "secret1");
            Click("SaveBtn"); Runtime.Frames(130);
            Click("MenuUsers"); Click("UserListBtn"); Wait();
            Assert.Equal(new[] { "alice", "bob" }, Column("Username"));
            // A second save with a username that already exists must be refused, and the panel
            // must report the server's error instead of its success text.
            Click("HomeBtn"); Click("MenuUsers"); Click("UserAddBtn");
            Type("UserName", "bob");
            Click("SaveBtn"); Wait();
            Assert.DoesNotContain("User Saved complete!", Shown());
            Assert.Contains("There was an error sending your request!", Shown());
        }

        /// <summary>
        /// The seeded user sets an e-mail address and the active flag, so the edit form has a value
        /// to load and change.
        /// </summary>
        [Fact]
        public void AUserIsEditedFromItsRow()
        {
            Start("lmp", 5);
            Ask("users.php", "adduser", ("UserName", "bob"), ("EmailAddress", "bob@example.org"), ("Password", "pw"), ("UserActive", "1"));
            Click("MenuUsers"); Click("UserListBtn"); Wait();
            Click("EditBtn"); Wait();
            Assert.Contains("EmailAddress: InputField \"bob@example.org\"", Shown());
            Type("EmailAddress", "robert@example.org");
            Click("UpdateBtn"); Runtime.Frames(130);
            // The new address is read from the site's `all` records, not from the form, so the
            // update request itself is checked.
            Assert.Contains("\"email\":\"robert@example.org\"", Ask("users.php", "all"));
        }

        /// <summary>
        /// The user is seeded without an e-mail address or password, so only the username carries
        /// through to the confirmation.
        /// </summary>
        [Fact]
        public void AUserIsRemovedFromItsRow()
        {
            Start("lmp", 5);
            Ask("users.php", "adduser", ("UserName", "bob"));
            Click("MenuUsers"); Click("UserListBtn"); Wait();
            Click("RemoveBtn"); Wait();
            Assert.Contains("Username: Text \"bob\"", Shown());
            Click("ConfirmRemoveBtn"); Runtime.Frames(130);
            // With the only user removed, the site's list must come back as an empty record set.
            Assert.Equal("{\"records\":[]}", Ask("users.php", "all"));
        }

        /// <summary>
        /// Each case removes the record on the site after the list is drawn, so the row's button
        /// asks for a record the server no longer has.
        /// </summary>
        [Fact]
        public void ARecordGoneFromTheSiteShowsTheServerErrorInsteadOfThrowing()
        {
            Start("lmp", 5);
            Ask("users.php", "adduser", ("UserName", "bob"));
            Click("MenuUsers"); Click("UserListBtn"); Wait();
            // The user is removed directly on the site, which leaves the panel's list showing a
            // row for it.
            Ask("users.php", "removeuser", ("uid", "1"));
            Click("EditBtn"); Wait();
            Assert.Contains("There was an error sending your request!", Shown());

            // Group lists start with built-in groups, and the rows used here are removed on the
            // site one at a time after the list is drawn.
            Click("HomeBtn"); Click("MenuUserGroups"); Click("UserGroupListBtn"); Wait();
            Ask("usergroups.php", "removegroup", ("pid", "2"));
            // Editing the removed second group must show the server error.
            Click("EditBtn#2"); Wait();
            Assert.Contains("There was an error sending your request!", Shown());
            // The list is opened again before the first group is removed, and removing that row
            // then hits the server error too.
            Click("HomeBtn"); Click("MenuUserGroups"); Click("UserGroupListBtn"); Wait();
            Ask("usergroups.php", "removegroup", ("pid", "1"));
            Click("RemoveBtn"); Wait();
            Assert.Contains("There was an error sending your request!", Shown());
        }

        // ---- user groups ----

        [Fact]
        public void AGroupAddedInTheFormIsListed()
        {
            // The group is created only through the form; the result is checked on the rebuilt
            // list.
            Start("lmp", 5);
            Click("MenuUserGroups"); Click("UserGroupAddBtn");
            Type("UserGroupName", "Resellers");
            Click("SaveBtn"); Runtime.Frames(130);
            Click("MenuUserGroups"); Click("UserGroupListBtn"); Wait();
            Assert.Contains("Name: Text \"Resellers\"", Shown());
        }

        [Fact]
        public void AGroupIsRenamedFromItsRow()
        {
            // No group is seeded: the site's starting groups include "Registered" as the second
            // row, and that row is renamed.
            Start("lmp", 5);
            Click("MenuUserGroups"); Click("UserGroupListBtn"); Wait();
            Click("EditBtn#2"); Wait();
            Assert.Contains("UserGroupName: InputField \"Registered\"", Shown());
            Type("UserGroupName", "Members");
            Click("UpdateBtn"); Runtime.Frames(130);
            // The site reports group names under `role_name`, so the rename is checked there.
            Assert.Contains("\"role_name\":\"Members\"", Ask("usergroups.php", "all"));
        }

        [Fact]
        public void AGroupIsRemovedFromItsRow()
        {
            // Removing the second starting group must leave no record of that name on the site.
            Start("lmp", 5);
            Click("MenuUserGroups"); Click("UserGroupListBtn"); Wait();
            Click("RemoveBtn#2"); Wait();
            Assert.Contains("UserGroupTitle: Text \"Registered\"", Shown());
            Click("ConfirmRemoveBtn"); Runtime.Frames(130);
            Assert.DoesNotContain("Registered", Ask("usergroups.php", "all"));
        }

        [Fact]
        public void AGroupsPermissionsAreShownAndSaved()
        {
            // Permissions are opened for the second group, and the panel titles the page with that
            // group's name.
            Start("lmp", 5);
            Click("MenuUserGroups"); Click("UserGroupListBtn"); Wait();
            Click("PermissionsBtn#2"); Wait();
            string shown = Shown();
            Assert.Contains("PageTitle: Text \"Edit (Registered) Permissions\"", shown);
            Assert.Contains("Title: Text \"Licenses\"", shown);
            // Switching on the fourth `Allowed` toggle must save exactly one granted permission
            // for group 2, the "View users" one.
            Choose("Allowed#4", "on");
            Click("SavePermissionsBtn"); Runtime.Frames(130);
            string saved = Ask("usergroups.php", "editpermissions", ("id", "2"));
            // `Assert.Single` on the matches makes sure no other permission was granted by the
            // save.
            Assert.Single(Regex.Matches(saved, "\"haspermissions\":1"));
            Assert.Contains("\"haspermissions\":1,\"perm_desc\":\"View users\"", saved);
        }

        /// <summary>
        /// The group is removed on the site while its permissions page is open, so the save is
        /// refused by the server.
        /// </summary>
        [Fact]
        public void PermissionsThatTheSiteRefusesAreReportedAndTheUserStays()
        {
            Start("lmp", 5);
            Click("MenuUserGroups"); Click("UserGroupListBtn"); Wait();
            Click("PermissionsBtn#2"); Wait();
            Ask("usergroups.php", "removegroup", ("pid", "2"));
            Click("SavePermissionsBtn"); Runtime.Frames(130);
            // The page stays open and shows the server's error instead of moving on.
            Assert.Contains("There was an error sending your request!", Shown());
        }

        [Fact]
        public void ThePermissionsPanelIsBuiltForAGroupWithASingleHeading()
        {
            Start("lmp", 5);
            // Here the panel is driven directly, not through its buttons: `PermissionsList` is
            // called first and the permission JSON is set afterwards.
            var menu = LMP_MainMenu.MainMenu.Instance;
            menu.PermissionsList();
            // The JSON holds one group with a single heading and a single granted permission, so
            // the page must build from this smallest shape.
            Default_Settings.Instance.ArrayUsergroupPermissions = "{\"records\":[{\"role_id\":3,\"role_name\":\"Guests\",\"permissiontitles\":{\"titles\":[{\"id\":1,\"permission_title\":\"Products\",\"perams\":{\"perams\":[{\"id\":7,\"haspermissions\":1,\"perm_desc\":\"View products\"}]}}]}}]}";
            // The panel only reads the assigned JSON on later frames, so the dump is taken after
            // `Wait`.
            Wait();
            string shown = Shown();
            Assert.Contains("Edit (Guests) Permissions", shown);
            // The one granted permission must show as a checked toggle.
            Assert.Contains("Allowed: Toggle [x]", shown);
        }

        // ---- settings ----

        [Fact]
        public void TheSettingsLoadIntoTheFormAndSaveToTheSite()
        {
            // Opening the settings loads them from the site; the dropdown shows the default group
            // ("Registered") and the site name field shows the stored name.
            Start("lmp", 5);
            Click("MenuSettings"); Wait();
            string shown = Shown();
            Assert.Contains("usergroupDropdown: Dropdown \"Registered\"", shown);
            Assert.Contains("sitename: InputField \"Licence site\"", shown);
            Type("sitename", "Brilenor Licences");
            // Choosing "Administrators" must save `default_group` as 1, which ties that name to
            // group id 1 on the site.
            Choose("usergroupDropdown", "Administrators");
            Click("SaveSettingsBtn"); Runtime.Frames(130);
            string saved = Ask("settings.php", "loadsettings");
            Assert.Contains("\"sitename\":\"Brilenor Licences\"", saved);
            Assert.Contains("\"default_group\":1", saved);
            // After the save the main menu is shown again, which the dump checks through
            // `MenuSettings`.
            Assert.Contains("MenuSettings", Shown());
        }

        [Fact]
        public void SavingTheSettingsKeepsTheDefaultGroupWhenTheDropdownWasNeverChanged()
        {
            // The scene is built by hand instead of through `Start`, so the default group can be
            // removed on the site before any frames run and fill the dropdown.
            Stage.Open(NewFolder());
            Assert.True(Scenes.Build("lmp"));
            Ask("usergroups.php", "removegroup", ("pid", "2"));  // the default group is not in the dropdown
            Runtime.Frames(5);
            Click("MenuSettings"); Wait();
            Type("sitename", "Renamed");
            // The dropdown is never touched, so the save must send the stored default group id and
            // not whatever the dropdown happens to hold.
            Click("SaveSettingsBtn"); Runtime.Frames(130);
            string saved = Ask("settings.php", "loadsettings");
            Assert.Contains("\"sitename\":\"Renamed\"", saved);
            // The default group id 2 must survive even though that group no longer exists on the
            // site.
            Assert.Contains("\"default_group\":2", saved);
        }

        // ---- licences ----

        [Fact]
        public void KeysAreGeneratedInBulkForAProduct()
        {
            Start("lmp", 5);
            // Two products share the name "Studio", and the dropdown tells them apart by showing
            // the second as "Studio (2)".
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Click("MenuLicenses"); Click("LicenseGenerateBtn"); Wait();
            Assert.Contains("[Select Product | Studio | Studio (2)]", Shown());
            // Choosing "Studio" picks the first of the two products.
            Choose("Product", "Studio");
            // Three keys of four segments with five characters each; the preview text updates as
            // the fields are typed.
            Type("LicenseCount", "3"); Type("Segments", "4"); Type("SegmentChars", "5");
            Assert.Contains("ServerMessage: Text \"XXXXX-XXXXX-XXXXX-XXXXX\"", Shown());
            // Fewer frames are run here than after other saves, and the success text must already
            // show at that point.
            Click("GenerateBtn"); Runtime.Frames(60);
            Assert.Contains("Licenses Added complete!", Shown());
            // Every key stored on the site is pulled out of its `license` field.
            var keys = Regex.Matches(Ask("licenses.php", "all"), "\"license\":\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
            // Three distinct keys also proves no duplicate was generated.
            Assert.Equal(3, keys.Distinct().Count());
            // Each key must be four dash-separated groups of five characters, drawn from capitals
            // and digits without I, O, 0 and 1.
            Assert.All(keys, k => Assert.Matches("^[A-HJ-NP-Z2-9]{5}(-[A-HJ-NP-Z2-9]{5}){3}$", k));
        }

        [Fact]
        public void ASecondBatchOfKeysTakesTheProductChosenAgainAndCompletesAfterARefusedOne()
        {
            // The first batch is saved for "Studio" (prodID 1), and then the form is opened again.
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("products.php", "saveproduct", ("prodname", "Viewer"));
            Click("MenuLicenses"); Click("LicenseGenerateBtn"); Wait();
            Choose("Product", "Studio");
            Type("LicenseCount", "1"); Type("Segments", "2"); Type("SegmentChars", "4");
            Click("GenerateBtn"); Runtime.Frames(130);
            Click("MenuLicenses"); Click("LicenseGenerateBtn"); Wait();
            // The reopened form must reset to "Select Product" rather than keep the earlier
            // choice.
            Assert.Contains("Product: Dropdown \"Select Product\"", Shown());
            Type("LicenseCount", "2"); Type("Segments", "2"); Type("SegmentChars", "4");
            // Generating with no product chosen must be refused with the server error text.
            Click("GenerateBtn"); Runtime.Frames(40);
            Assert.Contains("Server error check server logs!", Shown());
            // Choosing a product on the same form and generating again must then succeed.
            Choose("Product", "Viewer");
            Click("GenerateBtn"); Runtime.Frames(40);
            Assert.Contains("Licenses Added complete!", Shown());
            string all = Ask("licenses.php", "all");
            // The trailing comma in each pattern stops "1" from also matching longer ids; product
            // 1 must keep its one key and product 2 must get the two new ones.
            Assert.Single(Regex.Matches(all, "\"prodID\":1,"));
            Assert.Equal(2, Regex.Matches(all, "\"prodID\":2,").Count);
        }

        [Fact]
        public void WithOneRecordAPageTheKeyFormListsEveryProductAndAnUnchangedUpdateKeepsTheOwner()
        {
            // Paging is set to one record, with two products, two users and one licence owned by
            // the second user.
            StartWith("""
                {"settings": {"uploadsperpage": 1}, "products": [{"product": "Studio"}, {"product": "Viewer"}],
                 "users": [{"username": "alice"}, {"username": "bob"}], "licenses": [{"prodID": 1, "uid": 2, "license": "AAAA-BBBB"}]}
                """);
            Click("MenuLicenses"); Click("LicenseGenerateBtn"); Wait();
            // The key form must list both products even though lists are paged one record at a
            // time.
            Assert.Contains("[Select Product | Studio | Viewer]", Shown());
            Click("HomeBtn"); Click("MenuLicenses"); Click("LicenseListBtn"); Wait();
            Click("EditBtn"); Wait();
            Assert.Contains("Username: Text \"bob\"", Shown());
            // The licence is updated without changing anything, and the site must still have it
            // owned by uid 2.
            Click("UpdateLicenseBtn"); Runtime.Frames(130);
            Assert.Contains("\"uid\":2,\"username\":\"bob\"", Ask("licenses.php", "all"));
        }

        [Fact]
        public void TheLicenceListsShowAllByProductAndByUserInPages()
        {
            Start("lmp", 5);
            // With two records a page, the three licences split over two pages.
            Ask("settings.php", "savesettings", ("uploadsperpage", "2"));
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("products.php", "saveproduct", ("prodname", "Viewer"));
            Ask("users.php", "adduser", ("UserName", "alice"));
            // Licences 1 and 2 belong to product 1 and licence 3 to product 2.
            foreach (var (product, key) in new[] { ("1", "AAAA"), ("1", "BBBB"), ("2", "CCCC") }) Ask("licenses.php", "addlicensekey", ("productID", product), ("licensekey", key));
            // Only licence 3 is assigned to the one user.
            Ask("licenses.php", "updatelicense", ("lID", "3"), ("usertID", "1"), ("LicenseActive", "1"));
            Click("MenuLicenses"); Click("LicenseListBtn"); Wait();
            Assert.Equal(new[] { "1", "2" }, Column("Id"));
            // One page button is shown for each page, labelled 1 and 2.
            Assert.Equal(new[] { "1", "2" }, Column("PageText"));
            // The second clone of the page button opens page 2, which holds only licence 3.
            Click("PageBtn(Clone)#2"); Wait();
            Assert.Equal(new[] { "3" }, Column("Id"));
            Click("HomeBtn"); Click("MenuProducts"); Click("ProductListBtn"); Wait();
            // The second product's licences button must list only that product's licence.
            Click("LicensesBtn#2"); Wait();
            Assert.Equal(new[] { "Viewer" }, Column("Product"));
            Click("HomeBtn"); Click("MenuUsers"); Click("UserListBtn"); Wait();
            // The single user's licences button lists the licence assigned to that user.
            Click("LicensesBtn"); Wait();
            Assert.Equal(new[] { "alice" }, Column("Username"));
        }

        [Fact]
        public void AFreeKeyIsAssignedToAUser()
        {
            // One product, one user and one unassigned key are seeded, so the random pick can only
            // return that key.
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("users.php", "adduser", ("UserName", "alice"));
            Ask("licenses.php", "addlicensekey", ("productID", "1"), ("licensekey", "AAAA-BBBB"));
            Click("MenuLicenses"); Click("LicenseAssignBtn"); Wait();
            // Two frames are allowed after both dropdowns are set, before the random key is
            // requested.
            Choose("Product", "Studio"); Choose("User", "alice"); Wait(2);
            Click("RandomLicenseBtn"); Wait();
            // The picked key fills a read-only field, so it cannot be typed over.
            Assert.Contains("LicenseKey: InputField \"AAAA-BBBB\" (read-only)", Shown());
            // The subscription type only becomes usable after the subscription toggle is on and a
            // frame has run.
            Choose("LicenseSubscription", "on"); Wait(1);
            Choose("SubType", "Yearly");
            Click("SaveLicenseBtn"); Runtime.Frames(130);
            string saved = Ask("licenses.php", "all");
            // The saved record must have the key assigned to uid 1.
            Assert.Contains("\"uid\":1,\"username\":\"alice\",\"license\":\"AAAA-BBBB\"", saved);
            // `Date` parses the whole-number value stored after the named field in the site's
            // response.
            int Date(string name) => int.Parse(Regex.Match(saved, "\"" + name + "\":(\\d+)").Groups[1].Value);
            // A yearly subscription spans 365 days of 86400 seconds, and five seconds either way
            // covers the time taken by the save.
            Assert.InRange(Date("endDate") - Date("startDate"), 365 * 86400 - 5, 365 * 86400 + 5);
        }

        [Fact]
        public void ALicenceIsEditedKeepingItsOwner()
        {
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("users.php", "adduser", ("UserName", "alice"));
            Ask("licenses.php", "addlicensekey", ("productID", "1"), ("licensekey", "AAAA-BBBB"));
            // The key is assigned to the user before the list opens, so the edit form starts with
            // that owner chosen.
            Ask("licenses.php", "updatelicense", ("lID", "1"), ("usertID", "1"), ("LicenseActive", "1"));
            Click("MenuLicenses"); Click("LicenseListBtn"); Wait();
            Click("EditBtn"); Wait();
            Assert.Contains("User: Dropdown \"alice\"", Shown());
            // The `MaxUsers` field is typed only after the multi-user toggle is on and a frame has
            // run.
            Choose("LicenseMultiUser", "on"); Wait(1);
            Type("MaxUsers", "3");
            Click("UpdateLicenseBtn"); Runtime.Frames(130);
            // The owner must stay the same after an update that never touches the user dropdown.
            Assert.Contains("\"uid\":1,\"username\":\"alice\"", Ask("licenses.php", "all"));
            // The multi-user flag and its limit of 3 must both be stored.
            Assert.Contains("\"isMultiUser\":1,\"MaxMultiUser\":3", Ask("licenses.php", "all"));
        }

        [Fact]
        public void ALicenceIsRemovedFromItsRow()
        {
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("licenses.php", "addlicensekey", ("productID", "1"), ("licensekey", "AAAA-BBBB"));
            Click("MenuLicenses"); Click("LicenseListBtn"); Wait();
            Click("RemoveBtn"); Wait();
            Assert.Contains("LicenseKey: Text \"AAAA-BBBB\"", Shown());
            Click("ConfirmRemoveBtn"); Runtime.Frames(130);
            // With its only licence removed, the site must return an empty record set.
            Assert.Equal("{\"records\":[]}", Ask("licenses.php", "all"));
        }

        [Fact]
        public void ALicenceRemovedWhileTheSiteIsDownIsNotReportedRemoved()
        {
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            Ask("licenses.php", "addlicensekey", ("productID", "1"), ("licensekey", "AAAA-BBBB"));
            Click("MenuLicenses"); Click("LicenseListBtn"); Wait();
            Click("RemoveBtn"); Wait();
            // The site is shut down after the confirmation opens, so the remove request cannot be
            // answered.
            Scenes.Site.Dispose();
            Click("ConfirmRemoveBtn"); Wait();
            // Only the success text is ruled out; what the panel shows instead is left open.
            Assert.DoesNotContain("License Removed complete!", Shown());
        }

        [Fact]
        public void ALicenceIsEmailedToItsHolder()
        {
            Start("lmp", 5);
            Ask("products.php", "saveproduct", ("prodname", "Studio"));
            // The user is created with an e-mail address so the licence has somewhere to be sent.
            Ask("users.php", "adduser", ("UserName", "alice"), ("EmailAddress", "alice@example.org"));
            Ask("licenses.php", "addlicensekey", ("productID", "1"), ("licensekey", "AAAA-BBBB"));
            Ask("licenses.php", "updatelicense", ("lID", "1"), ("usertID", "1"));
            Click("MenuLicenses"); Click("LicenseListBtn"); Wait();
            Click("EmailBtn"); Wait();
            Assert.Contains("E-mail sent.", Shown());
            // The site writes each mail to the `outbox` folder in the working directory; `Single`
            // fails if there is not exactly one file.
            string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(Stage.WorkDir, "outbox")).Single());
            Assert.Contains("To: alice@example.org", mail);
            Assert.Contains("License: AAAA-BBBB", mail);
        }

        // ---- multi-users of a licence ----

        /// <summary>The panel adds no multi-user login: they come with the site's starting records.</summary>
        static void MultiUserLicence()
        {
            // Both logins are linked to the licence by its key string, and the licence is flagged
            // multi-user.
            StartWith("""
                {"products": [{"id": 1, "product": "Studio"}], "licenses": [{"id": 1, "prodID": 1, "license": "AAAA-BBBB", "isMultiUser": 1}],
                 "multiusers": [{"username": "desk1", "password": "pw1", "active": 1, "license": "AAAA-BBBB"},
                                {"username": "desk2", "password": "pw2", "active": 1, "license": "AAAA-BBBB"}]}
                """);
            Click("MenuLicenses"); Click("LicenseListBtn"); Wait();
            Click("MultiUsersBtn"); Wait();
        }

        [Fact]
        public void TheMultiUsersOfALicenceAreListed()
        {
            MultiUserLicence();
            // The rows keep the order the logins were seeded in, and each shows the licence key.
            Assert.Equal(new[] { "desk1", "desk2" }, Column("Username"));
            Assert.Equal(new[] { "AAAA-BBBB", "AAAA-BBBB" }, Column("License"));
        }

        [Fact]
        public void AMultiUserIsEdited()
        {
            MultiUserLicence();
            // The second login is edited, and the change is read back through the licence's id 1.
            Click("EditBtn#2"); Wait();
            Assert.Contains("UserName: InputField \"desk2\"", Shown());
            Type("UserName", "laptop");
            Click("UpdateBtn"); Runtime.Frames(130);
            Assert.Contains("\"username\":\"laptop\"", Ask("multiusers.php", "all", ("id", "1")));
        }

        [Fact]
        public void AMultiUserIsRemoved()
        {
            MultiUserLicence();
            // The unsuffixed button removes the first login, and afterwards that name must be gone
            // from the licence's list.
            Click("RemoveBtn"); Wait();
            Assert.Contains("Username: Text \"desk1\"", Shown());
            Click("ConfirmRemoveBtn"); Runtime.Frames(130);
            Assert.DoesNotContain("desk1", Ask("multiusers.php", "all", ("id", "1")));
        }

        [Fact]
        public void AMultiUserLoginIsEmailed()
        {
            MultiUserLicence();
            // The e-mail dialog shows the login's name under the label `Usersname`, which the
            // assertion matches as the panel spells it.
            Click("EmailBtn#2"); Wait(1);
            Assert.Contains("Usersname: Text \"desk2\"", Shown());
            Type("UsersEmailAddress", "desk2@example.org");
            Click("SendEmailBtn"); Wait();
            // After sending, the dialog is closed, which is checked by its send button no longer
            // being in the dump.
            Assert.DoesNotContain("SendEmailBtn", Shown());
            // The login mail must go to the address typed in the dialog and name the login.
            string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(Stage.WorkDir, "outbox")).Single());
            Assert.Contains("To: desk2@example.org", mail);
            Assert.Contains("Username: desk2", mail);
        }

        // ---- the menu ----

        [Fact]
        public void TheTooltipShowsForThreeSeconds()
        {
            Start("lmp", 5);
            Click("MenuHelp");
            // Only the start of the help text is matched.
            Assert.Contains("ToolTipText: Text \"Products, licences", Shown());
            // After 95 frames the tooltip must be gone from the screen.
            Runtime.Frames(95);
            Assert.DoesNotContain("ToolTipText", Shown());
        }

        [Fact]
        public void HomeLeavesAPanelAndTheMenuOpensItAgain()
        {
            Start("lmp", 5);
            // Opening a panel hides the main menu.
            Click("MenuProducts"); Click("ProductAddBtn");
            Assert.DoesNotContain("MenuProducts", Shown());
            Click("ReturnHomeBtn");
            Assert.Contains("MenuProducts", Shown());
            // Going home must show the menu again and close the product form.
            Assert.DoesNotContain("ProductName", Shown());
            Click("MenuProducts"); Click("ProductAddBtn");
            // Opening the form a second time must work the same as the first.
            Assert.Contains("PageTitle: Text \"Add New Product\"", Shown());
        }

        // ---- helpers ----

        /// <summary>Opens the panel on a site that starts with RECORDS (the working folder's lmp-site.json).</summary>
        static void StartWith(string records) => Start("lmp", 5, dir => File.WriteAllText(Path.Combine(dir, "lmp-site.json"), records));

        /// <summary>
        /// Adds a product through the form and checks the success text before waiting for the save
        /// to finish.
        /// </summary>
        static void AddProduct(string name)
        {
            Click("MenuProducts"); Click("ProductAddBtn");
            Type("ProductName", name);
            Click("SaveBtn");
            // The success text is already shown right after the click, before the frames that let
            // the request complete.
            Assert.Contains("Product Saved complete!", Shown());
            Runtime.Frames(130);
        }

        /// <summary>Runs frames enough for a request to the stand-in to come back and its rows to be built.</summary>
        static void Wait(int frames = 5) => Runtime.Frames(frames);

        /// <summary>
        /// Any UI system that finds a control of that name takes the click; the assertion fails
        /// when none does, and one frame then runs so the handler's effects show up.
        /// </summary>
        internal static void Click(string name) { Assert.True(UISystems.All.Any(u => u.Click(name)), "click " + name); Runtime.Frame(); }
        internal static void Type(string name, string text) { Assert.True(UISystems.All.Any(u => u.Type(name, text)), "type " + name); Runtime.Frame(); }
        static void Choose(string name, string value) { Assert.True(UISystems.All.Any(u => u.Choose(name, value)), "choose " + name); Runtime.Frame(); }

        /// <summary>
        /// Concatenates each UI system's dump of what it shows, so one string covers every UI in
        /// the scene.
        /// </summary>
        internal static string Shown()
        {
            var w = new StringWriter();
            foreach (IUISystem ui in UISystems.All) ui.Show(w);
            return w.ToString();
        }

        /// <summary>The texts of the visible uGUI Texts named NAME, top to bottom.</summary>
        static List<string> Column(string name) =>
            Regex.Matches(Shown(), "^\\s*" + Regex.Escape(name) + ": Text \"([^\"]*)\"", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();

        /// <summary>Posts to the site's stand-in with the panel's admin key, as the panel does.</summary>
        static string Ask(string page, string option, params (string name, string value)[] fields)
        {
            // The admin key is read from the panel's own settings, so requests carry the same key
            // the panel sends.
            var form = new Dictionary<string, string> { ["option"] = option, ["admin_api_key"] = Default_Settings.Instance.hiddenKey };
            // Fields are written into the form after `option` and the key, so a field with either
            // name replaces it.
            foreach (var (name, value) in fields) form[name] = value;
            // The request is blocked on with `.Result`, so by the next statement the site has
            // already handled it.
            return http.PostAsync(Scenes.Site.BaseUrl + page, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>The licence gate (`licence`): the site's stand-in refuses every licence, so the player never loads.</summary>
    public class LicenceGate : StageTest
    {
        [Fact]
        public void TheFormAsksForTheLicence()
        {
            // The licence scene is started and run before the form is dumped.
            Start("licence", 3);
            string shown = Lmp.Shown();
            // On first show the form asks for a licence, and the retry button is not there yet.
            Assert.Contains("TextField #license_field", shown);
            Assert.Contains("Button #validate_btn: Validate", shown);
            Assert.DoesNotContain("retry_btn", shown);
        }

        [Fact]
        public void AValidateThatTheSiteRefusesShowsTheErrorView()
        {
            Start("licence", 3);
            // All three fields are filled, so the refusal comes from the site and not from an
            // empty field.
            foreach (var (field, text) in new[] { ("username_field", "alice"), ("password_field", "secret1"), ("license_field", "AAAA-BBBB") })
                Lmp.Type(field, text);
            Lmp.Click("validate_btn");
            Runtime.Frames(30);
            Assert.Contains("Button #retry_btn", Lmp.Shown());
            // A refused validation leaves no key stored in `PlayerPrefs` and does not load the
            // player scene.
            Assert.Equal("", PlayerPrefs.GetString("licensekey"));
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("IVE_PLAYER_2").isLoaded);
        }

        [Fact]
        public void AnEmptyFieldIsRefusedAsWell()
        {
            Start("licence", 3);
            // Only the username is filled, and the form must still end in the same error view.
            Lmp.Type("username_field", "alice");
            Lmp.Click("validate_btn");
            Runtime.Frames(30);
            Assert.Contains("Button #retry_btn", Lmp.Shown());
            // The stored validity flag stays 0.
            Assert.Equal(0, PlayerPrefs.GetInt("licensekeyValid"));
        }

        [Fact]
        public void RetryAsksBeforeClearingTheFormAndCloseQuits()
        {
            Start("licence", 3);
            Lmp.Type("username_field", "alice");
            Lmp.Click("validate_btn");
            Runtime.Frames(30);
            // Answers are queued before each click, so the prompt that `retry_btn` raises takes
            // them in order; a "no" must leave the error view in place.
            Prompts.Answers.Enqueue("no");
            Lmp.Click("retry_btn");
            Assert.Contains("Button #retry_btn", Lmp.Shown());
            var log = new StringWriter();
            TextWriter stdout = System.Console.Out;
            // Console output is captured so the quit message from `close_btn` can be checked, and
            // it is restored in `finally` even if the click fails.
            System.Console.SetOut(log);
            try { Lmp.Click("close_btn"); }
            finally { System.Console.SetOut(stdout); }
            Prompts.Answers.Enqueue("yes");
            Lmp.Click("retry_btn");
            // After a "yes", the error view is gone and the form is reset.
            Assert.DoesNotContain("retry_btn", Lmp.Shown());
            // The reset looks for the gate under its scene's name.
            Assert.Equal("LicenseValidation", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // Carriage returns are dropped so the expected newline matches on any platform, and
            // the username field must come back empty.
            Assert.Contains("TextField #username_field: Username = \n", Lmp.Shown().Replace("\r", ""));
            // The close button must have logged the application quit.
            Assert.Contains("[application] quit", log.ToString());
        }
    }
}
