/*
 * Drives the environment file commands: creating a numbered new environment, opening an xml or an
 * .ivepackage archive, saving, saving as, and exporting the loaded environment with its media into
 * an .ivepackage. Each path that ends in loading a file goes through UpdateRecent right before
 * IVE_Main.LoadXml, so the recent list and default scene in the application's settings xml follow
 * it. Open and Export store the package path or target folder in fields, then either start their
 * coroutine at once or wait for a yes/no dialog whose callback starts it only on yes. Export
 * rewrites the live manager's item elements and restores them from a snapshot afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IVE_Settings;
using UnityEngine;

public class EnvironmentAction : MonoBehaviour
{
    private const string PackageExtension = ".ivepackage";
    
    /// <summary>
    /// Set by Open(string) and read by UnZipOverwrite and UnZipAndLoad; the dialog callback only
    /// receives button, key and value, so the paths reach it through these fields.
    /// </summary>
    private string FileToUnZip = "";
    private string UnZipDestination = "";
    /// <summary>
    /// Chosen in Export and read by ExecuteExport, whether it starts directly or through
    /// ExportOverwrite.
    /// </summary>
    private string DirectoryToExport;

    public void New()
    {
        // Pending edits are saved and every window closed before a new name is chosen and loaded.
        ActionManager.Instance.SaveChanges();
        ActionManager.Instance.CloseAll();

        string currentDirectory = System.IO.Directory.GetCurrentDirectory();
        string file = "NewEnvironment_";
        int num = 0;
        // Only the current working directory is searched, and only names matching
        // NewEnvironment_*.xml.
        System.IO.FileInfo[] files = new System.IO.DirectoryInfo(currentDirectory).GetFiles(file + "*.xml");

        if (files.Length != 0)
        {
            // min ends up holding the name that sorts last; with three-digit zero padding, string
            // order and numeric order agree up to 999.
            var min = files[0].Name;
            foreach (var i in files)
            {
                if (string.Compare(i.Name, min) > 0)
                {
                    min = i.Name;
                }
            }
            // With NewEnvironment_002.xml and NewEnvironment_007.xml present, the suffix 007
            // parses to 7 and num becomes 8; with no match num stays 0.
            num = int.Parse(min.Split('_').Last().Replace(".xml", "")) + 1;
        }

        // D3 pads to three digits, giving NewEnvironment_008.xml in that example; this method
        // writes no file, it only records the path and hands it to LoadXml.
        var f = currentDirectory + System.IO.Path.DirectorySeparatorChar + file + num.ToString("D3") + ".xml";
        UpdateRecent(f);
        IVE_Main.LoadXml(f);
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void Open(string path)
    {
        // The comparison is exact and case-sensitive, so a name ending in .IVEPACKAGE takes the
        // xml branch.
        if(System.IO.Path.GetExtension(path) == PackageExtension)
        {
            FileToUnZip = path;
            // Passing null to ChangeExtension drops the extension, so Out/Demo.ivepackage unpacks
            // into the folder Out/Demo beside it.
            UnZipDestination = System.IO.Path.ChangeExtension(path, null);

            if (System.IO.Directory.Exists(UnZipDestination))
            {
                string text = "Esiste gia' una directory di nome " + System.Environment.NewLine + UnZipDestination + System.Environment.NewLine + "Vuoi sovrascriverla?";
                // Nothing is unpacked until the answer arrives in UnZipOverwrite.
                Engine.window.AttivaMessaggio(WindowType.Richiesta, UnZipOverwrite, text);
            }
            else
                StartCoroutine(UnZipAndLoad());
        }
        else
        {
            UpdateRecent(path);
            IVE_Main.LoadXml(path);
        }
    }

    public void Open()
    {
        // Substring(1) strips the leading dot, because the filter takes bare extensions such as
        // xml.
        var extensions = new[] {new SFB.ExtensionFilter("Environment Files", "xml", PackageExtension.Substring(1))};

        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Choose an Environment", "", extensions, false);

        // A cancelled panel returns an empty array; with multiselect off only the first path
        // matters.
        if (paths.Length == 0)
        {
            return;
        }
        
        Open(paths[0]);
    }
    
    ////////// Private Methods ///////////
    private void UpdateRecent(string file)
    {
        // Entries are stored relative to the working directory, so entries written here compare
        // equal however the path was given.
        file = System.IO.Path.GetRelativePath(System.IO.Directory.GetCurrentDirectory(), file);
        XElement xml = Engine.xml.LoadXML(Application.productName + ".xml");
        IEnumerable<XElement> settings = xml.Element("CustomSettings").Element("group").Elements("setting");
        XElement recente = settings.FirstOrDefault(x => x.Attribute("id").Value == "RecentIveSceneManager");
        IEnumerable<XElement> elements = recente.Elements("value");

        // The new file goes first, then old entries in order, skipping any copy of it; count
        // starts at 1 and the loop stops at 10, so with twelve old entries including this file, it
        // moves to the front and the next nine others are kept.
        List<string> files = new List<string>() { file };
        int count = 1;
        foreach (XElement e in elements)
        {
            if (e.Value == file)
                continue;
            files.Add(e.Value);
            ++count;
            if (count >= 10)
                break;
        }

        // Every old value child is removed before the rebuilt list is appended in order.
        elements.Remove();
        foreach (string f in files)
            recente.Add(new XElement("value", f));

        // The same file becomes the IveSceneManager default, creating the defaultValue element
        // when the setting has none.
        XElement item = settings.FirstOrDefault(x => x.Attribute("id").Value == "IveSceneManager");
        if (item.Element("defaultValue") == null)
            item.Add(new XElement("defaultValue", file));
        else
            item.Element("defaultValue").Value = file;
        xml.Save(Application.productName + ".xml");
        // The settings in memory follow, so that the settings window's next save keeps them.
        ((SettingManager.settingFileBrowser)Engine.setting.getSettingBaseFromId("IveSceneManager").o).DefaultValue = file;
        ((SettingManager.settingSelection)Engine.setting.getSettingBaseFromId("RecentIveSceneManager").o).Init(files, file);
    }

    private void UnZipOverwrite(WindowButton button, int key, string value)
    {
        // Only the yes button proceeds, deleting the old folder and all its contents before
        // unpacking; any other answer leaves folder and package as they are and loads nothing.
        if (button == WindowButton.Si)
        {
            System.IO.Directory.Delete(UnZipDestination, true);
            StartCoroutine(UnZipAndLoad());
        }
    }

    /// <summary>
    /// There is no yield return here, so StartCoroutine runs this to the end inside the call that
    /// starts it; yield break only ends it early.
    /// </summary>
    private IEnumerator UnZipAndLoad()
    {
        System.IO.Directory.CreateDirectory(UnZipDestination);
        LightBuzz.Archiver.Archiver.Decompress(FileToUnZip, UnZipDestination);

        // Only the top level of the unpacked folder is searched, and the first xml GetFiles
        // returns is taken as the environment.
        var xmls = new System.IO.DirectoryInfo(UnZipDestination).GetFiles("*.xml");
        if (xmls.Length == 0)
        {
            Engine.Message("Non ho trovato alcun file xml nella directory " + UnZipDestination);
            yield break;
        }

        XElement xml = Engine.xml.LoadXML(xmls[0].FullName);
        if(xml != null)
        {
            var elements = xml.Descendants()
                      .Where(e => e.Attributes().Any(a => a.Name == "path"));

            // Packaged paths are relative, so they are made absolute against the xml folder. Video
            // and NDI entries and entries with playOnObject keep their path as written.
            foreach (var i in elements)
            {
                var t = i.Attribute("type");
                if(t != null)
                {
                    if (t.Value.ToUpper() == "VIDEO" || t.Value.ToUpper() == "NDI")
                        continue;
                }

                if(i.Attribute("playOnObject") == null)
                {
                    var a = i.Attribute("path");
                    // Path.Combine returns the second argument unchanged when it is rooted, so
                    // absolute paths survive; a relative Database/Image/pic.png becomes
                    // <folder>/Database/Image/pic.png, the layout CopyItem writes on export.
                    a.Value = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(xmls[0].FullName), a.Value);
                }
            }

            // The rewritten paths are saved into the unpacked xml itself, so the file that gets
            // loaded carries the absolute paths.
            xml.Save(xmls[0].FullName);
        }

        UpdateRecent(xmls[0].FullName);
        IVE_Main.LoadXml(xmls[0].FullName);
    }

    public void Save()
    {
        ActionManager.Instance.SaveChanges();
        IVE_Main.manager.SaveAs(IVE_Main.manager.xmlFile);
    }

    public void SaveAs()
    {
        ActionManager.Instance.SaveChanges();

        var extensions = new[] { new SFB.ExtensionFilter("Environment File", "xml") };

        var file = System.IO.Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile);
        var directory = System.IO.Path.GetDirectoryName(IVE_Main.manager.xmlFile);
        // The panel opens in the current file's folder with its name offered; an empty string
        // means it was cancelled.
        var path = SFB.StandaloneFileBrowser.SaveFilePanel("Save " + file + " as", directory, file + ".xml", extensions);
        
        if (path.Length == 0)
        {
            return;
        }

        IVE_Main.manager.SaveAs(path);
    }

    public void Export()
    {
        ActionManager.Instance.SaveChanges();

        string title = "Selelct a directory to export " + System.IO.Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile) + " Data Package";
        string directory = System.IO.Path.GetDirectoryName(IVE_Main.manager.xmlFile);

        // One folder is picked; the package goes there as <name>.ivepackage, named after the
        // loaded xml.
        var path = SFB.StandaloneFileBrowser.OpenFolderPanel(title, directory, false);

        if (path.Length == 0)
        {
            return;
        }

        DirectoryToExport = path[0];
        string filename = System.IO.Path.Combine(DirectoryToExport, System.IO.Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile) + PackageExtension);

        // An existing package raises a yes/no dialog, and only a yes in ExportOverwrite starts the
        // export.
        if (System.IO.File.Exists(filename))
        {
            string text = "Esiste gia' un Data Package di nome " + System.Environment.NewLine + filename + System.Environment.NewLine + "Vuoi sovrascriverlo?";
            Engine.window.AttivaMessaggio(WindowType.Richiesta, ExportOverwrite, text);
        }
        else
            StartCoroutine(ExecuteExport());
    }

    private void ExportOverwrite(WindowButton button, int key, string value)
    {
        if (button == WindowButton.Si)
            StartCoroutine(ExecuteExport());
    }

    private IEnumerator ExecuteExport()
    {
        // This message has no close button and stays until one of the three exits below hides it.
        UIManager.ShowAndInitializeWindow<MessageController, MessageController.Data>(new MessageController.Data
        {
            Text = "Operazione in corso ... Attendere prego!",
            ShowCloseButton = false
        });

        // Attendo un frame per essere sicuro che appaia la finestra contente il messaggio
        // Viene infatti chiamata SetActive(true) ma non viene messa subito nella lista di ordine
        // di apparizione dei gameObject.
        yield return null;

        string rootPath = System.IO.Path.Combine(DirectoryToExport, System.IO.Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile));
        // Copying happens in a staging folder suffixed with the current tick count, e.g. Out/Demo
        // followed by digits, so a failure never touches anything already named rootPath.
        string outputPath = rootPath + System.DateTime.Now.Ticks;

        var dirInfo = System.IO.Directory.CreateDirectory(outputPath);
        // CopyItem rewrites the item elements of the live manager. This snapshot is used to restore
        // them after export, whether it succeeds or fails.
        IVE_Settings.Manager temp = new IVE_Settings.Manager();
        temp.CopyFrom(IVE_Main.manager);
        
        // Declared outside the try so the failure message can show the element being processed.
        XElement element = null;

        try
        {
            // Each scene item and each carousel item gets its files copied and its path attribute
            // in the manager's xml rewritten to the package layout.
            foreach (Scene s in IVE_Main.manager.Scenes)
            {
                foreach (Item i in s.object3dList)
                {
                    element = IVE_Main.manager.GetSceneItemElement(s.id, i.id);
                    CopyItem(i, element, dirInfo);
                }

                foreach (Carousel c in s.carouselList)
                {
                    foreach (Item ci in c.itemList)
                    {
                        element = IVE_Main.manager.GetCarouselItemElement(s.id, c.id, ci.id);
                        CopyItem(ci, element, dirInfo);
                    }
                }
            }

            if (IVE_MainChart.ChartDataManager)
            {
                foreach (var c in IVE_MainChart.ChartDataManager.ChartData)
                {
                    if(c.Option.DataTable.Length > 0)
                    {
                        // Chart data tables land at the top of the staging folder by file name;
                        // tables sharing a name keep only the first copy.
                        CopyIfNotExists(c.Option.DataTable, System.IO.Path.Combine(dirInfo.FullName, System.IO.Path.GetFileName(c.Option.DataTable)));
                    }
                }
            }
        }
        catch(Exception)
        {
            IVE_Main.manager.CopyFrom(temp);
            System.IO.Directory.Delete(outputPath, true);
            UIManager.HideWindow<MessageController>();
            string text = "Errore durante l'export del Data Package " + rootPath + System.Environment.NewLine + element;
            Engine.Message(text);
            Debug.LogError(text);
            yield break;
        }

        try
        {
            // The rewritten xml is saved into the staging folder under the file name of
            // IVE_Main.IveSceneManager, and only then is the manager restored, so the live session
            // keeps its own paths.
            IVE_Main.manager.SaveAs(System.IO.Path.Combine(dirInfo.FullName, System.IO.Path.GetFileName(IVE_Main.IveSceneManager)));
            IVE_Main.manager.CopyFrom(temp);

            // Whatever stands at rootPath, folder or file, is removed so the staging folder can
            // take that name.
            if (System.IO.Directory.Exists(rootPath))
                System.IO.Directory.Delete(rootPath, true);
            if (System.IO.File.Exists(rootPath))
                System.IO.File.Delete(rootPath);

            System.IO.Directory.Move(outputPath, rootPath);

            // The archive is written as .zip and renamed to .ivepackage, replacing an older one;
            // the unpacked folder is then deleted, leaving only e.g. Out/Demo.ivepackage.
            LightBuzz.Archiver.Archiver.Compress(rootPath, rootPath + ".zip", true);
            if (System.IO.File.Exists(rootPath + PackageExtension))
                System.IO.File.Delete(rootPath + PackageExtension);
            System.IO.File.Move(rootPath + ".zip", rootPath + PackageExtension);
            System.IO.Directory.Delete(rootPath, true);
        }
        catch (Exception)
        {
            // As above; the staging folder may already stand under rootPath's name.
            IVE_Main.manager.CopyFrom(temp);
            System.IO.Directory.Delete(System.IO.Directory.Exists(outputPath) ? outputPath : rootPath, true);
            UIManager.HideWindow<MessageController>();
            string text = "Errore durante l'export del Data Package " + rootPath;
            Engine.Message(text);
            Debug.LogError(text);
            yield break;
        }

        UIManager.HideWindow<MessageController>();
        Engine.Message("Esportato il Data Package: " + System.Environment.NewLine + rootPath + PackageExtension);
    }

    /// <summary>
    /// Returns root/name, creating the folder when absent; the string overload below does the same
    /// for two path strings.
    /// </summary>
    private string GetDirectory(System.IO.DirectoryInfo root, string name)
    {
        string path = System.IO.Path.Combine(root.FullName, name);

        if (!System.IO.Directory.Exists(path))
            System.IO.Directory.CreateDirectory(path);

        return path;
    }
    
    private string GetDirectory(string a, string b)
    {
        string path = System.IO.Path.Combine(a, b);

        if (!System.IO.Directory.Exists(path))
            System.IO.Directory.CreateDirectory(path);

        return path;
    }

    /// <summary>
    /// An existing destination wins: when two sources share a file name only the first is copied,
    /// so every later item with that name ends up pointing at the first file.
    /// </summary>
    private void CopyIfNotExists(string source, string destination)
    {
        if (!System.IO.File.Exists(destination))
            System.IO.File.Copy(source, destination);
    }

    /// <summary>
    /// Copies one item's files into the staging Database tree and sets the element's path attribute
    /// to a location relative to the package root. item.path is replaced by the resolved source
    /// path while copying and restored at the end, so only the element keeps a change.
    /// </summary>
    private void CopyItem(Item item, XElement itemElement, System.IO.DirectoryInfo root)
    {
        string livePath = item.path;
        // Database is created for every item, even for types that copy nothing.
        string rootPath = GetDirectory(root, "Database");
        string newPath = "";
        string localPath;
        switch (item.type)
        {
            case ItemType.BOOK:
                item.path = IVE_Main.IVE_Loader.GetPath(item);

                // A book gets a folder named after its xml, e.g. story.xml goes to
                // Database/Book/story/story.xml with its pages beside it.
                newPath = System.IO.Path.Combine("Database", "Book", System.IO.Path.GetFileNameWithoutExtension(item.path), System.IO.Path.GetFileName(item.path));
                rootPath = GetDirectory(rootPath, "Book");
                rootPath = GetDirectory(rootPath, System.IO.Path.GetFileNameWithoutExtension(item.path));

                // Book element containing the new page paths
                XElement bookRootElement = Engine.xml.LoadXML(item.path);
                if (bookRootElement != null)
                {
                    var pages = bookRootElement.Element("pages").Elements();
                    foreach(XElement p in pages)
                    {
                        localPath = System.IO.Path.Combine(rootPath, System.IO.Path.GetFileName(p.Value));

                        // A page whose file name already sits in the book folder is not copied
                        // again, only reduced to that name in the xml.
                        if (System.IO.File.Exists(localPath))
                        {
                            p.Value = System.IO.Path.GetFileName(p.Value);
                            continue;
                        }

                        // The page path is tried as written, then relative to the item's folder;
                        // if neither exists nothing is copied, yet the entry is still reduced to
                        // its file name.
                        if (System.IO.File.Exists(p.Value))
                            System.IO.File.Copy(p.Value, localPath);
                        else
                        {
                            string absolutePath = System.IO.Path.Combine(item.GetDirectory(), p.Value);
                            if (System.IO.File.Exists(absolutePath))
                                System.IO.File.Copy(absolutePath, localPath);
                        }
                        p.Value = System.IO.Path.GetFileName(p.Value);
                    }
                }

                // The edited book xml, its pages now bare file names, is saved in the book folder,
                // overwriting any file of that name there.
                localPath = System.IO.Path.Combine(rootPath, System.IO.Path.GetFileName(item.path));
                // Fix per i file xml creati con notepad che hanno bisogno del parametro encoding settato a UTF-8
                XDocument document = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
                document.Add(bookRootElement);
                document.Save(localPath);
                break;

            case ItemType.VIDEO:
            case ItemType.NDI:
            case ItemType.URL:
                // These keep their path and copy nothing; on import, UnZipAndLoad likewise leaves
                // video and NDI paths alone.
                newPath = item.path;
                break;

            case ItemType.IMAGE:
                item.path = IVE_Main.IVE_Loader.GetPath(item);
                // Images and movies are flattened into one folder per type, keyed by file name.
                newPath = System.IO.Path.Combine("Database", "Image", System.IO.Path.GetFileName(item.path));
                rootPath = GetDirectory(rootPath, "Image");
                localPath = System.IO.Path.Combine(rootPath, System.IO.Path.GetFileName(item.path));
                CopyIfNotExists(item.path, localPath);
                break;

            case ItemType.MOVIE:
                item.path = IVE_Main.IVE_Loader.GetPath(item);
                newPath = System.IO.Path.Combine("Database", "Movie", System.IO.Path.GetFileName(item.path));
                rootPath = GetDirectory(rootPath, "Movie");
                localPath = System.IO.Path.Combine(rootPath, System.IO.Path.GetFileName(item.path));
                CopyIfNotExists(item.path, localPath);
                break;

            case ItemType.DATABASE:
                item.path = IVE_Main.IVE_Loader.GetPath(item);
                // A database item goes into the folder named by item.GetDirectoryName(), and every
                // file in its source folder sharing the base name is copied, so chair.obj brings
                // chair.mtl and any other chair.* along.
                newPath = System.IO.Path.Combine("Database", item.GetDirectoryName(), System.IO.Path.GetFileName(item.path));
                rootPath = GetDirectory(rootPath, item.GetDirectoryName());

                foreach (System.IO.FileInfo f in new System.IO.DirectoryInfo(item.GetDirectory()).GetFiles(System.IO.Path.GetFileNameWithoutExtension(item.path) + ".*"))
                {
                    localPath = System.IO.Path.Combine(rootPath, f.Name);
                    CopyIfNotExists(f.FullName, localPath);
                }
                break;
        }
        // A type not handled above leaves newPath empty, and that empty value is what gets
        // written.
        itemElement.SetAttributeValue("path", newPath);
        item.path = livePath;
    }
}
