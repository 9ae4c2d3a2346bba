/*
 * Shows a live camera feed on the Canvas child through AVPro Live Camera. Init checks the manager
 * and child objects, builds a device name list without the names in IVE_Main.ExcludeLiveCamera,
 * gives Canvas a new transparent material and then calls Set. Set, Switch and Restart start the
 * device through Begin; failures leave a message in Result and return false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenderHeads.Media.AVProLiveCamera;
using System;

public class IVE_Video : AVProLiveCamera
{
    private AVProLiveCameraMaterialApply materialApply;
    private MeshRenderer mesh;
    private Transform canvas;
    private Transform overlay;

    public int liveCamIndex = -1;
    SettingManager.settingSelection selection = new SettingManager.settingSelection();
    List<int> selectionDeviceIndex = new List<int>();

    public bool Initialized { get; protected set; }
    public string Result { get; protected set; } = "";

    /// <summary>
    /// Returns false with a message in Result on the first missing piece; Initialized is only set
    /// once all of them are found.
    /// </summary>
    public bool Init(int index)
    {
        // Controllo se mi torna il nuoemro di camere. Se avscio segnalo l'errore e ritorno
        Result = "";
        if (AVProLiveCameraManager.Instance == null)
        {
            Result = "Could not find AVProLiveCameraManager component";
            return false;
        }

        // Prendo i dati su tutte le camere e metto in una lista quelle disponibili
        List<string> baseSelection = new List<string>();
        selectionDeviceIndex.Clear();
        for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
        {
            string name = AVProLiveCameraManager.Instance.GetDevice(i).Name;
            if (IVE_Main.ExcludeLiveCamera.Contains(name))
            {
                continue;
            }
            baseSelection.Add(name);
            // Records each kept device's index in the manager's own numbering, next to its name.
            selectionDeviceIndex.Add(i);            
        }

        if (baseSelection.Count > 0)
        {
            selection.Init(baseSelection, baseSelection[0]);
        }
        else
        {
            selection.Init();
        }

        // Assegno un transform, per pulizia
        canvas = transform.Find("Canvas");
        if (canvas == null)
        {
            Result = "Could not find Canvas transform in VideoCanvas gameobject";
            return false;
        }

        overlay = transform.Find("Overlay");
        if (overlay == null)
        {
            Result = "Could not find Overlay transform in VideoCanvas gameobject";
            return false;
        }

        // Riferimento al MeshRender
        mesh = canvas.GetComponent<MeshRenderer>();
        if (mesh == null)
        {
            Result = "Could not find MeshRenderer component in VideoCanvas/Canvas gameobject";
            return false;
        }

        // Instanza dello script che renderizza il video della telecamera
        materialApply = canvas.GetComponent<AVProLiveCameraMaterialApply>();
        if (materialApply == null)
        {
            Result = "Could not find AVProLiveCameraMaterialApply component in VideoCanvas/Canvas gameobject";
            return false;
        }

        // Crea il materiale
        Shader unlitTransparent = Shader.Find("UI/Unlit/Transparent");
        materialApply.Material = mesh.material = new Material(unlitTransparent);

        // Initialized is set before Set, which refuses to run without it.
        Initialized = true;

        return Set(index);
    }

    /// <summary>
    /// The index is clamped over all devices the manager reports: with 3 devices, 5 becomes 2 and
    /// -1 becomes 0. Result holds the device name on success.
    /// </summary>
    public bool Set(int index)
    {
        if (!Initialized)
        {
            Result = "IVE_Video non yet inizialized";
            return false;
        }
        // Controllo se mi torna il nuoemro di camere. Se avscio segnalo l'errore e ritorno
        if (AVProLiveCameraManager.Instance.NumDevices == 0)
        {
            Result = "Could not find AVProLiveCameraManager component";
            return false;
        }
        liveCamIndex = Mathf.Clamp(index, 0, AVProLiveCameraManager.Instance.NumDevices - 1);
        _deviceSelection = SelectDeviceBy.Index;
        _desiredDeviceIndex = liveCamIndex;
        Begin();

        // Controllo se sta runnando
        if (!Device.IsRunning)
        {
            Result = "[AVPro Live Camera] Device " + index.ToString() + " failed to start.";
            return false;
        }

        name = "video_source_" + index.ToString();
        Result = Device.Name;
        return true;
    }

    /// <summary>
    /// Wraps to the first device: with 3 devices and index 2 the next is 0, and from the initial -1
    /// it is 0.
    /// </summary>
    public bool Switch()
    {
        int nextIndex = liveCamIndex + 1;
        if (nextIndex >= AVProLiveCameraManager.Instance.NumDevices)
        {
            nextIndex = 0;
        }
        return Set(nextIndex);
    }

    /// <summary>
    /// Waits one frame before starting the device again.
    /// </summary>
    public System.Collections.IEnumerator Restart()
    {
        yield return null;
        Begin();
    }

    public void SetFocus()
    {
        // Rinfresco l'immagine fieppo
        if(Device != null)
        {
            // Flipping twice around Update leaves FlipX as it was while forcing the device to
            // update.
            Device.FlipX = !Device.FlipX;
            Device.Update();
            Device.FlipX = !Device.FlipX;
        }
    }

    /// <summary>
    /// Runs only after Init and only when focus comes back.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!Initialized)
        {
            return;
        }
        if (hasFocus == true)
        {
            SetFocus();
        }
    }
}
