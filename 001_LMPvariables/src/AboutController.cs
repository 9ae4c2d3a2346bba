/*
 * Sets up the About window. Start looks up the UI Toolkit elements and makes the two site buttons
 * open whatever address their own text holds, showing a click cursor while hovered. It wires the
 * license reset button only if a License_Checker object is in the scene. Initialize writes the
 * next license-check date into the license label, so Start must have assigned LicenseInfo before
 * Initialize runs.
 */
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;
using ElraNex;

public class AboutController : UIBaseController<bool>
{
    #region Fields

    [SerializeField]
    protected UIDocument document;

    [SerializeField]
    protected WindowController windowController;

    Label LicenseInfo;
    Button BrilenorSiteBtn;
    Button VirtualSetSiteBtn;
    Button ResetLicense;

    #endregion

    #region Properties

    public override string Name { get => "AboutWindow"; }

    public override UIDocument Document { get => document; }

    public override WindowController WindowController { get => windowController; }

    #endregion

    #region Methods

    /// <summary>
    /// Declared with new, so it hides the base Start; base.Start is therefore called explicitly at
    /// the end, after every element reference has been queried.
    /// </summary>
    protected new void Start()
    {
        Texture2D CursorClick = Resources.Load<Texture2D>("CursorClick");

        // Initialize Buttons

        VirtualSetSiteBtn = document.rootVisualElement.Q<Button>("virtual-set-site-button");
        VirtualSetSiteBtn.RegisterCallback<ClickEvent>(_ =>
        {
            // The button's visible text is what Process.Start receives, so changing the label text
            // changes what gets opened.
            Process.Start(VirtualSetSiteBtn.text);
        });
        VirtualSetSiteBtn.RegisterCallback<MouseOverEvent>(evt =>
        {
            Cursor.SetCursor(CursorClick, new Vector2(20, 0), CursorMode.ForceSoftware);
        });
        VirtualSetSiteBtn.RegisterCallback<MouseOutEvent>(evt =>
        {
            // Passing a null texture restores the default cursor.
            Cursor.SetCursor(null, Vector3.zero, CursorMode.ForceSoftware);
        });

        BrilenorSiteBtn = document.rootVisualElement.Q<Button>("brilenor-site-button");
        BrilenorSiteBtn.RegisterCallback<ClickEvent>(_ =>
        {
            Process.Start(BrilenorSiteBtn.text);
        });
        BrilenorSiteBtn.RegisterCallback<MouseOverEvent>(evt =>
        {
            Cursor.SetCursor(CursorClick, new Vector2(20, 0), CursorMode.ForceSoftware);
        });
        BrilenorSiteBtn.RegisterCallback<MouseOutEvent>(evt =>
        {
            Cursor.SetCursor(null, Vector3.zero, CursorMode.ForceSoftware);
        });

        LicenseInfo = document.rootVisualElement.Q<Label>("license-label");

        ResetLicense = document.rootVisualElement.Q<Button>("reset-license_btn");
        GameObject LicenseChecker = GameObject.Find("License_Checker");

        // With no checker object there is nothing to reset, so the button is hidden rather than
        // left clickable with no handler.
        if(LicenseChecker)
        {
            UserLicenseCheck licenseCheck = LicenseChecker.GetComponent<UserLicenseCheck>();
            ResetLicense.RegisterCallback<ClickEvent>(_ =>
            {
                // Logo visibility is saved and ActionManager's ResettingLicense flag is set before
                // ResetLicense is called, so both are in place during that call.
                LogoController.Instance.StoreVisibility();
                ActionManager.Instance.ResettingLicense = true;
                licenseCheck.ResetLicense();
            });

        }
        else
        {
            ResetLicense.style.display = DisplayStyle.None;
        }

        // Initialize info
        base.Start();
    }

    /// <summary>
    /// The data argument is not used; the label is rebuilt from the stored NextChecked value,
    /// formatted with it-IT culture conventions.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        CultureInfo ci = new CultureInfo("it-IT");
        LicenseInfo.text = "Prossimo license check il " + LicensePreferences.PrefValues.NextChecked.ToString(ci);
    }
    #endregion
}
