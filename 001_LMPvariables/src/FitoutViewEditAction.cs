using IVE_Settings;
using Camera = UnityEngine.Camera;
using Environment = System.Environment;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Edits the camera views of the current scene: picks the current and next view, moves between them
/// over time, and keeps the window fields in step with the main camera every frame.
/// </summary>
public class FitoutViewEditAction : BaseAction
{
    /// <summary>
    /// Id chosen in the next-view dropdown; empty until the user picks one, so a timed move before
    /// that looks up an empty id.
    /// </summary>
    string nextView = "";
    private FitOutViewEditController controller;
	private Scene currentScene;
	private View currentView;
	private IveSelectionWindowController selectionWindowController;

    public override bool MouseOver { get { return controller.MouseOver; } }

	private Coroutine CameraMovement;

    protected void Start()
    {
        base.Start();
		selectionWindowController = UIManager.GetWindowController<IveSelectionWindowController>();
		controller = UIManager.GetWindowController<FitOutViewEditController>();
		InitWindowController(controller.WindowController);

		 controller.OnAddNewViewBtn += OnAddNewView;
		controller.OnSelectCurrentViewDrop += OnSelectCurrentView;
        controller.OnSelectNextViewDrop += (string value) => nextView = value;
		controller.OnNextViewInSecondsBtn += OnNextView;
		controller.OnStopNextViewMovementsBtn += OnStopNextView;
		
		// Field edits drive Camera.main directly, and LateUpdate reads the camera back into the
		// fields, so the camera is the single source of the edited values.
		controller.OnPositionChanged += (Vector3 value) => Camera.main.transform.position = value;
		controller.OnRotationChanged += (Vector3 value) => Camera.main.transform.eulerAngles = value;
		controller.OnFieldOfViewChange += (float value) => Camera.main.fieldOfView = value;

		controller.OnAddCarouselList += OpenSelectionOptions;
		controller.OnRemoveCarouselList += RemoveCarousel;

		controller.OnRemoveSelectedViewBtn += OnRemoveSelectedView;

		controller.OnResetBtn += InitView;
		controller.OnApplyChangesBtn += ApplyChanges;

		// The selection list is shared with other windows, so it is disposed whenever any window
		// hides.
		CloseWindowController.OnHideWindow += (() => selectionWindowController.Dispose());
	}

	public void Open(string id)
	{
		Open();
		// Set without notify so choosing the view here does not fire OnSelectCurrentView and its
		// save prompt.
		controller.SelectCurrentViewDrop.SetValueWithoutNotify(id);
	}

    public override void Open()
    {
        Reset();
		// Subscribed on every Open and never removed here, so each reopen adds another AddCarousel
		// handler.
		selectionWindowController.OnGameObjectClicked += AddCarousel;
		UIManager.ShowWindow<FitOutViewEditController>(10, 50, false);
    }

    protected override void Reset()
    {
		currentScene = IVE_Main.manager.GetCurrentScene();
		currentView = IVE_Main.manager.GetCurrentView();
		// With no scene or view the dropdowns keep their old choices and InitView is skipped,
		// since it would dereference currentView.
		if (currentScene == null || currentView == null)
			return;

		// Both dropdowns list the same ids in viewList order, so the next-view index from
		// GetNextIndex matches a choice.
		controller.SelectCurrentViewDrop.choices.Clear();
		controller.SelectNextViewDrop.choices.Clear();
		foreach (View item in currentScene.viewList)
		{
			controller.SelectCurrentViewDrop.choices.Add(item.id);
			controller.SelectNextViewDrop.choices.Add(item.id);
		}
		InitView();
	}

    private void InitView()
    {
		controller.SelectCurrentViewDrop.SetValueWithoutNotify(currentView.id);
		// Setting index (not SetValueWithoutNotify) fires OnSelectNextViewDrop, which is what
		// fills nextView.
		controller.SelectNextViewDrop.index = GetNextIndex();
		controller.SetCarouselListElements(currentView.carousels.ToArray());
		controller.Initialize(currentView.camera);

		// forzo immagine della vista attuale
		currentView.SetCamera();

		saveMsg = "Vuoi salvare le modifiche della View " + currentView.id + "?";
	}

    /// <summary>
    /// Index after the scene's current view, wrapping to 0: with 3 views and current 2 it returns
    /// 0; with a single view it returns 0 as well.
    /// </summary>
    private int GetNextIndex()
    {
		// passo alla view succ e se non c'è torno alla prima
		int nextIndex = currentScene.currentView + 1;
		if (nextIndex >= currentScene.viewList.Count)
			nextIndex = 0;

		return nextIndex;
    }

	private void OnAddNewView()
	{
		// se ho modificato la vista la salvo senza riaprire la finestra
		if (!controller.NameViewField.value.Equals(currentView.id) ||
			!BelneTec.Utils.FloatEquals(controller.FieldOfViewSlider.value, currentView.camera.fov))
			SaveQuestion(false);

		// aggiungo una nuova vista alla lista delle viste in una scena e la imposto come current
		string viewName = System.DateTime.Now.ToString("yy_MM_dd_H_mm_ss");
		View newView = IVE_Main.manager.AddView(viewName);
		// The new view is created with the live camera state, so it starts as a copy of what is on
		// screen.
		newView.camera.SetCurrent();

		// recupero l'elenco dei carousels dalla vista precedente
		newView.carousels = new List<string>(currentView.carousels);

		// suppongo che la nuova view diventi la vista corrente
		currentView = newView;

		// salvo il progetto
		IVE_Main.manager.Save();

		// aggiorno VoiceCommandFile
		IVE_Main.manager.AddVoiceCommand("NomeVista", viewName);
		// The voice command file is saved before SetView and Reset, so the new name is already
		// registered when the view becomes current.
		IVE_Main.manager.SaveVoiceCommandFile(true);

		// richiamo il metodo SetView per impostare la vista corrente nelle varie classi
		IVE_Main.manager.SetView(viewName);

		// ricarico la finestra per aggiornare la lista delle view
		Reset();
	}

	private void OnSelectCurrentView(string view)
	{
		// ho selezionato una vista diversa da quella corrente quindi chiedo se salvare le modifiche senza riaprire la finestra
		SaveQuestion(true);

		// The id comes from the dropdown, so it is looked up in the current scene; the view must
		// exist there.
		int viewIndex = IVE_Main.manager.GetViewIndexById(currentScene.id, view);
		// imposto la vista corrente senza richiamare l'event OnSetView
		currentView = IVE_Main.manager.SetView(viewIndex, false);
		// aggiorno la finestra con la vista scelta
		InitView();
	}

	private void OnNextView(float time)
	{
		// chiedo cosa fare per salvare le modifiche alla vista precedente
		SaveQuestion(true);

		// recupero le informazioni sulla prossima vista
		int nextIndex = IVE_Main.manager.GetViewIndexById(currentScene.id, nextView);

		// A time of exactly zero switches at once; any other value animates over that many
		// seconds.
		if (time == 0)
		{
			// imposto la vista senza richiamare l'event OnSetView
			currentView = IVE_Main.manager.SetView(nextIndex, false);
			// aggiorno la finestra con la prossima vista
			InitView();
		}
		else
		{
			// The handle is kept so OnStopNextView can cancel the move and Changes can ignore the
			// moving camera.
			CameraMovement = StartCoroutine(MoveTo(nextIndex, time));
		}
	}

	/// <summary>
	/// Moves camera and performer to the view at nextIndex over time seconds, then makes it
	/// current. A negative performer index means the view has no performer.
	/// </summary>
	private IEnumerator MoveTo(int nextIndex, float time)
	{
		View nextView = currentScene.viewList[nextIndex];
		PerformerSettings currentPerformer = currentView.GetPerformer();
		PerformerSettings nextPerformer = nextView.GetPerformer();

		// uso la stessa performance della vista attuale
		if (currentPerformer.index == nextPerformer.index)
		{
			// Same index on both views: the performer only slides to its new place, and only if
			// there is one.
			if (currentPerformer.index >= 0)
				Performer.Play.MoveTo(nextPerformer.place.pos, time, global::CameraMovement.MovementInterpolation.Smoothstep);
		}
		// prima aveva la performer ma ora no
		else if (currentPerformer.index >= 0 && nextPerformer.index < 0)
		{
			Performer.Play.FadeOut(time);
		}
		// prima non aveva la performer ma ora si
		else if (currentPerformer.index < 0 && nextPerformer.index >= 0)
		{
			// The object is activated before the fade in, so the fade runs on a visible performer.
			Performer.Go.SetActive(true);
			Performer.Play.FadeIn(time);
		}

		controller.TimeLeftLabel.text = "Time left " + time.ToString("N2");
		Engine.camera.MoveTo(nextView.camera.pos, nextView.camera.rot, time, global::CameraMovement.MovementInterpolation.Smoothstep);
		// Polled after yield so the label shows the remaining time each frame until the camera
		// reports zero left.
		while (Engine.camera.MovementTimeLeft > 0)
		{
			yield return null;
			controller.TimeLeftLabel.text = "Time left " + Engine.camera.MovementTimeLeft.ToString("N2");
		}

		// imposto la vista senza richiamare l'event OnSetView
		currentView = IVE_Main.manager.SetView(nextIndex, false);
		InitView();

		// Runs only when the move completes; a stopped move skips it and leaves the rest to
		// OnStopNextView.
		controller.ShowNextViewInSeconds();
		CameraMovement = null;
	}

	private void OnStopNextView()
	{
		// Camera and performer motions run on their own, so they are stopped before the coroutine.
		Engine.camera.StopMove();
		Performer.Play.StopMove();
		Performer.Play.StopFade();

		if (CameraMovement != null)
			StopCoroutine(CameraMovement);
		// Puts the camera back to the stored view, undoing a partly done move.
		currentView.SetCamera();
		CameraMovement = null;
	}

	private void OnRemoveSelectedView()
	{
		Engine.window.AttivaMessaggio(WindowType.Richiesta, RemoveCallback, "Sicuro di voler rimuovere la vista "+ currentView.id + Environment.NewLine + " dalla scena "+ currentScene.id +" ?");
	}

	private void RemoveCallback(WindowButton button, int key, string value)
	{
		if (button == WindowButton.No)
			return;

		// rimozione della vista dalla scena
		if (IVE_Main.manager.RemoveView(currentView.id))
			IVE_Main.manager.Save();

		// Reset runs even if removal failed, so the window re-reads the current view either way.
		Reset();
	}

	protected override void ApplyChanges()
	{
		bool reset = false;
		string viewName = controller.NameViewField.value;

		// Only a rename touches voice commands and object names; the old id is still needed for
		// both lookups, so SetViewName runs last.
		if (viewName != currentView.id)
		{
			// aggiorno VoiceCommandFile
			IVE_Main.manager.RenameVoiceCommand("NomeVista", currentView.id, viewName);
			IVE_Main.manager.SaveVoiceCommandFile(true);

			// aggiorno il nome della vista cercando all'interno della lista delle viste della scena
			View vis = currentScene.viewList.Find(delegate (View x) { return x.id == currentView.id; });
			if (vis != null) vis.Go.name = viewName;

			IVE_Main.manager.SetViewName(currentView.id, viewName);
			reset = true;
		}

		// salva la vista sovrascrivendo il valore id con il nome scelto
		IVE_Main.manager.SaveView(true);
		Engine.Message("Salvata la vista " + currentView.id + " della scena " + currentScene.id);
		
		// A rename changes the dropdown ids, so the choices are rebuilt; otherwise only the fields
		// are refreshed.
		if (reset)
			Reset();
		else
			InitView();
	}

	private void SetTitle()
	{
		string title = "View: " + currentView.id + " of Scene " + currentScene.id;
		if (Changes())
			title = "(*)" + title;

		controller.WindowController.SetTitleWindow(title);
	}

	protected override bool Changes()
	{
		if (currentView == null)
			return false;

		// While a timed move runs the camera differs from the view by design, so it is not
		// reported as an edit.
		if(CameraMovement != null)
			return false;

		// Any of name, field of view, position or rotation differing from the stored camera counts
		// as an unsaved change.
		if (!controller.NameViewField.value.Equals(currentView.id) ||
			!BelneTec.Utils.FloatEquals(controller.FieldOfViewSlider.value, currentView.camera.fov) ||
			!BelneTec.Utils.Vector3Equals(controller.PositionV3Controller.GetValue(), currentView.camera.pos) ||
			!BelneTec.Utils.Vector3Equals(controller.RotationV3Controller.GetValue(), currentView.camera.rot))
			return true;
		else
			return false;
	}

    private void LateUpdate()
    {
        if (!CanUpdate)
            return;

		// controlliamo se la vista attuale è cambiata, succede dopo aver rimosso una vista o premuto i pulsanti play, pause, forward o reset
		Scene scene = IVE_Main.manager.GetCurrentScene();
		View view = IVE_Main.manager.GetCurrentView();
		// Reference comparison: the window follows view changes made elsewhere, prompting to save
		// first.
		if (scene != currentScene || view != currentView)
		{
			// se ho modificato la vista chiedo se salvare le modifiche prima di impostare quella nuova e aggiorno la finestra
			SaveQuestion(true);

			// aggiorno le classi Scene e View della finestra
			currentScene = scene;
			currentView = view;
			// aggiorno la finestra
			InitView();
		}

		// Fields are refreshed from the camera every frame, so moving the camera in the scene
		// shows up as an edit.
		controller.PositionV3Controller.Initialize(Camera.main.transform.position);
		controller.RotationV3Controller.Initialize(Camera.main.transform.eulerAngles);
		controller.FieldOfViewSlider.value = BelneTec.Utils.Round(Camera.main.fieldOfView, 2);

		SetTitle();
	}

	private void OpenSelectionOptions()
    {
		List<GameObject> options = new List<GameObject>();
		// Only carousels not yet in the view are offered, matched by GameObject name.
		foreach (Carousel item in currentScene.carouselList)
		{
			if (!currentView.carousels.Contains(item.go.name))
				options.Add(item.go);
		}

		selectionWindowController.Initialize(options, false);
		selectionWindowController.WindowController.SetTitleWindow("Select a Carousel to add");
		UIManager.ShowBySideWindow<FitOutViewEditController, IveSelectionWindowController>(false);
	}

	private void AddCarousel(GameObject go, string path)
	{
		// Duplicates are refused by name, and each accepted add or remove is saved at once.
		if (!currentView.carousels.Contains(go.name))
		{
			currentView.carousels.Add(go.name);
			controller.SetCarouselListElements(currentView.carousels.ToArray());

			IVE_Main.manager.SaveView(true);
		}
		else
			Engine.Message("Carousel " + go.name + " gia' presente nella lista dei Carousel della View " + currentView.id);
	}

	private void RemoveCarousel(string carousel)
	{
		if (currentView.carousels.Remove(carousel))
		{
			controller.SetCarouselListElements(currentView.carousels.ToArray());

			IVE_Main.manager.SaveView(true);
		}
	}
}
