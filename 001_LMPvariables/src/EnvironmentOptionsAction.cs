/*
 * Runs the environment options window as an edit of a copy: Reset takes two copies of the current
 * scene's environment, a baseline and one that the controller's events change, and each event also
 * applies its value live to the light, main camera or RenderSettings as a preview. ControllerReset
 * pushes the baseline back into the edited copy and the live settings. ApplyChanges writes the
 * scene's environment into the scene xml, saves, and takes fresh copies. LateUpdate retakes copies
 * when the scene changes and marks the title while the copy differs from the baseline.
 */
using IVE_Settings;
using Camera = UnityEngine.Camera;
using System;
using System.Xml.Linq;
using UnityEngine;


public class EnvironmentOptionsAction : BaseAction
{
    private EnvironmentOptionsController controller;
    
    private IVE_Settings.Environment EditedEnvironment;
    private IVE_Settings.Environment OriginalEnvironment;
    private Scene currentScene;

    public override bool MouseOver
    {
        get
        {
            return controller.MouseOver;
        }
    }

    protected new void Start()
    {
        base.Start();

        saveMsg = "Vuoi salvare le modifiche effettuate sull'Environment?";

        controller = UIManager.GetWindowController<EnvironmentOptionsController>();
        InitWindowController(controller.WindowController);

        controller.OnActivateValueChanged += (value) =>
        {
            EditedEnvironment.light.l.gameObject.SetActive(value);
        };

        controller.OnRotationChanged += (value) =>
        {
            // Only x and y come from the control; the two-argument Vector3 sets z to 0.
            EditedEnvironment.light.l.transform.rotation = Quaternion.Euler(new Vector3(value.x, value.y));
            EditedEnvironment.light.SetFromTransform();
        };

        controller.OnIntensityChanged += (value) =>
        {
            EditedEnvironment.light.l.intensity = value;
            EditedEnvironment.light.SetFromTransform();
        };

        controller.OnShadowTypeValueChanged += (value) =>
        {
            // TryParse ignores case here and below; for text that names no member it still writes
            // the enum's default into the field, while the live setting keeps its previous value.
            if (Enum.TryParse(value, true, out EditedEnvironment.light.shadowType))
            {
                EditedEnvironment.light.l.shadows = EditedEnvironment.light.shadowType;
            }
            EditedEnvironment.light.SetFromTransform();
        };

        controller.OnShadowStrengthValueChanged += (value) =>
        {
            EditedEnvironment.light.l.shadowStrength = value;
            EditedEnvironment.light.SetFromTransform();
        };

        controller.OnLightColorChanged += (value) =>
        {
            EditedEnvironment.light.l.color = value;
            EditedEnvironment.light.SetFromTransform();
        };

        controller.OnBackgroundTextureChanged += (value) =>
        {
            if (Enum.TryParse(value, true, out EditedEnvironment.clearFlag))
            {
                Camera.main.clearFlags = EditedEnvironment.clearFlag;
            }
        };

        controller.OnBackgroundColorChanged += (value) =>
        {
            EditedEnvironment.backgroundColor = value;
            Camera.main.backgroundColor = value;
            // The color is also stored as a string in the application settings, here and in
            // ControllerReset, so it stays in step with the camera.
            Engine.setting.setSettingVal("CameraBackgroundColor", value.ToString());
        };

        controller.OnSkyboxMaterialChanged += (value) =>
        {
            UpdateSkyBox(value);
        };

        controller.OnRealtimeShadowColorChanged += (value) =>
        {
            EditedEnvironment.realTimeShadowColor = value;
            RenderSettings.subtractiveShadowColor = value;
        };

        controller.OnEnvLightSourceChanged += (value) =>
        {
            if (Enum.TryParse(value, true, out EditedEnvironment.envLightSource))
            {
                RenderSettings.ambientMode = EditedEnvironment.envLightSource;
            }
        };

        controller.OnEnvLightColorChanged += (value) =>
        {
            EditedEnvironment.envLightColor = value;
            RenderSettings.ambientLight = value;
        };

        controller.OnEnableFogValueChanged += (value) =>
        {
            EditedEnvironment.fog = value;
            RenderSettings.fog = value;
        };

        controller.OnResetButton += ControllerReset;
        controller.OnApplyChangesButton += ApplyChanges;
        // Resolution goes straight to the screen, windowed, and lives outside EditedEnvironment,
        // so reset doesn't undo it and Changes doesn't see it.
        controller.OnScreenResolutionChanged += (w, h) => Screen.SetResolution(w, h, FullScreenMode.Windowed);
    }

    public override void Open()
    {
        // Copies are taken before the window shows, so it opens on the scene's current values.
        Reset();
        UIManager.ShowWindow<EnvironmentOptionsController>();
    }

    // Declining the save also undoes the live preview, as the reset button does.
    protected override void SaveChanges(WindowButton button, int key, string value)
    {
        if (button != WindowButton.Si)
            ControllerReset();
        base.SaveChanges(button, key, value);
    }

    protected override void Reset()
    {
        currentScene = IVE_Main.manager.GetCurrentScene();

        // Two separate copies: the baseline used by reset and comparison, and the one the events
        // edit.
        OriginalEnvironment = new IVE_Settings.Environment();
        OriginalEnvironment.CopyFrom(currentScene.environment);

        EditedEnvironment = new IVE_Settings.Environment();
        EditedEnvironment.CopyFrom(currentScene.environment);

        controller.Initialize(EditedEnvironment);
    }

    private void ControllerReset()
    {
        EditedEnvironment.CopyFrom(OriginalEnvironment);

        // Each live setting the events touch, skybox included, is written back from the restored
        // copy, then the controller is refilled so its fields match.
        EditedEnvironment.light.Reset();
        RenderSettings.fog = EditedEnvironment.fog;
        RenderSettings.ambientLight = EditedEnvironment.envLightColor;
        RenderSettings.ambientMode = EditedEnvironment.envLightSource;
        RenderSettings.subtractiveShadowColor = EditedEnvironment.realTimeShadowColor;
        RenderSettings.skybox = EditedEnvironment.skybox;
        Camera.main.backgroundColor = EditedEnvironment.backgroundColor;
        Engine.setting.setSettingVal("CameraBackgroundColor", EditedEnvironment.backgroundColor.ToString());
        Camera.main.clearFlags = EditedEnvironment.clearFlag;

        controller.Initialize(EditedEnvironment);
    }

    private void UpdateSkyBox(string material)
    {
        if (material == "None")
        {
            RenderSettings.skybox = null;
        }
        else
        {
            // A missing asset, or one that isn't a Material, gives null and leaves no skybox, and
            // that null is what EditedEnvironment records.
            RenderSettings.skybox = Resources.Load("Skybox/" + material) as Material;
        }
        EditedEnvironment.skybox = RenderSettings.skybox;
    }

    protected override void ApplyChanges()
    {
        // The environment element is replaced in place or, for a scene without one, inserted as
        // its first child; after saving, Reset makes the applied state the new baseline so the
        // title loses its mark.
        currentScene.environment.SetFromEnv();

        XElement scene = IVE_Main.manager.GetCurrentSceneElement();
        XElement environment = scene.Element("environment");

        if (environment == null)
        {
            scene.AddFirst(currentScene.environment.GetElement());
        }
        else
        {
            environment.ReplaceWith(currentScene.environment.GetElement());
        }

        IVE_Main.manager.Save();
        Reset();
    }

    private void SetTitle()
    {
        string text = "Environment Options";
        if (Changes())
        {
            text = "(*)" + text;
        }
        controller.WindowController.SetTitleWindow(text);
    }

    protected override bool Changes()
    {
        // Without a scene or a main camera nothing is compared and no change is reported.
        if(currentScene == null || Camera.main == null)
        {
            return false;
        }

        if (!EditedEnvironment.Equals(OriginalEnvironment))
        {
            return true;
        }

        return false;
    }

    private void LateUpdate()
    {
        if (!CanUpdate)
        {
            return;
        }

        // Switching scenes retakes both copies from the new scene, dropping edits that weren't
        // applied.
        if (IVE_Main.manager.GetCurrentScene().id != currentScene.id)
            Reset();

        SetTitle();
    }
}
