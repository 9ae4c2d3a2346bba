/*
 * Keeps a single scene-wide instance and opens the tree window. Awake keeps the first instance to
 * wake and destroys the GameObjects of any later ones, so Instance is null until one has awoken.
 * The Path constants expose fixed category names. Open fetches the window controller, rebuilds its
 * tree, then shows it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TreeAction : MonoBehaviour {

    private static TreeAction _instance;

    public static TreeAction Instance {
        get { return _instance; }
    }

    void Awake () {
        // A duplicate destroys its whole GameObject and returns early, so it never replaces the
        // existing _instance.
        if (_instance != null && _instance != this) {
            Destroy (this.gameObject);
            return;
        }

        _instance = this;
    }

    #region Path

    const string _Objects3d = "Objects3d";
    const string _Views = "Views";
    const string _Carousels = "Carousels";
    const string _Timelines = "Timelines";
    const string _Splines= "Splines";

    public string Objects3d {
        get => _Objects3d;
    }

    public string Views {
        get => _Views;
    }

    public string Carousels {
        get => _Carousels;
    }

    public string Timelines {
        get => _Timelines;
    }

    public string Splines {
        get => _Splines;
    }

    #endregion

    //General
    TreeWindowController controller;

    /// <summary>Shows the scene tree, built afresh from the current scenes.</summary>
    public void Open () {
        controller = UIManager.GetWindowController<TreeWindowController> ();
        controller.InitializeTree ();
        UIManager.ShowWindow<TreeWindowController> ();
    }

}
