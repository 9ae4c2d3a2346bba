/*
 * Edits miscellaneous settings (logo, camera speeds, excluded live cameras, UI size) stored in
 * Miscellaneous.json. Open loads the file into OriginalData and copies it into EditedData, which
 * the window shows. Each LateUpdate overwrites EditedData's logo and camera fields with live
 * values from LogoController and Engine.camera. The title gets "(*)" while EditedData differs from
 * OriginalData. Reset copies OriginalData back; ApplyChanges writes EditedData and makes it the
 * new original.
 */
using RenderHeads.Media.AVProLiveCamera;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MiscellaneousAction : BaseAction
{
    public class Data
    {
        /// <summary>
        /// This is a relative path, so the file is resolved against the process's current
        /// directory.
        /// </summary>
        private const string MiscellaneousFile = "Miscellaneous.json";

        public bool ShowLogo = false;
        public string LogoName = "";
        public float LogoTransparancy = 1;
		public Vector2 LogoPosition = new Vector2(960, 540);
		public int LogoSize = 300;
        public float CameraZoomSpeed = 0.3f;
        public Vector2 CameraPanSpeed = new Vector2(0.1f, 0.1f);
        public Vector2 CameraRotateSpeed = new Vector2(1f, 1f);
        public List<string> excludedLiveCameras = new List<string>();

		public int UI_Size = 3;

		public void Write()
        {
            File.WriteAllText(MiscellaneousFile, JsonUtility.ToJson(this));
        }

        public void Read()
        {
            // When the file is missing, the fields keep their defaults, e.g. LogoSize 300 and
            // UI_Size 3.
            if (File.Exists(MiscellaneousFile))
                CopyFrom(JsonUtility.FromJson<Data>(File.ReadAllText(MiscellaneousFile)));
        }

		public void CopyFrom(Data other)
		{
			this.LogoName = other.LogoName;
            this.ShowLogo = other.ShowLogo;
            this.LogoTransparancy = other.LogoTransparancy;
			this.LogoPosition = other.LogoPosition;
			this.LogoSize = other.LogoSize;
            this.CameraZoomSpeed = other.CameraZoomSpeed;
            this.CameraPanSpeed = other.CameraPanSpeed;
            this.CameraRotateSpeed = other.CameraRotateSpeed;
            // The list is copied rather than shared, so adding or removing cameras in EditedData
            // leaves OriginalData unchanged and Changes can detect the difference.
            this.excludedLiveCameras = new List<string>(other.excludedLiveCameras);
			this.UI_Size = other.UI_Size;
		}

		public override bool Equals(object obj)
	    {
		    Data d = obj as Data;
		    if (null == d)
			    return false;

		    // Floats and vectors are compared exactly, so any change to a speed or the logo
		    // position counts as a difference.
		    if ((!this.LogoName.Equals(d.LogoName)) ||
			    (!this.ShowLogo.Equals(d.ShowLogo)) ||
			    (!this.LogoTransparancy.Equals(d.LogoTransparancy)) ||
			    (!this.LogoPosition.Equals(d.LogoPosition)) ||
                (!this.LogoSize.Equals(d.LogoSize)) ||
                (!this.UI_Size.Equals(d.UI_Size)) ||
                (!this.CameraZoomSpeed.Equals(d.CameraZoomSpeed)) ||
                (!this.CameraPanSpeed.Equals(d.CameraPanSpeed)) ||
                (!this.CameraRotateSpeed.Equals(d.CameraRotateSpeed)))
			    return false;


		    // The camera lists are compared by count and membership, ignoring order: ["A","B"]
		    // equals ["B","A"].
		    if (this.excludedLiveCameras.Count != d.excludedLiveCameras.Count)
			    return false;

		    foreach (string s in this.excludedLiveCameras)
		    {
			    if (!d.excludedLiveCameras.Contains(s))
				    return false;
		    }

		    return true;
	    }

	    public override int GetHashCode()
	    {
		    return base.GetHashCode();
	    }
	}

	private MiscellaneousController controller;

	private IveSelectionWindowController selectionController;

	// contiene le proprietà della finestra
	protected Data OriginalData, EditedData;

	public override bool MouseOver { get { return controller.MouseOver; } }

	protected void Start()
    {
        base.Start();
        selectionController = UIManager.GetWindowController<IveSelectionWindowController>();
		controller = UIManager.GetWindowController<MiscellaneousController>();

		controller.OnAddCameraButton += OnAddCameraButton;
		controller.OnRemoveCameraList += OnRemoveCameraList;

		controller.OnResetButton += Reset;
		controller.OnApplyButton += ApplyChanges;

		InitWindowController(controller.WindowController);
		
		this.saveMsg = "Vuoi salvare le modifiche apportate nella finestra Miscellaneous?";

		CloseWindowController.OnHideWindow += (() => selectionController.Dispose());
	}

	public override void Open()
	{
		selectionController.OnItemClicked += OnItemClicked;
		EditedData = new Data();
        OriginalData = new Data();
        OriginalData.Read();
        EditedData.CopyFrom(OriginalData);

		controller.SetCarouselListElements(EditedData.excludedLiveCameras.ToArray());

		UIManager.ShowAndInitializeWindow<MiscellaneousController, Data>(EditedData, false);
	}

	protected override void Reset()
    {
        EditedData.CopyFrom(OriginalData);
		controller.Initialize(EditedData);
		// Only the camera speeds are pushed back to the engine here. LateUpdate reads them from
		// Engine.camera, so without this the reverted values would be overwritten on the next
		// frame.
		Engine.camera.ZoomSpeed = EditedData.CameraZoomSpeed;
		Engine.camera.RotateSpeed = EditedData.CameraRotateSpeed;
		Engine.camera.PanSpeed = EditedData.CameraPanSpeed;

		controller.SetCarouselListElements(EditedData.excludedLiveCameras.ToArray());
    }

    protected override void ApplyChanges()
    {
		// salvo nel file 
		EditedData.Write();
		// Reading the file back makes EditedData hold exactly what was serialized before it is
		// copied into OriginalData.
		EditedData.Read();

		OriginalData.CopyFrom(EditedData);
    }

    private void SetTitle()
    {
        string title = "Miscellaneous";
		if (Changes())
			title = "(*)" + title;

		controller.WindowController.SetTitleWindow(title);
	}

	protected override bool Changes()
	{
		if (!EditedData.Equals(OriginalData))
			return true;
		else
			return false;
	}

	private void LateUpdate()
    {
        if (!CanUpdate)
            return;

		// aggiorno i valori in EditedData con quelli di Engine e Camera per poterli confrontare con quelli originali 
		EditedData.LogoName = LogoController.Instance.LogoFile;
        EditedData.ShowLogo = LogoController.Instance.Visible;
		EditedData.LogoPosition = LogoController.Instance.Position;
		EditedData.LogoSize = LogoController.Instance.Size;
		EditedData.LogoTransparancy = LogoController.Instance.Transparency;

        EditedData.CameraZoomSpeed = Engine.camera.ZoomSpeed;
        EditedData.CameraPanSpeed = Engine.camera.PanSpeed;
        EditedData.CameraRotateSpeed = Engine.camera.RotateSpeed;

        SetTitle();
    }

	private void OnRemoveCameraList(string camera)
	{
		// A name that is not in the list leaves the list and the window unchanged.
		if (EditedData.excludedLiveCameras.Remove(camera))
		{
			controller.SetCarouselListElements(EditedData.excludedLiveCameras.ToArray());
		}
	}

	private void OnAddCameraButton()
    {
		List<string> options = new List<string>();
		// Offers each connected live camera not already excluded. The chosen name comes back
		// through OnItemClicked.
		for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
		{
			string camera = AVProLiveCameraManager.Instance.GetDevice(i).Name;
			if (!EditedData.excludedLiveCameras.Contains(camera))
				options.Add(camera);
		}

		selectionController.Initialize(options);
		selectionController.WindowController.SetTitleWindow("Select a Camera to exclude");
		UIManager.ShowBySideWindow<MiscellaneousController, IveSelectionWindowController>(true);
	}

	private void OnItemClicked(string camera)
    {
        EditedData.excludedLiveCameras.Add(camera);
        controller.SetCarouselListElements(EditedData.excludedLiveCameras.ToArray());
    }
}
