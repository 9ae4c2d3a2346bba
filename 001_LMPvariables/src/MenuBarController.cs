/*
 * Keeps a tree of menu entries for a UI Toolkit menu bar and turns it into drop-down sub-menus.
 * Top-level buttons live in BaseMenuButtons and nested sub-menus in SubElements. Each entry is an
 * element with a slash-separated parent path, an id and an array of row sub-elements. Every public
 * edit by path rewrites one of these lists and then calls UpdateVoices, which rebuilds the
 * matching dictionary cache and, for top-level changes, the bar's buttons. Clicking a bar button
 * builds a UI_SubMenu from BaseMenuButtonsDict, hovering a row that has a sub-menu builds a child
 * from SubElementsDict, and row clicks are passed on through public events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

/// <summary>
/// Awake keeps the first instance in Instance and destroys the GameObject of any later one, so one
/// controller serves the scene.
/// </summary>
public class MenuBarController : MonoBehaviour
{
    /// <summary>
    /// Root for the bar and for every open drop-down; Start looks up an element named
    /// toolbar-horizontal in it and needs that element to be there.
    /// </summary>
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private bool hideCollapseButtons;
    [SerializeField]
    private bool showStatusLabel;

    /// <summary>
    /// Starting content set in the inspector; Start copies both arrays into the lists below, and
    /// later edits change only the lists.
    /// </summary>
    [SerializeField]
    private Constants.Element[] BaseMenuButtonsInspector;
    [SerializeField]
    private Constants.Element[] SubElements_Inspector;

    /// <summary>
    /// Top-level buttons: each element has an empty path, and its rows form the drop-down opened
    /// from the bar.
    /// </summary>
    public List<Constants.Element> BaseMenuButtons;
    /// <summary>
    /// Nested sub-menus: path is the slash-joined chain of parents and id is the row that opens it,
    /// so the element (path File, id Open) holds the rows shown beside File/Open.
    /// </summary>
    public List<Constants.Element> SubElements;
    /// <summary>
    /// Caches rebuilt wholesale by UpdateVoices: BaseMenuButtonsDict is keyed by top-level id and
    /// SubElementsDict by path/id such as File/Open; each value holds the rows keyed by their full
    /// path.
    /// </summary>
    public Dictionary<string, SubElementDictionary> BaseMenuButtonsDict;
    public Dictionary<string, SubElementDictionary> SubElementsDict;

    public UI_MenuBar MenuBar { get; protected set; }
    /// <summary>
    /// Only usable after Start, because MenuBar is null until then.
    /// </summary>
    public float MenuBarHeight => MenuBar.resolvedStyle.height;

    /// <summary>
    /// Shows or hides the whole document root, drop-downs included; Awake starts it hidden, and it
    /// stays hidden until this is set to true.
    /// </summary>
    public bool Visible
    {
        get => document.rootVisualElement.style.visibility == Visibility.Visible;
        set => document.rootVisualElement.style.visibility = value ? Visibility.Visible : Visibility.Hidden;
    }
    /// <summary>
    /// Set by the root's pointer and focus callbacks in Start: true on move, enter or focus in,
    /// false on leave or focus out.
    /// </summary>
    public bool MouseOver = false;

    /// <summary>
    /// Becomes true at the end of Start; the edit methods need the lists and caches that Start
    /// creates.
    /// </summary>
    public bool Started { get; protected set; } = false;
    /// <summary>
    /// The single top-level drop-down currently in the root, or null; OnMenuButtonEntered checks it
    /// to know whether a menu is open.
    /// </summary>
    private UI_SubMenu SubMenuFather;
    /// <summary>
    /// While true, the next left mouse press seen in Update closes the open drop-down; sub-menus
    /// set it false while the pointer is inside them, so clicks on rows are not swallowed.
    /// </summary>
    private bool GetClick = false;

    /// <summary>
    /// Joins path segments everywhere, e.g. File/Open/Recent, including the keys of both caches.
    /// </summary>
    public const char pathSeparator = '/';

    private static MenuBarController _instance;
    public static MenuBarController Instance => _instance;

    /// <summary>
    /// Selects what SetStatusVoice changes. Only IS_DISABLED can change a whole element; the others
    /// act on a single row, and REMOVE_VOICE is routed to Remove.
    /// </summary>
    private enum PropertyToChange
    {
        HAS_SUBMENU,
        IS_CHECKABLE,
        IS_CHECKED,
        IS_DISABLED,
        REMOVE_VOICE,
        ADD_EVENT,
        REMOVE_EVENT
    }

    private void Awake()
    {
        // A later copy destroys its own GameObject, so Instance keeps pointing at the first one.
        if (_instance != null && _instance != this) Destroy(gameObject);
        else _instance = this;

        document.rootVisualElement.style.visibility = Visibility.Hidden;
    }

    // Start is called before the first frame update
    protected void Start()
    {
        BaseMenuButtonsDict = new Dictionary<string, SubElementDictionary>();
        SubElementsDict = new Dictionary<string, SubElementDictionary>();

        MenuBar = new UI_MenuBar();
        document.rootVisualElement.Add(MenuBar);
        // Moves the toolbar-horizontal element in front of the new bar in drawing order.
        document.rootVisualElement.Q("toolbar-horizontal").PlaceInFront(MenuBar);

        BaseMenuButtons = ConvertArrayToList(BaseMenuButtonsInspector);
        SubElements = ConvertArrayToList(SubElements_Inspector);

        // Builds BaseMenuButtonsDict and the bar's buttons first, then SubElementsDict; both
        // dictionaries are created above, so they exist before either call.
        UpdateVoices(true);
        UpdateVoices(false);

        // Focus events count the same as pointer presence for MouseOver.
        document.rootVisualElement.RegisterCallback((MouseMoveEvent evt) =>
        {
            MouseOver = true;
        });
        document.rootVisualElement.RegisterCallback((MouseEnterEvent evt) =>
        {
            MouseOver = true;
        });
        document.rootVisualElement.RegisterCallback((MouseLeaveEvent evt) =>
        {
            MouseOver = false;
        });
        document.rootVisualElement.RegisterCallback((FocusInEvent evt) =>
        {
            MouseOver = true;
        });
        document.rootVisualElement.RegisterCallback((FocusOutEvent evt) =>
        {
            MouseOver = false;
        });

        // A click opens a button's drop-down, hovering another button while one is open switches
        // to it, and deselecting closes it.
        MenuBar.OnMenuButtonClicked += OnMenuButtonClicked;
        MenuBar.OnMenuButtonEntered += OnMenuButtonEntered;
        MenuBar.OnDeselect += RemoveSubMenu;

        // Any click on the bar asks UIManager to raise the menu above the rest of the UI.
        MenuBar.RegisterCallback((ClickEvent evt) =>
        {
            UIManager.BringMenuOnTop();
        });

        if (hideCollapseButtons)
            MenuBar.HideCollapseButtons();
        if (showStatusLabel)
            MenuBar.AddStatusLabel();

        document.panelSettings.targetDisplay = 0; // Target display
        // Set last, so it is true only once the bar, lists and caches all exist.
        Started = true;
    }

    #region BarFunction
    /// <summary>
    /// Every Add overload ends in Add(List, SubElement[]). String paths pass through
    /// ConvertPathToList, so a trailing slash is dropped, and plain string rows become SubElements
    /// with only id set.
    /// </summary>
    public bool Add(List<string> voice)
    {
        return Add(voice, new List<string>());
    }
    public bool Add(string path)
    {
        return Add(ConvertPathToList(path));
    }
    public bool Add(string path, List<string> subVoices)
    {
        return Add(ConvertPathToList(path), subVoices);
    }
    public bool Add(List<string> voice, List<string> subVoices)
    {
        return Add(voice, SubElementFromList(subVoices));
    }
    public bool Add(string path, Constants.SubElement[] subVoices)
    {
        return Add(ConvertPathToList(path), subVoices);
    }
    /// <summary>
    /// Adds or replaces the menu at voice with the given rows, and returns false only for an empty
    /// voice. One segment creates or replaces a top-level button. Longer paths first make sure each
    /// parent lists the next segment as a row, then store the last segment as a sub-menu element
    /// under the rest of the path. voice is shortened in place, so the caller's list loses its last
    /// entry.
    /// </summary>
    public bool Add(List<string> voice, params Constants.SubElement[] subVoices)
    {
        if (voice.Count == 0)
        {
            return false;
        }
        // The index only decides between create and replace; ReplaceMenuVoice looks the button up
        // again.
        int index = BaseMenuButtons.FindIndex(x => x.id == voice[0]);
        if (voice.Count == 1)
        {
            if (index < 0)
            {
                // Does not exists previous menu, creative new
                CreateNewMenuVoice(voice[0], subVoices);
            }
            else
            {
                // Exists previous menu with same name, replace old with new.
                ReplaceMenuVoice(voice[0], subVoices);
            }
            return true;
        }

        string subMenuVoice = "";
        string subMenupath = "";

        // Create subMenu if it doesn't exists.
        for (int i = 0; i < voice.Count - 1; i++)
        {
            // Trace for File/Open/Recent: i=0 checks that File lists row Open, and i=1 checks that
            // File/Open lists row Recent; a plain row is added where one is missing.
            // AddNewVoicesToSubMenu adds the row only when an element for that parent path is
            // already held, so a parent with no element of its own gets no row.
            List<string> temp = voice.GetRange(0, i + 1);
            subMenupath = string.Join(pathSeparator, temp);
            subMenuVoice = voice[i + 1];
            if (!HasRow(subMenupath, subMenuVoice))
                AddNewVoicesToSubMenu(subMenupath, new List<string>() { subMenuVoice });
        }

        // Splits the path: the last segment becomes the sub-menu id and the rest its parent path,
        // so File/Open/Recent gives id Recent under File/Open.
        subMenuVoice = voice[^1];
        voice.RemoveAt(voice.Count - 1);
        subMenupath = string.Join(pathSeparator, voice);

        // Replaces any earlier element with the same path and id, and flags the parent row as
        // opening a sub-menu only when rows were given.
        CreateNewSubMenu(subMenuVoice, subMenupath, subVoices);

        return true;
    }
    /// <summary>
    /// Empties a sub-menu by replacing it with no rows; CreateNewSubMenu then clears hasSubMenu on
    /// the parent row, so that row stops opening anything.
    /// </summary>
    public void Clear(string path)
    {
        Clear(ConvertPathToList(path));
    }
    public void Clear(List<string> voice)
    {
        Replace(voice, new List<string>());
    }
    public bool Remove(string path)
    {
        return Remove(ConvertPathToList(path));
    }
    /// <summary>
    /// A single segment drops a top-level button and rebuilds the bar. Longer paths go through
    /// SetStatusVoice with REMOVE_VOICE, which tries BaseMenuButtons before SubElements. Returns
    /// false for an empty list or an unknown top-level id.
    /// </summary>
    public bool Remove(List<string> voice)
    {
        if (voice.Count == 0)
        {
            return false;
        }

        if (voice.Count == 1)
        {
            // It is a menu Buttons
            int index = BaseMenuButtons.FindIndex(x => x.id == voice[0]);
            if (index < 0)
            {
                return false;
            }
            BaseMenuButtons.RemoveAt(index);
            UpdateVoices(true);
            return true;
        }

        return RemoveVoice(string.Join(pathSeparator, voice));

    }
    public void Replace(string path, List<string> subVoices)
    {
        Replace(ConvertPathToList(path), SubElementFromList(subVoices));
    }
    public void Replace(List<string> voice, List<string> subVoices)
    {
        Replace(voice, SubElementFromList(subVoices));
    }
    public void Replace(string path, Constants.SubElement[] subVoices)
    {
        Replace(ConvertPathToList(path), subVoices);
    }
    /// <summary>
    /// voice needs at least one entry, because its last entry is split off as the id; a single
    /// segment leaves an empty parent path. Any old element with that path and id is dropped, and
    /// CreateNewSubMenu adds the new one at the end of SubElements.
    /// </summary>
    public void Replace(List<string> voice, Constants.SubElement[] subVoices)
    {
        List<string> pSubPath = new List<string>(voice);
        pSubPath.RemoveAt(voice.Count - 1);
        string path = string.Join(pathSeparator, pSubPath);
        string id = voice[^1];

        int index = SubElements.FindIndex(x => x.path == path && x.id == id);
        if (index >= 0)
            SubElements.RemoveAt(index);

        CreateNewSubMenu(id, path, subVoices);

    }

    /// <summary>
    /// Each name becomes a plain row: no click event, not checkable, not checked, enabled, and no
    /// sub-menu. CreateNewSubMenu and AddNewVoicesToSubMenu convert names the same way.
    /// </summary>
    private void CreateNewMenuVoice(string newMenuVoice, List<string> subVoices, bool isdisabled = false)
    {
        List<Constants.SubElement> subMenuList = new List<Constants.SubElement>();
        foreach (string s in subVoices)
        {
            Constants.SubElement temp = new Constants.SubElement()
            {
                id = s,
                eventOnClick = null,
                hasSubMenu = false,
                isCheckable = false,
                isChecked = false,
                isDisabled = false,
            };
            subMenuList.Add(temp);
        }
        CreateNewMenuVoice(newMenuVoice, subMenuList.ToArray());
    }
    /// <summary>
    /// Appends the button at the end of the bar, then rebuilds the cache and the bar's buttons.
    /// </summary>
    private void CreateNewMenuVoice(string newMenuVoice, Constants.SubElement[] subVoices, bool isdisabled = false)
    {

        BaseMenuButtons.Add(new Constants.Element()
        {
            id = newMenuVoice,
            path = "",
            isDisabled = isdisabled,
            subElements = subVoices
        });

        UpdateVoices(true);
    }
    /// <summary>
    /// Keeps the button's place in the bar by inserting the new element at the old index; an id
    /// that is not found falls back to appending.
    /// </summary>
    private void ReplaceMenuVoice(string menuVoice, Constants.SubElement[] subVoices, bool isdisabled = false)
    {
        int index = BaseMenuButtons.FindIndex(x => x.id == menuVoice);
        if (index >= 0)
        {
            BaseMenuButtons.RemoveAt(index);
            BaseMenuButtons.Insert(index, new Constants.Element()
            {
                id = menuVoice,
                path = "",
                isDisabled = isdisabled,
                subElements = subVoices
            });
            UpdateVoices(true);
        }
        else
            CreateNewMenuVoice(menuVoice, subVoices, isdisabled);
    }

    /// <summary>
    /// The new element always goes to the end of SubElements. The parent row's hasSubMenu is set
    /// from whether any rows were given. That call runs SetStatusVoice, which rebuilds the cache of
    /// the list holding the parent row, and the closing UpdateVoices(false) brings the new element
    /// into SubElementsDict. Example: (Open, File, two rows) sets hasSubMenu on row Open of the
    /// File button, whose full path is File/Open.
    /// </summary>
    private void CreateNewSubMenu(string subMenuVoice, string subMenuPath, Constants.SubElement[] subVoices, bool isdisabled = false)
    {
        int index = SubElements.FindIndex(x => x.path == subMenuPath && x.id == subMenuVoice);
        if (index >= 0)
        {
            SubElements.RemoveAt(index);
        }
        SubElements.Add(new Constants.Element()
        {
            id = subMenuVoice,
            path = subMenuPath,
            isDisabled = isdisabled,
            subElements = subVoices
        });

        if (subVoices.Length > 0)
            EnableSubMenu(subMenuPath + pathSeparator + subMenuVoice);
        else
            DisableSubMenu(subMenuPath + pathSeparator + subMenuVoice);
        UpdateVoices(false);
    }
    private void CreateNewSubMenu(string subMenuVoice, string subMenuPath, List<string> subVoices)
    {
        List<Constants.SubElement> subMenuList = new List<Constants.SubElement>();
        foreach (string s in subVoices)
        {
            Constants.SubElement temp = new Constants.SubElement()
            {
                id = s,
                eventOnClick = null,
                hasSubMenu = false,
                isCheckable = false,
                isChecked = false,
                isDisabled = false,
            };
            subMenuList.Add(temp);
        }
        CreateNewSubMenu(subMenuVoice, subMenuPath, subMenuList.ToArray());
    }
    private void AddNewVoicesToSubMenu(string path, List<string> newSubVoices)
    {
        List<Constants.SubElement> subMenuList = new List<Constants.SubElement>();
        foreach (string s in newSubVoices)
        {
            Constants.SubElement temp = new Constants.SubElement()
            {
                id = s,
                eventOnClick = null,
                hasSubMenu = false,
                isCheckable = false,
                isChecked = false,
                isDisabled = false,
            };
            subMenuList.Add(temp);
        }
        AddNewVoicesToSubMenu(path, subMenuList.ToArray());
    }
    /// <summary>
    /// Both lists are tried independently; each one holding a match gets the rows, and only the
    /// lists that changed have their caches rebuilt.
    /// </summary>
    private void AddNewVoicesToSubMenu(string path, Constants.SubElement[] newSubVoices)
    {
        if (Adding(path, ref BaseMenuButtons, newSubVoices))
            UpdateVoices(true);

        if (Adding(path, ref SubElements, newSubVoices))
            UpdateVoices(false);
    }
    /// <summary>
    /// Finds the last element whose id equals path and, only if there is none, the last element
    /// whose path/id equals path. A top-level button matches by id, since its empty path makes
    /// path/id begin with a slash. The new rows go after the existing ones with no duplicate check.
    /// The list is then rebuilt with that one element replaced. Returns false and leaves the list
    /// alone when nothing matches.
    /// </summary>
    private bool Adding(string path, ref List<Constants.Element> list, Constants.SubElement[] newSubVoices)
    {
        int index;

        // A bare id matches at any depth, so path Open can hit the element under File or the one
        // under Edit, whichever comes last.
        if ((index = list.FindLastIndex(b => b.id == path)) > -1 ||
            (index = list.FindLastIndex(b => b.path + pathSeparator + b.id == path)) > -1)
        {
            List<Constants.Element> CopyElement = new List<Constants.Element>();
            List<Constants.SubElement> SubOfSubElement = new List<Constants.SubElement>();
            for (int i = 0; i < list.Count; i++)
            {
                if (i == index)
                {
                    for (int j = 0; j < list[i].subElements.Length; j++)
                    {
                        SubOfSubElement.Add(list[i].subElements[j]);
                    }
                    for (int j = 0; j < newSubVoices.Length; j++)
                    {
                        SubOfSubElement.Add(newSubVoices[j]);
                    }
                    Constants.Element temp = new Constants.Element()
                    {
                        id = list[i].id,
                        isDisabled = list[i].isDisabled,
                        path = list[i].path,
                        subElements = SubOfSubElement.ToArray()
                    };
                    CopyElement.Add(temp);
                }
                else
                {
                    CopyElement.Add(list[i]);
                }
            }
            // The old List object is cleared, then the field passed by ref is pointed at the
            // rebuilt copy.
            list.Clear();
            list = CopyElement;
            return true;
        }
        return false;
    }

    /// <summary>
    /// An empty path gives false; otherwise removal runs as a REMOVE_VOICE change, so
    /// SetStatusVoice picks the list and rebuilds its cache.
    /// </summary>
    private bool RemoveVoice(string menuVoiceToRemove)
    {
        if (menuVoiceToRemove.Length == 0)
        {
            return false;
        }

        // Is not a Voice, it is a SubElement, changing property
        return SetStatusVoice(menuVoiceToRemove, PropertyToChange.REMOVE_VOICE);
    }
    /// <summary>
    /// Removes two kinds of match for a full path: the element whose own path/id equals it, and the
    /// row whose parent path plus row id equals it. Example: File/Open/Recent matches the element
    /// (path File/Open, id Recent) and also row Recent of the element (path File, id Open), so both
    /// go. Returns true only when a row was taken out; removing a whole element alone does not make
    /// the result true.
    /// </summary>
    private bool Remove(string voiceToRemove, ref List<Constants.Element> list)
    {
        List<Constants.Element> ListToReturn = new List<Constants.Element>();
        string last = voiceToRemove.Substring(voiceToRemove.LastIndexOf('/') + 1);

        // An id of -1 marks that no element has matched yet.
        Constants.Element ElementToRemove = new Constants.Element() { id = "-1" };
        bool changed = false;
        bool changedSub = false;

        foreach (Constants.Element e in list)
        {
            if (e.id == last)
            {
                string path = "";
                // Top-level elements have an empty path, so their full path is just the id, with
                // no leading slash.
                if (e.path != "")
                    path = e.path + pathSeparator;
                path += e.id;
                if (string.Equals(path, voiceToRemove))
                {
                    ElementToRemove = e;
                }
            }
            if (e.subElements.Length > 0)
            {
                for (int i = 0; i < e.subElements.Length; i++)
                {
                    string path = "";
                    if (e.path != "")
                        path = e.path + pathSeparator;
                    path += e.id + pathSeparator + e.subElements[i].id;
                    if (string.Equals(path, voiceToRemove ?? ""))
                    {
                        // A copy of the rows without index i. The list is then rebuilt from the
                        // current list with this element swapped for the trimmed copy.
                        Constants.SubElement[] subElement = e.subElements.Where((source, index) => index != i).ToArray();
                        int indexcopy = list.IndexOf(e);
                        Constants.Element copy = new Constants.Element()
                        {
                            id = list[indexcopy].id,
                            isDisabled = list[indexcopy].isDisabled,
                            path = list[indexcopy].path,
                            subElements = subElement
                        };

                        for (int j = 0; j < list.Count; j++)
                        {
                            if (j == indexcopy)
                            {
                                ListToReturn.Add(copy);
                            }
                            else
                            {
                                ListToReturn.Add(list[j]);
                            }
                        }
                        changed = true;
                    }
                }
            }
        }
        // The rebuilt list is swapped in before the element is removed, so the removal acts on the
        // list the field now holds.
        if (changed)
        {
            list.Clear();
            list = ListToReturn;
        }

        // List.Remove compares by equality with the matched element and takes out the first equal
        // entry.
        if (ElementToRemove.id != "-1")
        {
            list.Remove(ElementToRemove);
        }

        if (changed || changedSub)
            return true;
        return false;
    }

    /// <summary>
    /// BaseMenuButtons is tried first and SubElements only if it found nothing, so a path matching
    /// in both lists is changed in the top-level list only. The list that changed has its cache
    /// rebuilt, and the bar as well when it was BaseMenuButtons. Returns whether anything matched.
    /// </summary>
    private bool SetStatusVoice(string voiceSubMenu, PropertyToChange property, bool value = false, UnityEvent<Constants.SubElement> eventToAdd = null)
    {
        if (FindAndChange(voiceSubMenu, ref BaseMenuButtons, value, property, eventToAdd))
        {
            UpdateVoices(true);
            return true;
        }
        else if (FindAndChange(voiceSubMenu, ref SubElements, value, property, eventToAdd))
        {
            UpdateVoices(false);
            return true;
        }
        return false;
    }
    /// <summary>
    /// voice is either a bare element id or a row's full path made of the parent path, the element
    /// id and the row id.
    /// </summary>
    private bool FindAndChange(string voice, ref List<Constants.Element> list, bool value, PropertyToChange property, UnityEvent<Constants.SubElement> eventToAdd = null)
    {
        if (property == PropertyToChange.REMOVE_VOICE)
        {
            if (Remove(voice, ref list))
                return true;
            else
                return false;
        }
        // An element whose id equals voice wins over any row. Only IS_DISABLED changes it; other
        // properties write it back unchanged yet still return true, so rows are never searched for
        // that voice.
        int index = list.FindLastIndex(b => b.id == voice);
        if (index > -1)
        {
            Constants.Element e = list[index];
            switch (property)
            {
                case PropertyToChange.IS_DISABLED:
                    e.isDisabled = value;
                    break;

                default:
                    break;
            }

            // Stores the edited copy back into the list slot.
            list[index] = e;
            return true;
        }
        else
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].subElements.Length > 0)
                {
                    for (int j = 0; j < list[i].subElements.Length; j++)
                    {
                        // For the element (File, Open) and row Recent the path is
                        // File/Open/Recent; for the top-level File and row Open it is File/Open.
                        string path = "";
                        if (list[i].path != "")
                            path = list[i].path + pathSeparator;
                        path += list[i].id + pathSeparator + list[i].subElements[j].id;
                        if (string.Equals(path, voice ?? ""))
                        {
                            Constants.SubElement sub = list[i].subElements[j];
                            switch (property)
                            {
                                case PropertyToChange.HAS_SUBMENU:
                                    sub.hasSubMenu = value;
                                    break;
                                case PropertyToChange.IS_CHECKABLE:
                                    sub.isCheckable = value;
                                    // Turning checkability off also unchecks the row, so a row
                                    // that is not checkable never stays checked.
                                    if (!value)
                                        sub.isChecked = value;
                                    break;
                                case PropertyToChange.IS_CHECKED:
                                    sub.isChecked = value;
                                    break;

                                case PropertyToChange.IS_DISABLED:
                                    sub.isDisabled = value;
                                    break;

                                case PropertyToChange.ADD_EVENT:
                                    sub.eventOnClick = eventToAdd;
                                    break;

                                case PropertyToChange.REMOVE_EVENT:
                                    sub.eventOnClick = null;
                                    break;

                                default:
                                    break;
                            }

                            // Written into the row array the list entry refers to, so the list
                            // itself is not rebuilt. Only the first matching row is changed.
                            list[i].subElements[j] = sub;
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// List overloads join segments with the separator, while string overloads only drop one
    /// trailing separator. The event is kept on the row and handed to SubMenuElement each time a
    /// drop-down is built.
    /// </summary>
    public void AddEventOnClick(List<string> voiceSubMenu, UnityEvent<Constants.SubElement> eventToAdd)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.ADD_EVENT, false, eventToAdd);
    }
    public void AddEventOnClick(string voiceSubMenu, UnityEvent<Constants.SubElement> eventToAdd)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.ADD_EVENT, false, eventToAdd);
    }

    public void RemoveEventOnClick(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.REMOVE_EVENT);
    }
    public void RemoveEventOnClick(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.REMOVE_EVENT);
    }

    public void EnableSubMenu(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.HAS_SUBMENU, true);
    }
    public void EnableSubMenu(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.HAS_SUBMENU, true);
    }

    public void DisableSubMenu(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.HAS_SUBMENU, false);
    }
    public void DisableSubMenu(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.HAS_SUBMENU, false);
    }

    public void EnableIsCheckable(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_CHECKABLE, true);
    }
    public void EnableIsCheckable(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.IS_CHECKABLE, true);
    }

    public void DisableIsCheckable(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_CHECKABLE, false);
    }
    public void DisableIsCheckable(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.IS_CHECKABLE, false);
    }

    /// <summary>
    /// Unlike the other list overloads, each entry here is a whole path of its own, so [File/A,
    /// File/B] checks two rows.
    /// </summary>
    public void EnableIsChecked(List<string> voiceSubMenu)
    {
        foreach (var item in voiceSubMenu)
        {
            EnableIsChecked(item);
        }
    }
    public void EnableIsChecked(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.IS_CHECKED, true);
    }

    /// <summary>
    /// As with EnableIsChecked, each entry is a whole path, not one segment.
    /// </summary>
    public void DisableIsChecked(List<string> voiceSubMenu)
    {
        foreach (var item in voiceSubMenu)
        {
            DisableIsChecked(item);
        }
    }
    public void DisableIsChecked(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.IS_CHECKED, false);
    }

    public void DisableVoice(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_DISABLED, true);
    }
    public void DisableVoice(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.IS_DISABLED, true);
    }

    /// <summary>
    /// Relies on the default value false, which clears isDisabled.
    /// </summary>
    public void EnableVoice(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_DISABLED);
    }
    public void EnableVoice(string voiceSubMenu)
    {
        SetStatusVoice(ValidatePath(voiceSubMenu), PropertyToChange.IS_DISABLED);
    }

    #endregion

    #region BarAction

    public event System.Action<string> OnSubMenuRowClicked;
    public event System.Action<bool, string> OnSubMenuRowCheckClicked;

    /// <summary>
    /// Opens the button's drop-down and arms GetClick, so the next press outside it closes it in
    /// Update.
    /// </summary>
    public void OnMenuButtonClicked(string id, VisualElement button)
    {
        ShowSubMenu(id, button);

        GetClick = true;
    }

    /// <summary>
    /// Hovering only switches menus while one is already open; with none open, moving over the bar
    /// opens nothing.
    /// </summary>
    public void OnMenuButtonEntered(string id, VisualElement button)
    {
        if (SubMenuFather == null)
            return;

        RemoveSubMenu();

        ShowSubMenu(id, button);
    }

    #endregion

    #region MenuBarFunction

    public void SetStatusLabel(string value)
    {
        MenuBar.SetStatusLabel(value);
    }
    /// <summary>
    /// Sets the visibility of the menubar.
    /// </summary>
    /// <param name="hide">True - Hide visiblity.</param>
    public void Hide(bool hide)
    {
        MenuBar.Hide(hide);
    }
    /// <summary>
    /// Sets the collapse state of the menubar.
    /// </summary>
    /// <param name="collapse">True - Collapse menubar.</param>
    public void Collapse(bool collapse)
    {
        MenuBar.Collapse(collapse);
    }
    /// <summary>
    /// Set the VisualElement sortingOrder of the menubar.
    /// </summary>
    /// <param name="index">Index of the order.</param>
    public void SetSort(int index)
    {
        document.sortingOrder = index;
    }
    /// <summary>
    /// Does nothing when no drop-down is open; otherwise detaches it from the root and forgets it.
    /// </summary>
    public void RemoveSubMenu()
    {
        if (SubMenuFather != null)
        {
            document.rootVisualElement.Remove(SubMenuFather);
            SubMenuFather = null;
        }
    }
    /// <summary>
    /// Rebuilds one cache from scratch. Each row's path is set to its parent's full path, and the
    /// row is stored under path/id, e.g. row Recent of the element (File, Open) under
    /// File/Open/Recent. Top-level ids must be unique, since Dictionary.Add throws on a repeated
    /// key; a repeated sub-menu key is overwritten instead, so the last element wins. For the top
    /// level it also hands BaseMenuButtons to the bar, which recreates its buttons.
    /// </summary>
    private void UpdateVoices(bool isMenuVoice)
    {
        List<string> longestPath = new List<string>();
        List<Constants.Element> list = new List<Constants.Element>();

        if (isMenuVoice)
        {
            BaseMenuButtonsDict.Clear();
            list = BaseMenuButtons;
        }
        else
        {
            SubElementsDict.Clear();
            list = SubElements;
        }

        foreach (Constants.Element element in list)
        {
            SubElementDictionary subElementDictionary = new SubElementDictionary();
            longestPath.Add(element.id);
            for (int i = 0; i < element.subElements.Length; i++)
            {
                Constants.SubElement subElement = element.subElements[i];
                // A top-level element has an empty path, so its rows get the bare element id as
                // their path: File, not /File.
                if (element.path != "")
                    subElement.path = element.path + pathSeparator + element.id;
                else
                    subElement.path = element.id ?? "";

                subElementDictionary.Add(subElement.path + pathSeparator + subElement.id, subElement);
            }
            if (isMenuVoice)
                BaseMenuButtonsDict.Add(element.id ?? "", subElementDictionary);
            else
            {
                // The key is File/Open for the element (path File, id Open); PrepareListOfSubMenu
                // looks sub-menus up in this form.
                string key = element.path + pathSeparator + element.id;
                if (SubElementsDict.ContainsKey(key))
                    SubElementsDict[key] = subElementDictionary;
                else
                    SubElementsDict.Add(element.path + pathSeparator + element.id, subElementDictionary);
            }
        }
        if (isMenuVoice)
            MenuBar.AddNewButtonsToBar(BaseMenuButtons);
    }
    /// <summary>
    /// Builds the drop-down for a top-level id, places it under the button using the bar height,
    /// and records it as the open one.
    /// </summary>
    private void ShowSubMenu(string id, VisualElement button)
    {
        List<SubMenuElement> list = PrepareListOfSubMenu(true, id);
        UI_SubMenu subMenu = SettingSubMenu(id, list, button);
        subMenu.SetSubMenuPosition(button, null, MenuBar.resolvedStyle.height, true);
        document.rootVisualElement.Add(subMenu);
        SubMenuFather = subMenu;
    }
    /// <summary>
    /// Hovering a row without a sub-menu closes any open child of that drop-down. A row with one
    /// gets a child built from SubElementsDict under id, placed beside the parent's container and
    /// level with the row.
    /// </summary>
    private void OnSubMenuButtonHover(UI_SubMenu fromSubMenu, VisualElement row, string id, bool hasSubMenu)
    {
        if (!hasSubMenu)
        {
            fromSubMenu.SetSubMenuChild(null);
            return;
        }

        List<SubMenuElement> list = PrepareListOfSubMenu(false, id);
        UI_SubMenu subMenu = SettingSubMenu(id, list, fromSubMenu.Q("SubMenuContainer"));
        subMenu.SetSubMenuPosition(fromSubMenu.Q("SubMenuContainer"), row, MenuBar.resolvedStyle.height, false);

        fromSubMenu.SetSubMenuChild(subMenu);
    }
    /// <summary>
    /// An unknown id yields an empty list instead of throwing, and a null id is looked up as the
    /// empty key.
    /// </summary>
    private List<SubMenuElement> PrepareListOfSubMenu(bool isForMenuButton, string id)
    {
        Constants.SubElement[] temp = new Constants.SubElement[0];
        if (isForMenuButton)
        {
            if (BaseMenuButtonsDict.ContainsKey(id ?? ""))
                temp = BaseMenuButtonsDict[id ?? ""].GetSubElements();
        }
        else
        {
            if (SubElementsDict.ContainsKey(id ?? ""))
                temp = SubElementsDict[id ?? ""].GetSubElements();
        }

        List<SubMenuElement> tempList = new List<SubMenuElement>();
        for (int i = 0; i < temp.Length; i++)
        {
            SubMenuElement el =
                    new SubMenuElement(
                    temp[i].id,
                    temp[i].path,
                    temp[i].isDisabled,
                    temp[i].eventOnClick,
                    temp[i].isCheckable,
                    temp[i].hasSubMenu,
                    temp[i].isChecked);
            tempList.Add(el);
        }
        return tempList;
    }
    /// <summary>
    /// Wires each new drop-down back to the controller. Hovering opens nested menus through
    /// OnSubMenuButtonHover, and pointer enter and leave toggle GetClick. Any row click or check
    /// click raises the public event and then closes the whole menu.
    /// </summary>
    private UI_SubMenu SettingSubMenu(string id, List<SubMenuElement> subMenuList, VisualElement fromVisualElement)
    {
        UI_SubMenu subMenu = new UI_SubMenu
        {
            name = id
        };

        subMenu.AddButtonsToSubMenu(subMenuList);

        subMenu.OnMouseOnSubMenuExtendible += (fromSubMenu, row, id, hasSubMenu) =>
        {
            OnSubMenuButtonHover(fromSubMenu, row, id, hasSubMenu);
        };

        subMenu.OnEnterMouse += () =>
        {
            GetClick = false;
        };
        subMenu.OnLeaveMouse += () =>
        {
            GetClick = true;
        };

        subMenu.OnSubMenuRowClicked += (subMenuName) =>
        {
            OnSubMenuRowClicked?.Invoke(subMenuName);
            RemoveSubMenu();
        };

        // The check state is stored in BaseMenuButtons or SubElements and the caches rebuilt from
        // them, so it survives later rebuilds of the bar.
        subMenu.OnSubMenuRowCheckClicked += (isChecked, subMenuName, fatherName) =>
        {
            // subMenuName has to be the row's full path for SetStatusVoice to find the row.
            SetStatusVoice(subMenuName, PropertyToChange.IS_CHECKED, isChecked);

            OnSubMenuRowCheckClicked?.Invoke(isChecked, subMenuName);
            RemoveSubMenu();
        };
        return subMenu;
    }
    #endregion

    #region Utlis
    /// <summary>
    /// Searches both lists for an element matching path by bare id or by path/id, then checks its
    /// rows for id. Because of the bare-id test, path Open also matches an Open element under any
    /// parent.
    /// </summary>
    private bool HasRow(string path, string id)
    {
        foreach (Constants.Element e in BaseMenuButtons.Concat(SubElements))
            if ((e.id == path || e.path + pathSeparator + e.id == path) && e.subElements.Any(s => s.id == id))
                return true;
        return false;
    }
    private List<Constants.Element> ConvertArrayToList(Constants.Element[] array)
    {
        return array.ToList();
    }
    /// <summary>
    /// Only id is assigned in each slot; every other field keeps its default value.
    /// </summary>
    private Constants.SubElement[] SubElementFromList(List<string> list)
    {
        Constants.SubElement[] temp = new Constants.SubElement[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            temp[i].id = list[i];
        }
        return temp;
    }
    /// <summary>
    /// File/Open/ becomes [File, Open]; an inner empty segment, as in File//Open, stays as an empty
    /// entry.
    /// </summary>
    private List<string> ConvertPathToList(string path)
    {
        path = ValidatePath(path);
        return path.Split(pathSeparator).ToList();
    }
    /// <summary>
    /// Drops only one trailing separator: File/ gives File, and File// gives File/. path must be
    /// non-empty, because path[^1] on an empty string throws.
    /// </summary>
    private string ValidatePath(string path)
    {
        if (path[^1] == pathSeparator)
            path = path.Remove(path.Length - 1);
        return path;
    }
    #endregion

    // Update is called once per frame
    private void Update()
    {
        // Closes the open drop-down on any left press while GetClick is armed; presses inside a
        // sub-menu do not close it, because its pointer-enter handler clears GetClick.
        if (GetClick)
            if (Input.GetMouseButtonDown(0))
                RemoveSubMenu();
    }
}
