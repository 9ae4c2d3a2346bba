/*
 * Tests the editor scene's database window through menus run by EditorRunner and controls recorded
 * by GUIRecorder, checking the files in the work folder's DATABASE tree and the saved options.
 * Most tests open the window with the tree expanded, tick items by the checkbox drawn before their
 * row, run an action, then check the files on disk and the rows drawn. The helpers assert that a
 * menu, click or typed text was taken and then run a frame, so the next lookup reads the redrawn
 * controls.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IveStart;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace IVE.Tests
{
    /// <summary>The editor tool (002_SyreTia) in the `editor` scene: its database window, menus and files.</summary>
    public class EditorTool : StageTest
    {
        /// <summary>
        /// An empty type gives the DATABASE folder itself; a category name gives its subfolder.
        /// </summary>
        static string Db(string type = "") => Path.Combine(Stage.WorkDir, "DATABASE", type);
        static XElement Options() => XElement.Load(Path.Combine(Stage.WorkDir, "persistent", "Options", "options.xml"));
        /// <summary>
        /// Only rows that are drawn are listed, in draw order, so rows under a collapsed node drop
        /// out.
        /// </summary>
        static string[] Rows() => GUIRecorder.LastFrame.Where(c => c.Type == "TreeRow").Select(c => c.Label).ToArray();
        /// <summary>
        /// Last takes the latest match when a label is drawn more than once.
        /// </summary>
        static GUIControl Control(string type, string label) => GUIRecorder.LastFrame.Last(c => c.Type == type && c.Label == label);

        static void Menu(string path)
        {
            Assert.True(EditorRunner.RunMenu(path));
            Runtime.Frame();
        }

        static void Click(string name)
        {
            Assert.True(UISystems.All.Any(u => u.Click(name)));
            Runtime.Frame();
        }

        static void Type(string name, string text)
        {
            Assert.True(UISystems.All.Any(u => u.Type(name, text)));
            Runtime.Frame();
        }

        // The checkbox drawn before the item's row.
        static void Check(string item) => Click((Control("TreeRow", item).Index - 1).ToString());

        static void StartEditor() => Start("editor", 1);

        // The database window, its tree expanded.
        static void OpenDatabase()
        {
            StartEditor();
            Menu("DALTARA/Database/Select");
            Click("Expand All");
        }

        [Fact]
        public void EditorLoadWritesTheOptions()
        {
            StartEditor();
            XElement db = Options().Element("Database");
            // Loading the editor records the database path in the options file with LastVisited
            // set to 1.
            Assert.Equal(Db(), db.Attribute("Path").Value);
            Assert.Equal("1", db.Attribute("LastVisited").Value);
        }

        [Fact]
        public void TheWindowListsSearchesExpandsAndSelectsTheDatabase()
        {
            OpenDatabase();
            // SkipWhile drops the rows before the Scene category, which leaves that row and its
            // only item.
            Assert.Equal(new[] { "Scene", "showroom" }, Rows().SkipWhile(r => r != "Scene"));
            Assert.Contains("door", Rows());
            Click("Select All");
            // Select All turns on every toggle drawn, and Deselect All turns them all off.
            Assert.All(GUIRecorder.LastFrame.Where(c => c.Type == "Toggle"), c => Assert.Equal("on", c.Value));
            Click("Deselect All");
            Assert.All(GUIRecorder.LastFrame.Where(c => c.Type == "Toggle"), c => Assert.Equal("off", c.Value));
            Click("Collapse All");
            Assert.DoesNotContain("door", Rows());
            // Searching "show" leaves only the showroom row, without its Scene category row.
            Type("Search", "show");
            Assert.Equal(new[] { "showroom" }, Rows());
        }

        [Fact]
        public void BrowseOpensAnotherDatabase()
        {
            OpenDatabase();
            string archive = Path.Combine(Stage.WorkDir, "ARCHIVE");
            // Browse takes its folder from the Picks queue, so the ARCHIVE path is queued first.
            Prompts.Picks.Enqueue(archive);
            Click("Browse");
            Click("Expand All");
            Assert.Equal(new[] { "Object3d", "table" }, Rows());
            // The browsed database gets its own Database element in the options, marked as last
            // visited.
            Assert.Equal("1", Options().Elements("Database").Single(d => d.Attribute("Path").Value == archive).Attribute("LastVisited").Value);
        }

        [Fact]
        public void LoadSelectedInstantiatesFromTheBundles()
        {
            OpenDatabase();
            // Load Selected runs after Edit/Play: the ticked showroom and door become objects in
            // the scene, and the unticked chair does not.
            Menu("Edit/Play");
            Check("showroom");
            Check("door");
            Click("Load Selected");
            Assert.NotNull(GameObject.Find("showroom"));
            Assert.NotNull(GameObject.Find("door"));
            Assert.Null(GameObject.Find("chair"));
        }

        [Fact]
        public void MoveSelectedMovesTheFilesToAnotherFolder()
        {
            OpenDatabase();
            Check("chair");
            Click("Move Selected to Folder");
            // The folder choice is the button labelled Animation. Chair's bundle, manifest and xml
            // all move there, and the xml's type attribute is changed to match.
            Click(Control("Button", "Animation").Index.ToString());
            Assert.False(File.Exists(Path.Combine(Db("Object3d"), "chair.xml")));
            Assert.All(new[] { "chair", "chair.manifest" }, f => Assert.True(File.Exists(Path.Combine(Db("Animation"), f))));
            Assert.Equal("Animation", XElement.Load(Path.Combine(Db("Animation"), "chair.xml")).Attribute("type").Value);
        }

        [Fact]
        public void DeleteSelectedRemovesTheBundleItsXmlAndManifest()
        {
            OpenDatabase();
            Check("door");
            // The delete confirmation reads its answer from the queue, so yes is queued before the
            // click.
            Prompts.Answers.Enqueue("yes");
            Click("Delete Selected");
            // Door's bundle, xml and manifest were the only files in the Animation folder, so the
            // folder ends up empty.
            Assert.Empty(Directory.GetFiles(Db("Animation")));
            Assert.DoesNotContain("door", Rows());
        }

        [Fact]
        public void ApplyChangesRenamesAnItemAndItsFiles()
        {
            OpenDatabase();
            Click("chair");
            // F2 opens the rename field for the item clicked just before.
            Runtime.PressKey(KeyCode.F2);
            Runtime.Frame();
            Type("Rename", "armchair");
            Runtime.Frame(); // the rename field is gone: the buttons below it move up
            Click("Apply Changes");
            Assert.Equal(new[] { "armchair", "armchair.manifest", "armchair.xml" },
                Directory.GetFiles(Db("Object3d"), "*chair*").Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal("armchair", XElement.Load(Path.Combine(Db("Object3d"), "armchair.xml")).Attribute("id").Value);

            // A later change of the renamed item goes to its new file (it went to the old path: MainMenu.cs:197).
            Type((Control("TreeRow", "armchair").Index + 1).ToString(), "A red armchair");
            Click("Apply Changes");
            Assert.False(File.Exists(Path.Combine(Db("Object3d"), "chair.xml")));
            Assert.Equal("A red armchair", XElement.Load(Path.Combine(Db("Object3d"), "armchair.xml")).Attribute("descrizione").Value);

            // An item of the example's database as well.
            Click("Crate");
            Runtime.PressKey(KeyCode.F2);
            Runtime.Frame();
            Type("Rename", "Kiste");
            Runtime.Frame();
            Click("Apply Changes");
            Assert.Equal(new[] { "Kiste", "Kiste.manifest", "Kiste.xml" }, Directory.GetFiles(Db("Object3d"), "Kiste*").Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void OptionsAddsACustomCategory()
        {
            OpenDatabase();
            Click("Options");
            // The new category's name goes into the last text field drawn.
            Type(GUIRecorder.LastFrame.Last(c => c.Type == "TextField").Index.ToString(), "Lights");
            Click("Add");
            Assert.True(Directory.Exists(Db("Lights")));
            // Adding a category creates its folder and stores its name as CustomBundle in the
            // options.
            Assert.Equal("Lights", (string)Options().Element("Database").Element("CustomBundle"));
        }

        [Fact]
        public void CreateBundleWritesTheXmlAndTheBundleForEachType()
        {
            StartEditor();
            Prompts.Answers.Enqueue("yes"); // the scene prefab's collider is removed
            Menu("DALTARA/Database/Create Bundle/Scene");
            Menu("DALTARA/Database/Create Bundle/3D Object");
            Menu("DALTARA/Database/Create Bundle/Animation");
            // Each type folder gets gallery.xml with that type. Each of the three bundles starts
            // with a fixed header line and then its own name, and no file named after the folder
            // is written.
            foreach (string type in new[] { "Scene", "Object3d", "Animation" })
            {
                Assert.Equal(type, XElement.Load(Path.Combine(Db(type), "gallery.xml")).Attribute("type").Value);
                Assert.All(new[] { "gallery", "lamp", "fan" }, n => Assert.StartsWith("UnityStandIn AssetBundle\n" + n, File.ReadAllText(Path.Combine(Db(type), n))));
                Assert.False(File.Exists(Path.Combine(Db(type), type)));
            }
        }

        [Fact]
        public void ATreeAssetOpensTheWindow()
        {
            StartEditor();
            Menu("Assets/Open");
            // The first control drawn is the window's title.
            Assert.Equal("BRIBETRA Database", GUIRecorder.LastFrame[0].Label);
        }

        [Fact]
        public void CreateBundleWithNothingSelectedIsRefused()
        {
            StartEditor();
            Menu("Edit/Deselect All");
            // With nothing selected, each Create Bundle menu returns false.
            Assert.False(EditorRunner.RunMenu("DALTARA/Database/Create Bundle/Scene"));
            Assert.False(EditorRunner.RunMenu("DALTARA/Database/Create Bundle/3D Object"));
            Assert.False(EditorRunner.RunMenu("DALTARA/Database/Create Bundle/Animation"));
        }
    }
}
