/*
 * Builds the application's menu bar from a tree of labelled nodes and sends clicks on menu entries
 * back to actions. Init must run first: it finds the MenuBarController, builds the tree, pushes
 * its first two levels to the controller, and then adds leaf entries that exist only in the
 * controller. Every second-level click goes through one event on the root node to
 * OnMenuVoiceClicked. That method walks the tree by label and runs the matched node's action. The
 * remaining public methods enable or disable groups of top-level menus, or attach handlers to
 * recent-environment entries.
 */
using static IVE_Main;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Events;


public static class BaseMenu
{
    /// <summary>
    /// A node in the menu tree. The label in voice is the key used both for lookups and for
    /// controller paths, so labels must be unique among siblings or Find returns the first match.
    /// </summary>
    private class MenuTree
    {
        public string voice;
        public MenuTree parent;
        public Action open;
        public Action<string> openArg;
        public List<MenuTree> children = new List<MenuTree>();
        public UnityEvent<Constants.SubElement> OnClick = new UnityEvent<Constants.SubElement>();

        /// <summary>
        /// Adding the node to the parent's list here is what makes children[Count - 1] refer to the
        /// node just created, which Init relies on when it assigns actions.
        /// </summary>
        public MenuTree(string v, MenuTree p = null)
        {
            voice = v;
            if(p != null)
            {
                p.children.Add(this);
            }
        }

        /// <summary>
        /// Returns the labels of the direct children in insertion order, which becomes the order of
        /// the entries in the controller.
        /// </summary>
        public List<string> Children()
        {
            var list = new List<string>();
            foreach (var c in children)
                list.Add(c.voice);
            return list;
        }


        /// <summary>
        /// Called on the root. Each child becomes a top-level menu listing its children's labels.
        /// Each grandchild path, such as Environment/Save, gets this node's OnClick event, so all
        /// second-level clicks share the one listener added in Init. Nodes below the second level
        /// are not registered.
        /// </summary>
        public void ToController()
        {
            foreach (var child in children)
            {
                BaseMenu.controller.Add(child.voice, child.Children());
                foreach (var childchild in child.children)
                    BaseMenu.controller.AddEventOnClick(new List<string> { child.voice, childchild.voice }, OnClick);
            }
        }
    }

    /// <summary>
    /// Replaced by a fresh root in Init. Until Init runs, OnMenuVoiceClicked finds no children.
    /// </summary>
    private static MenuTree Menu = new MenuTree("ROOT");
    private static List<string> FrameRateList = new List<string> { "Film HDV: 24", "Film HDV NTSC: 23.98", "PAL HD: 25", "NTSC HD: 29.97", "NTSC HD early black and white: 30", "PAL HD: 50", "NTSC HD: 59.94", "HD: 60" };
    private static List<string> NdiResolution = new List<string> { "800x600", "1280x720", "1366x768", "1600x900", "1920x1080", "2560x1440", "3840x2160" };
    private static MenuBarController controller;

    /// <summary>
    /// Prefixes each frame-rate label with its menu path, giving for example "Settings/Frame
    /// Rate/PAL HD: 25".
    /// </summary>
    public static List<string> FrameRateListPath()
    {
        List<string> list = new List<string>();
        foreach (string frame in FrameRateList)
        {
            list.Add("Settings" + '/' + "Frame Rate" + '/' + frame);
        }

        return list;
    }

    /// <summary>
    /// Same pattern for resolutions, giving for example "Settings/NDI Resolution/1920x1080".
    /// </summary>
    public static List<string> NdiResolutionPath()
    {
        List<string> list = new List<string>();
        foreach (string frame in NdiResolution)
        {
            list.Add("Settings" + '/' + "NDI Resolution" + '/' + frame);
        }

        return list;
    }

    public static void Init()
    {

        // Searches the siblings and children of the ActionManager's parent object. If no
        // controller is found, the method returns before building anything, and every later call
        // that uses controller will fail.
        controller = ActionManager.Instance.transform.parent.GetComponentInChildren<MenuBarController>();
        if (controller == null)
        {
            Engine.ShowError("Could not find MenuBarController component in UI GameObject");
            return;
        }

        Menu = new MenuTree("");
        Menu.OnClick.AddListener(OnMenuVoiceClicked);
        {
            var Environment = new MenuTree("Environment", Menu);
            new MenuTree("Open", Environment);
            // The node created on the line above is the last child, so this attaches the Open
            // action to the "Open" entry. The same pattern follows each action-bearing node below.
            Environment.children[Environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.Open;
            // Recent has no action of its own. Its entries are attached later by
            // UpdateEnvironmentRecent.
            new MenuTree("Recent", Environment);
            new MenuTree("Save", Environment);
            Environment.children[Environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.Save;
            new MenuTree("Save As", Environment);
            Environment.children[Environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.SaveAs;
            new MenuTree("Export", Environment);
            Environment.children[Environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.Export;
            new MenuTree("Exit", Environment);
            Environment.children[Environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.Exit;
        }
        {
            // Tools has no child nodes in the tree, so ToController registers it with an empty
            // list. Its checkable items are added straight to the controller further down.
            var Tools = new MenuTree("Tools", Menu);
        }
        {
            var Settings = new MenuTree("Settings", Menu);
            new MenuTree("Frame Rate", Settings);
            new MenuTree("Camera Device", Settings);
            new MenuTree("Chroma Key", Settings);
            new MenuTree("Voice Command List", Settings);
            new MenuTree("User Interface", Settings);
            new MenuTree("Shortcuts", Settings);
            new MenuTree("Miscellaneous", Settings);
            Settings.children[Settings.children.Count - 1].open = ActionManager.Instance.MiscellaneousAction.Open;
        }
        {
            var Help = new MenuTree("Help", Menu);
            new MenuTree("User Manual", Help);
            new MenuTree("About", Help);
        }

        // Must run after the whole tree is built, because it reads the children lists only once.
        Menu.ToController();

        // The frame-rate entries are third-level items that exist only in the controller. A click
        // on one finds no matching node in OnMenuVoiceClicked.
        var rate = new List<Constants.SubElement>();
        foreach (string frame in FrameRateList)
        {
            rate.Add(new Constants.SubElement { id = frame, isCheckable = true });
        }
        controller.Add(new List<string> { "Settings", "Frame Rate" }, rate.ToArray());

        controller.Add(new List<string> { "Tools" }, new Constants.SubElement
        {
            id = "Kinect View",
            isCheckable = true
        }
        , new Constants.SubElement
        {
            id = "Flip Swipe Gesture",
            isCheckable = true
        }
         );

        controller.Add(new List<string> { "Settings", "User Interface" }, new Constants.SubElement
        {
            id = "Style",
        }, new Constants.SubElement
        {
            id = "Size"
        }
        );

        // Dark starts checked, and Light is present but disabled.
        controller.Add(new List<string> { "Settings", "User Interface", "Style" }, new Constants.SubElement
        {
            id = "Dark",
            isCheckable = true,
            isChecked = true,
        }, new Constants.SubElement
        {
            id = "Light",
            isCheckable = true,
            isDisabled = true
        });

        controller.Add(new List<string> { "Settings", "User Interface", "Size" }, new Constants.SubElement
        {
            id = "1",
            isCheckable = true
        }, new Constants.SubElement
        {
            id = "2",
            isCheckable = true
        }, new Constants.SubElement
        {
            id = "3",
            isCheckable = true
        }, new Constants.SubElement
        {
            id = "4",
            isCheckable = true
        }, new Constants.SubElement
        {
            id = "5",
            isCheckable = true
        });

        // Checks the size entry that matches the stored setting. For example, a UI_Size of 3
        // yields the path "Settings/User Interface/Size/3".
        controller.EnableIsChecked("Settings" + '/' + "User Interface" + '/' + "Size" + '/' + MiscellaneousData.UI_Size);
    }
    /// <summary>
    /// One event with one listener is shared by all recent entries, so each entry opens the
    /// environment whose label it carries. It goes through the controller held by
    /// ActionManager.Instance.MenuBarAction rather than the static field.
    /// </summary>
    public static void UpdateEnvironmentRecent(List<string> list)
    {
        var evt = new UnityEvent<Constants.SubElement>();
        evt.AddListener(OnEnvironmentRecent);

        foreach (var name in list)
        {
            ActionManager.Instance.MenuBarAction.controller.AddEventOnClick(new List<string> { "Environment", "Recent", name }, evt);
        }
    }

    /// <summary>
    /// Treats element.path as the clicked entry's parent path and element.id as its label. For
    /// example, path "Environment" with id "Save" walks Root → Environment → Save. Any label that
    /// is not found ends the method without doing anything.
    /// </summary>
    private static void OnMenuVoiceClicked(Constants.SubElement element)
    {

        var path = element.path.Split('/');

        var e = Menu.children.Find(x => x.voice == path[0]);
        if (e == null)
            return;
        for (int i = 1; i < path.Length; ++i)
        {
            e = e.children.Find(x => x.voice == path[i]);
            if (e == null)
                return;
        }
        e = e.children.Find(x => x.voice == element.id);
        if (e == null)
            return;

        // Some Settings and Help entries open windows directly. The node's own actions still run
        // afterwards.
        switch (path[0])
        {
            case "Settings":
                if (element.id == "Camera Device")
                    UIManager.ShowAndInitializeWindow<PlayerCameraDeviceController, bool>(false, false);
                else if (element.id == "Chroma Key")
                {
                    ActionManager.Instance.ChromaKeyAction.Open();
                }
                else if (element.id == "Voice Command List")
                    UIManager.ShowAndInitializeWindow<VoiceCommandController, bool>(false, false);
                else if (element.id == "Shortcuts")
                    UIManager.ShowAndInitializeWindow<ShortcutsController, bool>(false, false);
                break;
            case "Help":
                // Hands a fixed manual location to Process.Start.
                if (element.id == "User Manual")
                    System.Diagnostics.Process.Start("https://manuals.example/manuals/1/html");
                else if (element.id == "About")
                    UIManager.ShowAndInitializeWindow<AboutController, bool>(false, false);
                break;
            default:
                break;
        }
        // Runs after the switch, so an entry like Settings/Miscellaneous is handled only by the
        // action assigned in Init. Nodes without an action do nothing here.
        e.open?.Invoke();
        e.openArg?.Invoke(element.id);
    } // OnMenuVoiceClicked()

    private static void OnEnvironmentRecent(Constants.SubElement element)
    {
        ActionManager.Instance.EnvironmentAction.Open(element.id);
    } // OnEnvironmentRecent()

    /// <summary>
    /// The exact inverse of EnableBookVoice. It disables the Book save, export and close entries
    /// and re-enables the other top-level menus.
    /// </summary>
    public static void DisableBookVoice()
    {
        controller.DisableVoice(new List<string> { "Book", "Save" });
        controller.DisableVoice(new List<string> { "Book", "Save as" });
        controller.DisableVoice(new List<string> { "Book", "Export" });
        controller.DisableVoice(new List<string> { "Book", "Close" });

        controller.EnableVoice(new List<string> { "Environment" });
        controller.EnableVoice(new List<string> { "Set Up" });
        controller.EnableVoice(new List<string> { "Chart" });
        controller.EnableVoice(new List<string> { "Tools" });
        controller.EnableVoice(new List<string> { "Settings" });
    } // DisableBookVoice()

    /// <summary>
    /// Enables the Book file entries and disables the other top-level menus. Environment is
    /// disabled here too, unlike in DisableNoSceneVoice.
    /// </summary>
    public static void EnableBookVoice()
    {
        controller.EnableVoice(new List<string> { "Book", "Save" });
        controller.EnableVoice(new List<string> { "Book", "Save as" });
        controller.EnableVoice(new List<string> { "Book", "Export" });
        controller.EnableVoice(new List<string> { "Book", "Close" });

        controller.DisableVoice(new List<string> { "Environment" });
        controller.DisableVoice(new List<string> { "Set Up" });
        controller.DisableVoice(new List<string> { "Chart" });
        controller.DisableVoice(new List<string> { "Tools" });
        controller.DisableVoice(new List<string> { "Settings" });

    } // EnableBookVoice()

    /// <summary>
    /// Disables every top-level menu named here except Environment, which stays usable.
    /// </summary>
    public static void DisableNoSceneVoice()
    {
        controller.DisableVoice(new List<string> { "Set Up" });

        controller.DisableVoice(new List<string> { "Book" });
        controller.DisableVoice(new List<string> { "Chart" });
        controller.DisableVoice(new List<string> { "Tools" });
        controller.DisableVoice(new List<string> { "Settings" });
    }

    /// <summary>
    /// Re-enables the same five menus that DisableNoSceneVoice disables.
    /// </summary>
    public static void EnableNoSceneVoice()
    {

        controller.EnableVoice(new List<string> { "Set Up" });

        controller.EnableVoice(new List<string> { "Book" });
        controller.EnableVoice(new List<string> { "Chart" });
        controller.EnableVoice(new List<string> { "Tools" });
        controller.EnableVoice(new List<string> { "Settings" });
    }

} // BaseMenu
