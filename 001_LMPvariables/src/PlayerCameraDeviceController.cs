/*
 * Builds a camera settings panel where the user picks a live camera source, then its resolution,
 * frame rate and pixel format, plus horizontal flip and deinterlace toggles. Start looks up the
 * controls and wires their change callbacks, and Initialize loads the current view's performer and
 * fills the controls from its camera settings. Every change writes into performer.camera and most
 * then go through UpdateCamera, which applies the settings to Performer.Play and rebuilds the
 * cascading lists. Each list depends on the choices above it: resolution on device, FPS on device
 * and resolution, format on all three.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;

public class PlayerCameraDeviceController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    public override string Name { get { return "PlayerCameraDevice"; } }
    public override UIDocument Document { get { return document; } }
    [SerializeField] private WindowController windowController;

    public override WindowController WindowController => windowController;

    //Camera
    public DropdownField SelectLiveCameraDrop;

    //Video capture
    public DropdownField SelectResolutionDrop, FPSDrop, CameraFormatDrop;
    private Toggle FlipHorizontalToggle;
    private Toggle DeinterlaceToggle;

    /// <summary>
    /// Settings object shared by all callbacks; it stays unset until Initialize finds a current
    /// view.
    /// </summary>
    IVE_Settings.PerformerSettings performer;

    void Start()
    {
        //Select Live Camera
        SelectLiveCameraDrop = document.rootVisualElement.Q<DropdownField>("select-live-camera-drop");
        SelectLiveCameraDrop.RegisterValueChangedCallback(evt =>
        {
            performer.camera.LiveCameraName = evt.newValue;
            // The dropdown lists silhouettes before devices, so the device index is offset by
            // their count. With 2 silhouettes, picking entry 3 gives index 1, while picking a
            // silhouette gives a negative index.
            performer.camera.LiveCameraIndex = SelectLiveCameraDrop.index - Performer.Play.Silhouette.Count;

            UpdateCamera();
        });

        //Resolution combo box
        SelectResolutionDrop = document.rootVisualElement.Q<DropdownField>("select-resolution-drop");
        SelectResolutionDrop.RegisterValueChangedCallback(evt => OnSelectResolution(evt.newValue));

        //FPS combo box
        FPSDrop = document.rootVisualElement.Q<DropdownField>("fps-drop");
        FPSDrop.RegisterValueChangedCallback(evt => OnSelectFPS(evt.newValue));

        //Camera Format combo box
        CameraFormatDrop = document.rootVisualElement.Q<DropdownField>("camera-format-drop");
        CameraFormatDrop.RegisterValueChangedCallback(evt =>
        {
            performer.camera.Format = evt.newValue;
            UpdateCamera();
        });

        //Flip camera Horizontal
        FlipHorizontalToggle = document.rootVisualElement.Q<Toggle>("flip-horizontal-toggle");
        // Flip and deinterlace are applied directly to the player without rebuilding the mode
        // lists.
        FlipHorizontalToggle.RegisterValueChangedCallback(evt =>
        {
            performer.camera.LiveCameraFlip = evt.newValue;
            Performer.Play.Flip(evt.newValue);
        });
        
        //Deinterlace camera
        DeinterlaceToggle = document.rootVisualElement.Q<Toggle>("deinterlace-toggle");
        DeinterlaceToggle.RegisterValueChangedCallback(evt =>
        {
            performer.camera.Deinterlace = evt.newValue;
            Performer.Play.Deinterlace(evt.newValue);
        });

        base.Start();
    }

    public override void Initialize(bool dummy = false)
    {
        var view = IVE_Main.manager.GetCurrentView();

        if (view == null)
            return;

        this.performer = view.GetPerformer();

        InitCameraList();

        // Assigning index rather than using SetValueWithoutNotify fires the camera callback when
        // the value changes, so the stored camera is applied through UpdateCamera.
        SelectLiveCameraDrop.index = performer.camera.LiveCameraIndex + Performer.Play.Silhouette.Count;
        FlipHorizontalToggle.SetValueWithoutNotify(performer.camera.LiveCameraFlip);
        DeinterlaceToggle.SetValueWithoutNotify(performer.camera.Deinterlace);
    }

    private void InitCameraList()
    {
        SelectLiveCameraDrop.choices.Clear();

        // Silhouette entries go first, which the index offset used elsewhere depends on.
        for (int i = 0; i < Performer.Play.Silhouette.Count; i++)
        {
            SelectLiveCameraDrop.choices.Add(Performer.Play.Silhouette[i].name);
        }

        foreach (string cameraName in Performer.Play.GetDeviceName())
        {
            SelectLiveCameraDrop.choices.Add(cameraName);
        }

        //Populate Resolution
        InitCameraMode();
    }

    private void InitCameraMode()
    {
        // Syncs the stored settings with the active device before querying its modes.
        InitParameters(ref performer.camera);

        List<string> resList = Performer.Play.GetDeviceResolution(performer.camera.LiveCameraName);
        SelectResolutionDrop.choices.Clear();
        foreach (string res in resList)
        {
            SelectResolutionDrop.choices.Add(res);
        }

        if (resList.Count > 0)
        {
            // Built as "WIDTHxHEIGHT", for example "1280x720", matching the format that
            // OnSelectResolution parses.
            SelectResolutionDrop.SetValueWithoutNotify($"{performer.camera.Width}x{performer.camera.Height}");
        }
        else
        {
            SelectResolutionDrop.SetValueWithoutNotify("");
        }

        //Populate FPS
        List<string> fpsList = Performer.Play.GetDeviceFPS(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height);
        FPSDrop.choices.Clear();
        foreach (string fps in fpsList)
        {
            FPSDrop.choices.Add(fps);
        }

        if (fpsList.Count > 0)
        {
            // Two decimals, so 30 shows as "30.00"; the selection only matches if GetDeviceFPS
            // uses the same text.
            FPSDrop.SetValueWithoutNotify($"{performer.camera.FrameRate:F2}");
        }
        else
        {
            FPSDrop.SetValueWithoutNotify("");
        }

        //Populate Camera Format
        List<string> cameraFormatList = Performer.Play.GetDeviceFormat(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height, performer.camera.FrameRate);
        CameraFormatDrop.choices.Clear();
        foreach (string cameraFormat in cameraFormatList)
        {
            CameraFormatDrop.choices.Add(cameraFormat);
        }

        if (cameraFormatList.Count > 0)
        {
            CameraFormatDrop.SetValueWithoutNotify(performer.camera.Format);
        }
        else
        {
            CameraFormatDrop.SetValueWithoutNotify("");
        }
    }

    /// <summary>
    /// Takes the settings by ref so the copied device values land in performer.camera itself.
    /// </summary>
    private void InitParameters(ref IVE_Settings.VirtualCamera vc)
    {
        // A negative index means a silhouette was chosen, so no device values are copied.
        if (vc.LiveCameraIndex < 0)
            return;

        if (Performer.Play._liveCamera.Device != null)
        {
            vc.LiveCameraName = Performer.Play._liveCamera.Device.Name;
            vc.LiveCameraIndex = Performer.Play._liveCamera.Device.DeviceIndex;
            vc.LiveCameraMode = Performer.Play._liveCamera._desiredModeIndex;
        }

        // Rebuilds the description from the parameters, then parses it back into the parameters.
        vc.Description = vc.GetDescriptionFromParameter();
        vc.GetParameterFromDescription();
    }

    void UpdateCamera()
    {
        // Apply first, since the rebuilt lists are queried with the newly applied settings.
        Performer.Play.SetWebCam(performer.camera);
        
        //Populate Camera Format
        InitCameraMode();
    }

    //Called when selecting a new resolution
    void OnSelectResolution(string value)
    {
        const System.StringSplitOptions n = StringSplitOptions.None;

        // "1280x720" splits into "1280" and "720"; input without an 'x' gives one part and is
        // ignored.
        string[] res = value.Trim().Split('x', n);

        if (res.Length >= 2)
        {
            // A failed parse stores 0 in the width or height.
            int.TryParse(res[0].Trim(), out performer.camera.Width);
            int.TryParse(res[1].Trim(), out performer.camera.Height);

            //Auto select FPS
            List<string> fpsList = Performer.Play.GetDeviceFPS(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height);
            if (fpsList.Count > 0)
            {
                // The first FPS the device offers for the new size becomes the frame rate, since
                // the previous rate may not be supported.
                float.TryParse(fpsList[0], out performer.camera.FrameRate);
            }

            UpdateCamera();
        }
    }

    //Called when selecting a new FPS
    void OnSelectFPS(string value)
    {
        // Unparsable text sets the frame rate to 0.
        float.TryParse(value, out performer.camera.FrameRate);

        //Auto select Camera Format
        List<string> cameraFormatList = Performer.Play.GetDeviceFormat(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height, performer.camera.FrameRate);
        if (cameraFormatList.Count > 0)
        {
            // Falls back to the first format available at the new rate.
            performer.camera.Format = cameraFormatList[0];
        }

        UpdateCamera();
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
