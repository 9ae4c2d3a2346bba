/*
 * Runs a book editor. The book can start from a template in resources, from an xml file the user
 * picks, or from a copy of a book already in the scene. Every button edits the working copy
 * EditedItem and its IVE_BookPro component EditedBook. Each path calls SetCurrentBook, which grays
 * the environment, snapshots the page contents for change detection and opens the window. While
 * CanUpdate holds, LateUpdate keeps the visible pages, labels and title in step. Saving writes an
 * xml whose image paths are relative to the file and resets the snapshot; hiding the window asks
 * to save, restores the camera and destroys the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SFB;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using IVE_Settings;
using Camera = UnityEngine.Camera;
using Environment = System.Environment;


public class BookAction : BaseAction
{
   /// <summary>
   /// Window title. SetTitle builds it from the file name and prefixes "(*)" while Changes reports
   /// unsaved edits.
   /// </summary>
   public string Title { get; protected set; } = "";
   private BookNewController controller;
    /// <summary>
    /// Book component of EditedItem.go. It stays null until SetCurrentBook finds it, and
    /// UpdateLabels, GetFocusPage and Changes test for that null before using it.
    /// </summary>
    private IVE_BookPro EditedBook = null;
    /// <summary>
    /// Pages visible at the current paper, rebuilt by GetFocusPage. Page numbers start at 1, so a
    /// page's slot in EditedBook.content is PageNumber - 1.
    /// </summary>
    List<IVE_Page> Pages = new List<IVE_Page>();
    /// <summary>
    /// Deep copies of EditedBook.content taken on load and after each save; Changes compares the
    /// live content against them.
    /// </summary>
    List<BookUtility.Content> originalContents = new List<BookUtility.Content>();

    /// <summary>
    /// Set by SetEnvironment and cleared in OnHide. The flag stops a second SetEnvironment call
    /// from overwriting the saved camera pose with the zeroed one.
    /// </summary>
    private bool EnvironmentIsGray = false;
    private Vector3 cameraPosition, cameraRotation;

    protected void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<BookNewController>();
        InitWindowController(controller.WindowController);

        // Flips act on the book under EditedItem.go; the labels catch up on the next LateUpdate.
        controller.OnPreviousPaperBtn += () => IVE_Main.BookUtils.GetAutoFlip(EditedItem.go).FlipLeftPage();
        controller.OnNextPaperBtn += () => IVE_Main.BookUtils.GetAutoFlip(EditedItem.go).FlipRightPage();
        controller.OnAddPaperBtn += AddPaper;
        controller.OnRemovePaperBtn += RemoveCurrentPaper;
        // UpdateLabels recomputes the visible page numbers at click time. p2Page is the first page
        // in Pages with a position and p3Page the second, so these buttons target the left and
        // right visible pages.
        controller.OnAddImageP2Btn += () => AddImage(UpdateLabels().p2Page);
        controller.OnAddImageP3Btn += () => AddImage(UpdateLabels().p3Page);
        controller.OnAddBookIdFieldChanged += value => EditedItem.id = value;
        // Only x and y come from the field; z keeps its current value.
        controller.OnScaleV2Changed += value =>
        {
            EditedItem.place.scale = new Vector3(value.x, value.y, EditedItem.place.scale.z);
            EditedItem.SetLocalScale();
        };
    }

    public override void Open()
    {      
        Init();
        BaseMenu.EnableBookVoice();
    }

    private void Init()
    {
        // GetFocusPage must run first because UpdateLabels reads Pages.
        GetFocusPage();
        BookNewController.Data data = UpdateLabels();
        // Fills the dropdowns with each scene id and each carousel as "carousel of scene".
        foreach (IVE_Settings.Scene scene in IVE_Main.manager.GetScenes())
        {
            data.scenes.Add(scene.id);
            foreach (Carousel cs in scene.carouselList)            
                data.carousels.Add(cs.id + " of " + scene.id);           
        }
        
        data.bookId = EditedItem.id;
        data.scale = EditedItem.place.scale;

        controller.Initialize(data);

        UIManager.ShowWindowBottomRight<BookNewController>();   
    }

    /// <summary>
    /// Returns a default Data without touching the controller when no book is loaded. With 3 papers
    /// at CurrentPaper 1, the labels read paper 2 of 4.
    /// </summary>
    BookNewController.Data UpdateLabels()
    {
        if (EditedBook == null) return new BookNewController.Data();
        else {
            BookNewController.Data data = new BookNewController.Data
            {
                currentPaper = EditedBook.CurrentPaper + 1,
                numOfPapers = EditedBook.papers.Count + 1
            };

            // Front and rear numbers come from the Pages entries flagged as the current paper. At
            // CurrentPaper 1 those are pages 3 and 4, so frontPage is 3 and rearPage is 4.
            if (EditedBook.CurrentPaper > 0 && EditedBook.papers.Count >= 2)
            {
                data.frontPage = 0;
                data.rearPage = 0;
                foreach ( var page in Pages)
                {
                    if (page.CurrentPaper)
                    {
                        if (page.Type == PageType.Front)
                            data.frontPage = page.PageNumber;
                        if (page.Type == PageType.Back)
                            data.rearPage = page.PageNumber;
                    }
                }
            }

            // Pages lists the entries in front/back order, so in the middle of the book the Left
            // page is found before the Right one.
            foreach (var page in Pages)
            {
                if (page.Position != PagePosition.None)
                {
                    if (data.p2Page < 0)
                        data.p2Page = page.PageNumber;
                    else if (data.p3Page < 0)
                        data.p3Page = page.PageNumber;
                }            
            }

            controller.UpdateLabels(data);

            return data;
        }
    }

    void SetTitle()
    {
        saveMsg = "Vuoi salvare le modifiche del book " + EditedItem.id + "?";
        // An empty path gives the bare title "Book".
        Title = EditedItem.path.Length > 0 ? "Book " + Path.GetFileNameWithoutExtension(EditedItem.path) : "Book";
        if (Changes())
            Title = "(*)" + Title;
        controller.WindowController.SetTitleWindow(Title);
    }

    /// <summary>
    /// An open book is first offered for saving and then destroyed, so only one edited copy exists
    /// at a time.
    /// </summary>
    public void New()
    {
        if (IsOpen)
        {
            SaveQuestion();
            DeleteBook();
        }
        
        if (!BookInstance("New Book", "New Book.xml", true)) return;
        // The template's two slots for paper 0 are replaced (add false) with placeholder pages 1
        // and 2.
        SetPaperTextures(0, false);    
    }

    public void OpenBook()
    {
        if (IsOpen)
        {
            SaveQuestion();
            DeleteBook();
        }
        
        // A cancelled dialog returns an empty array, which closes the window because any previous
        // book is already gone.
        string[] filePath = StandaloneFileBrowser.OpenFilePanel("Open a Book file", null, "xml", false);
        if (filePath.Length == 0)
        {
            ExitOpenBook();
            return;
        }

        XElement element = Engine.xml.LoadXML(filePath[0]);

        // A null result is reported with the loader's error text.
        if (element == null)
        {
            Engine.Message(Engine.xml.error);
            ExitOpenBook();
            return;
        }

        // The root's id attribute becomes the item id and is required.
        XAttribute att = element.Attribute("id");
        
        if (att == null)
        {
            Engine.Message("Could not find id attribute in book file" + Environment.NewLine + filePath[0]);
            ExitOpenBook();
            return;
        }

        if (!BookInstance(att.Value, filePath[0], false))
        {
            ExitOpenBook();
            return;
        }
    }

    /// <summary>
    /// Closes the window, since a previously open book was deleted before the dialog; Close does
    /// nothing if the window is not open.
    /// </summary>
    private void ExitOpenBook()
    {
        Close();
    }

    /// <summary>
    /// Builds OriginalItem, asks the loader to attach its game object, and reports
    /// OriginalItem.error when none results. EditedItem then copies OriginalItem and becomes the
    /// working copy.
    /// </summary>
    bool BookInstance(string id, string path, bool fromResources)
    {
        OriginalItem = new Item()
        {
            id = id,
            type = IVE_Settings.ItemType.BOOK,
            parentType = ParentType.OBJECT3D,
            path = path
        };
        OriginalItem.SetRelativePath();

        IVE_Main.IVE_Loader.LoadBook(OriginalItem, fromResources);

        if (OriginalItem.go == null)
        {
            Engine.Message(OriginalItem.error);
            return false;
        }

        EditedItem = new Item();

        EditedItem.CopyFrom(OriginalItem, false);

        SetCurrentBook();

        // A visible scene/carousel dropdown marks a book made or opened here; Save and OnHide read
        // this visibility as the mode.
        controller.ShowSceneCarouselDrop(true);

        return true;
    }

    /// <summary>
    /// In-scene edit. The dropdown is hidden to mark the mode, and the game object is cloned so
    /// edits touch only the copy until Save calls ReplaceBook.
    /// </summary>
    public void Edit(Item item)
    {
        controller.ShowSceneCarouselDrop(false);
        OriginalItem = item;        
        EditedItem = new Item();
        EditedItem.CopyFrom(OriginalItem, false);
        EditedItem.go = UnityEngine.Object.Instantiate(OriginalItem.go);
        SetCurrentBook();
    }

    protected override void OnHide()
    {
        // The save question comes before DeleteBook because saving reads the edited book.
        SaveQuestion();
        if (EnvironmentIsGray)
        {
            Camera.main.transform.position = cameraPosition;
            Camera.main.transform.eulerAngles = cameraRotation;
            Engine.camera.ResetBackground();
            EnvironmentIsGray = false;
        }
        // Hidden dropdown means an in-scene edit: the original was deactivated during editing and
        // is reshown on its first paper, with its double click turned back on.
        if (controller.AddSceneDrop.style.display == UnityEngine.UIElements.DisplayStyle.None)
        {
            OriginalItem.go.SetActive(true);
            OriginalItem.go.GetComponent<IVE_Item>().allowDoubleClik = true;
            IVE_BookPro book = IVE_Main.BookUtils.GetBook(OriginalItem.go);
            book.CurrentPaper = 0;
            book.UpdatePages();
        }
        DeleteBook();
        // Reactivates the scene that SetEnvironment disabled.
        IVE_Main.manager.GetCurrentScene().Go.SetActive(true);
        BaseMenu.DisableBookVoice();
    }

    void DeleteBook()
    {
        // DestroyImmediate removes the copy at once, so a new book can be loaded in the same
        // frame.
        if (EditedItem != null)
            UnityEngine.Object.DestroyImmediate(EditedItem.go);
    }

    public void Export()
    {
        // Images are copied flat into a fresh folder named after the book id. Any existing folder
        // of that name is deleted first, along with everything in it.
        string[] directory = StandaloneFileBrowser.OpenFolderPanel("Select a directory to Export", null, false);
        if (directory.Length != 0)
        {
            string path = Path.Combine(directory[0], EditedItem.id);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            DirectoryInfo dir = Directory.CreateDirectory(path);

            for (int i = 0; i < EditedBook.content.Count; i++)
            {
                BookUtility.Content c = EditedBook.content[i];
                // Empty slots are skipped. A missing image is reported and keeps its old path.
                if (!c.empty)
                {                                  
                    if (File.Exists(c.page)) 
                    {
                        string paperP = Path.Combine(dir.FullName, Path.GetFileName(c.page));
                        // File.Copy throws if two pages share a file name, since the folder is
                        // fresh but names are flattened. The page then points at its copy, so the
                        // exported xml names the images beside it.
                        File.Copy(c.page, paperP);
                        c.page = paperP;
                    }
                    else
                        Engine.Message("Non trovo l'immagine " + Environment.NewLine + c.page);
   
                }
            }

            // SaveFile sets EditedItem.path to this absolute path; the next lines turn it into a
            // path relative to the current directory.
            string p = Path.Combine(dir.FullName, Path.GetFileName(EditedItem.path));
            SaveFile(p);
            // The trailing "/" makes MakeRelativeUri treat the current directory as a folder. For
            // example, with current directory /app and p /app/out/b/b.xml the result is
            // "out/b/b.xml".
            Uri uri1 = new Uri(Directory.GetCurrentDirectory() + "/");            
            Uri uri2 = new Uri(p);
            Uri relativeUri = uri1.MakeRelativeUri(uri2);
            EditedItem.path = Uri.UnescapeDataString(relativeUri.OriginalString);
            Engine.Message("Esportato il Book" + Environment.NewLine + p);
        }
    }

    public void Save()
    {
        // EditedItem.path is relative to the current directory. A book made or opened here is saved
        // under its id; an in-scene edit keeps its file.
        string file = controller.AddSceneDrop.style.display == UnityEngine.UIElements.DisplayStyle.None ? EditedItem.path
            : Path.Combine(Path.GetDirectoryName(EditedItem.path), EditedItem.id + ".xml");
        SaveFile(Path.Combine(Directory.GetCurrentDirectory(), file));

        // In scene editor

        if (controller.AddSceneDrop.style.display == UnityEngine.UIElements.DisplayStyle.None)
        {
            // ReplaceBook puts the edited book into the scene's original object, and the book is
            // reset to its first paper.
            OriginalItem.go.name = OriginalItem.id;
            IVE_Main.BookUtils.ReplaceBook(OriginalItem.go, EditedItem.go);

            IVE_BookPro book = IVE_Main.BookUtils.GetBook(OriginalItem.go);
            book.CurrentPaper = 0;
            book.UpdatePages();
            Scene s = IVE_Main.manager.GetCurrentScene();
            // For a book in a carousel, the carousel controller entry and the settings entry at
            // the item's index are reassigned to the saved object and item, and the book is made
            // non-interactable.
            if (OriginalItem.parentType == ParentType.CAROUSEL)
            {           
                InfiniteWheel.Carousel carousel = s.GetCurrentWheelCarousel();
                carousel.Controller.items[OriginalItem.carouselControllerIndex] = OriginalItem.go.GetComponent<InfiniteWheel.InfiniteWheelItem>();
                carousel.settingCarousel.itemList[OriginalItem.carouselControllerIndex] = OriginalItem;
                book.interactable = false;
            }
        }
    }

    public void SaveAs()
    {
        string dir = Directory.GetCurrentDirectory();
        Uri u = new Uri(Path.Combine(dir, EditedItem.path));
        // An empty return means the dialog was cancelled. The caption shows the current file as an
        // absolute local path.
        string path = StandaloneFileBrowser.SaveFilePanel("Save " + u.LocalPath + " as", dir, EditedItem.id + ".xml", "xml");
        if (path != string.Empty)      
            SaveFile(path);
    }

    /// <summary>
    /// Writes the book xml and resets change tracking. The id and the object name come from the
    /// file name, so Save As renames the book.
    /// </summary>
    void SaveFile(string name)
    {
        EditedItem.path = name;
        EditedItem.id = EditedItem.go.name = Path.GetFileNameWithoutExtension(name);

        XDocument file = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
        XElement element = new XElement("book");
        element.Add(new XAttribute("id", EditedItem.id));
        // The papers attribute holds the paper count. Each content slot becomes one page element,
        // and an empty slot gives an element with no text.
        element.Add(new XAttribute("papers", EditedBook.papers.Count));
        element.Add(new XElement("scale", EditedItem.GetLocalScale().ToString("F3")));
        XElement pages = new XElement("pages");
        foreach (var c in EditedBook.content)
        {
            if (c.empty)
                pages.Add(new XElement("page"));
            else
            {             
                // A file URI as base resolves from its folder. For example, file /x/b.xml and
                // image /x/img/a.png give "img/a.png".
                Uri uri1 = new Uri(Path.GetFullPath(EditedItem.path));
                Uri uri2 = new Uri(c.page);
                Uri relativeUri = uri1.MakeRelativeUri(uri2);
                string p = Uri.UnescapeDataString(relativeUri.OriginalString);
                XElement page = new XElement("page", p);
                pages.Add(page);
            }
        }
        element.Add(pages);
        file.Add(element);
        file.Save(name);
        // A fresh snapshot plus copying the saved fields to OriginalItem makes Changes report
        // false until the next edit.
        SetOriginalContents();
        Copy(EditedItem, OriginalItem);
    }

    /// <summary>
    /// On "Si", saves as id + ".xml" relative to the current directory. The copy is destroyed for
    /// either answer.
    /// </summary>
    protected override void SaveChanges(WindowButton button, int key, string value)
    {
        if (button == WindowButton.Si)      
            SaveFile(EditedItem.id + ".xml");
        DeleteBook();
    }

    void AddPaper()
    {
        if (EditedItem == null) return;
        IVE_BookPro book = IVE_Main.BookUtils.GetBook(EditedItem);
        if (book == null) return;
        IVE_Main.BookUtils.addPaper(book);    
        // The new paper is the last one; add=true appends its two placeholder slots to content.
        SetPaperTextures(EditedBook.papers.Count - 1);
    }

    void RemoveCurrentPaper()
    {          
        // The last remaining paper is never removed.
        if (EditedBook.papers.Count == 1) return;
        int current = EditedBook.CurrentPaper;
                
        // CurrentPaper equals papers.Count when the book is closed at the back, and the paper
        // shown then is the one before it.
        if (current >= EditedBook.papers.Count)
            current--;

        EditedBook.papers.RemoveAt(current);
        EditedBook.LeftPageShadow.gameObject.SetActive(false);
        EditedBook.RightPageShadow.gameObject.SetActive(false);
        EditedBook.LeftPageShadow.transform.SetParent(EditedBook.transform);
        EditedBook.RightPageShadow.transform.SetParent(EditedBook.transform);
        EditedBook.Shadow.transform.SetParent(EditedBook.transform);
        EditedBook.ShadowLTR.transform.SetParent(EditedBook.transform);

        // The flagged pages are a front followed by its back. Removing the front shifts the back
        // down one slot. For example, pages 3 and 4 remove content[2] and then content[4 - 2].
        int j = 1;
        foreach (var p in Pages)        
            if (p.CurrentPaper)
            {
                UnityEngine.Object.Destroy(p.Object);
                EditedBook.content.RemoveAt(p.PageNumber - j);
                j++;
            }   

        EditedBook.EndFlippingPaper--;

        EditedBook.CurrentPaper = current;
        EditedBook.UpdatePages();
        // Redraws placeholder labels for empty slots so they match the new page numbering.
        UpdatePages();
    }

    void AddImage(int pageNumber)
    {
        IVE_Page page = Pages.Find(x => x.PageNumber == pageNumber);
        if (page != null)
        {

            ExtensionFilter[] extensions = new[]
{
                new ExtensionFilter("Image Files", Constants.ImageExt),
        };
            // The dialog is limited to the extensions in Constants.ImageExt.
            string[] path = StandaloneFileBrowser.OpenFilePanel("Choose an image", "", extensions, false);

            if (path.Length != 0)
                AddImage(page, path[0]);
        }
    }

    void AddImage(IVE_Page page, string path)
    {
        // The slot is replaced before loading, so even a failed load discards the old content. Its
        // fields are filled only when the texture loads.
        EditedBook.content[page.PageNumber - 1] = new BookUtility.Content();
        Texture2D t = IVE_Main.IVE_Loader.LoadImage(path);
        if (t != null)
        {
            page.Object.GetComponent<RawImage>().texture = t;
            IVE_Main.BookUtils.SetOverlayTexture(page.Object, EditedBook);
            EditedBook.content[page.PageNumber - 1].page = path;
            EditedBook.content[page.PageNumber - 1].empty = false;
            EditedBook.content[page.PageNumber - 1].imageExists = true;
        }
    }

    void SetEnvironment()
    {
        if (EnvironmentIsGray) return;
        IVE_Main.manager.Disable();
        cameraPosition = Camera.main.transform.position;
        cameraRotation = Camera.main.transform.eulerAngles;
        Engine.camera.SetBackgroundColor(UnityEngine.Color.gray);
        // The chained assignment zeroes both the camera position and its rotation.
        Camera.main.transform.position = Camera.main.transform.eulerAngles = Vector3.zero;
        EnvironmentIsGray = true;
    }

    /// <summary>
    /// Returns false without opening the window when the game object has no book.
    /// </summary>
    bool SetCurrentBook()
    {
        SetEnvironment();
        EditedBook = IVE_Main.BookUtils.GetBook(EditedItem.go);
        if (EditedBook == null) return false;
        EditedBook.interactable = true;
        // Double click on the original stays off while editing; OnHide turns it back on for
        // in-scene edits.
        OriginalItem.go.GetComponent<IVE_Item>().allowDoubleClik = false;

        SetOriginalContents();
        UpdatePages();
        // The book is placed relative to the camera that SetEnvironment just moved to the origin.
        EditedItem.PlaceOnCameraFront();
        
        if (!IsOpen) Open();
        return true;
    }

    void SetOriginalContents()
    {
        // Copies are needed because Export changes content entries in place.
        originalContents = new List<BookUtility.Content>();
        for (int i = 0; i < EditedBook.content.Count; i++)
        {
            BookUtility.Content o = new BookUtility.Content();
            o.CopyFrom(EditedBook.content[i]);
            originalContents.Add(o);
        }
    }

    /// <summary>
    /// Content holds two slots per paper: paper i's front is at 2i and its back at 2i+1. For
    /// example, paper 2 shows pages 5 and 6. Only empty slots get a placeholder, and content must
    /// hold at least 2 × papers.Count entries.
    /// </summary>
    void UpdatePages()
    {
        for (int i = 0; i < EditedBook.papers.Count; i++)
        {
            int pageNumber = i * 2;
            if (EditedBook.content[pageNumber].empty)
                SetPageTexture(EditedBook.papers[i].Front, pageNumber + 1, false);
            if (EditedBook.content[pageNumber + 1].empty)
                SetPageTexture(EditedBook.papers[i].Back, pageNumber + 2, false);
        }
    }

    void SetPaperTextures(int paper, bool add = true)
    {
        SetPageTexture(EditedBook.papers[paper].Front, paper * 2 + 1, add);
        SetPageTexture(EditedBook.papers[paper].Back, paper * 2 + 2, add);
    }

    /// <summary>
    /// With add set, the slot is appended, so it must be the next index; otherwise the slot at
    /// pageNumber - 1 is replaced. The placeholder's text is also what its texture shows.
    /// </summary>
    void SetPageTexture(GameObject g, int pageNumber, bool add)
    {
        BookUtility.Content c = new BookUtility.Content();
        c.page = "Pagina " + pageNumber;
        if (add)
            EditedBook.content.Add(c);
        else
            EditedBook.content[pageNumber - 1] = c;
        g.GetComponent<RawImage>().texture = IVE_Main.BookUtils.GetStringTexture(EditedBook, c.page);
    }

    /// <summary>
    /// CurrentPaper counts papers turned to the left. 0 is closed at the front, papers.Count is
    /// closed at the back, and any other value shows the back of paper CurrentPaper-1 on the left
    /// and the front of paper CurrentPaper on the right. A negative value leaves Pages empty.
    /// </summary>
    void GetFocusPage()
    {
        if (EditedBook == null) return;
        Pages = new List<IVE_Page>();
        if (EditedBook.CurrentPaper < 0) return;
        if (EditedBook.CurrentPaper == 0)
        {
            int p = 1;
            Pages.Add(new IVE_Page(EditedBook.papers[0].Front, PageType.Front, PagePosition.Right, p, true));
            Pages.Add(new IVE_Page(EditedBook.papers[0].Back, PageType.Back, PagePosition.None, p + 1, true));
        }
        else if (EditedBook.CurrentPaper == EditedBook.papers.Count)
        {
            int p = EditedBook.CurrentPaper * 2 - 1;
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Front, PageType.Front, PagePosition.None, p, true));
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Back, PageType.Back, PagePosition.Left, p + 1, true));
        }
        else
        {
            // At CurrentPaper 2, p is 3. Pages 3 and 4 belong to paper 1 and pages 5 and 6 to
            // paper 2; the left page is 4 and the right page is 5.
            int p = (EditedBook.CurrentPaper - 1) * 2 + 1;
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Front, PageType.Front, PagePosition.None, p, false));
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Back, PageType.Back, PagePosition.Left, p + 1, false));
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper].Front, PageType.Front, PagePosition.Right, p + 2, true));
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper].Back, PageType.Back, PagePosition.None, p + 3, true));
        }
    }

    /// <summary>
    /// Copies the fields that Changes compares, with place copied through its own CopyFrom.
    /// </summary>
    void Copy(Item elementFrom, Item elementTo)
    {
        if (elementTo == null)
            elementTo = new Item();
        if (elementFrom == null)
            elementFrom = new Item();
        elementTo.id = elementFrom.id;
        elementTo.path = elementFrom.path;
        elementTo.description = elementFrom.description;
        elementTo.place.CopyFrom(elementFrom.place);
    }

    /// <summary>
    /// Scale is compared on x and y with a tolerance. Content is compared by count and then slot by
    /// slot with Equals against the snapshot.
    /// </summary>
    protected override bool Changes()
    {
        if (EditedItem == null || OriginalItem == null || EditedBook == null)
            return false;    
        else if (!EditedItem.id.Equals(OriginalItem.id) || 
                !EditedItem.path.Equals(OriginalItem.path) ||
                !EditedItem.description.Equals(OriginalItem.description) ||
                !BelneTec.Utils.FloatEquals(EditedItem.place.scale.x, OriginalItem.place.scale.x) ||
                !BelneTec.Utils.FloatEquals(EditedItem.place.scale.y, OriginalItem.place.scale.y))
                return true;

        if (EditedBook.content.Count != originalContents.Count) return true;

        for (int i = 0; i < EditedBook.content.Count; i++)
        {
            if (!EditedBook.content[i].Equals(originalContents[i]))
                return true;          
        }
        return false;
    }

    /// <summary>
    /// Order matters: Pages is rebuilt before the labels that read it, and the title last.
    /// </summary>
    private void LateUpdate()
    {
        if (!CanUpdate) return;
        GetFocusPage();
        UpdateLabels();
        SetTitle();
    }
}
