using System.Collections;
using System.Collections.Generic;
using RenderHeads.Media.AVProLiveCamera;
using UnityEngine;

/// <summary>
/// The performer: a quad of the scene that shows a live camera, keyed out by the chroma key
/// component ckag, or a silhouette image. Go and Play are the one performer of the scene.
/// </summary>
public class Performer : MonoBehaviour
{
    public static GameObject Go;
    public static Performer Play;

    public List<Texture2D> Silhouette = new List<Texture2D>();
    public AVProLiveCamera _liveCamera;
    public Behaviour ckag;
    public IVE_Settings.ChromaSetting chroma = new IVE_Settings.ChromaSetting();
    public bool deinterlace;
    private Coroutine move;
    private Coroutine fade;

    void Awake()
    {
        Go = gameObject;
        Play = this;
    }

    /// <summary>
    /// Gives the key settings to the performer's material.
    /// </summary>
    public static void SetChromaKey(IVE_Settings.ChromaSetting setting)
    {
        if (Play == null)
        {
            return;
        }
        Play.chroma.CopyFrom(setting);
        Renderer r = Go.GetComponent<Renderer>();
        if (r == null)
        {
            return;
        }
        // Each value goes to the material property of the same name, e.g. dLuma to _dLuma.
        foreach (System.Xml.Linq.XAttribute a in setting.GetElement().Attributes())
        {
            r.material.SetFloat("_" + a.Name.LocalName, SettingManager.ConvertToFloat(a.Value));
        }
    }

    #region DEVICES
    private AVProLiveCameraDevice FindDevice(string name)
    {
        for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
        {
            AVProLiveCameraDevice d = AVProLiveCameraManager.Instance.GetDevice(i);
            if (d.Name == name)
            {
                return d;
            }
        }
        return null;
    }

    public List<string> GetDeviceName()
    {
        List<string> list = new List<string>();
        for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
        {
            list.Add(AVProLiveCameraManager.Instance.GetDevice(i).Name);
        }
        return list;
    }

    /// <summary>
    /// The device's size, "WIDTHxHEIGHT"; the device reports no other mode.
    /// </summary>
    public List<string> GetDeviceResolution(string name)
    {
        List<string> list = new List<string>();
        AVProLiveCameraDevice d = FindDevice(name);
        if (d != null)
        {
            list.Add(d.CurrentWidth + "x" + d.CurrentHeight);
        }
        return list;
    }

    /// <summary>
    /// The device reports no frame rates, so the list is empty.
    /// </summary>
    public List<string> GetDeviceFPS(string name, int width, int height)
    {
        return new List<string>();
    }

    /// <summary>
    /// The device reports no formats, so the list is empty.
    /// </summary>
    public List<string> GetDeviceFormat(string name, int width, int height, float frameRate)
    {
        return new List<string>();
    }

    /// <summary>
    /// The device reports no modes: -1 lets it choose.
    /// </summary>
    public int GetModeIndex(string name, int width, int height, float frameRate, string format)
    {
        return -1;
    }

    /// <summary>
    /// Shows the performer's camera: a silhouette for a negative index (counted back from the end
    /// of the list), else the live device with its mode, flip and deinterlace.
    /// </summary>
    public void SetWebCam(IVE_Settings.VirtualCamera vc)
    {
        if (vc.LiveCameraIndex < 0)
        {
            int i = vc.LiveCameraIndex + Silhouette.Count;
            Renderer r = GetComponent<Renderer>();
            if (i >= 0 && r != null)
            {
                r.material.mainTexture = Silhouette[i];
            }
            return;
        }
        _liveCamera._deviceSelection = SelectDeviceBy.Index;
        _liveCamera._desiredDeviceIndex = vc.LiveCameraIndex;
        _liveCamera._desiredModeIndex = vc.LiveCameraMode;
        _liveCamera.Begin();
        Flip(vc.LiveCameraFlip);
        Deinterlace(vc.Deinterlace);
    }

    public void Flip(bool flip)
    {
        if (_liveCamera.Device != null)
        {
            _liveCamera.Device.FlipX = flip;
        }
    }

    public void Deinterlace(bool value)
    {
        deinterlace = value;
    }
    #endregion

    #region MOVE AND FADE
    public void MoveTo(Vector3 position, float time, CameraMovement.MovementInterpolation interpolation)
    {
        StopMove();
        move = StartCoroutine(Moving(position, time, interpolation));
    }

    private IEnumerator Moving(Vector3 position, float time, CameraMovement.MovementInterpolation interpolation)
    {
        Vector3 start = transform.position;
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            float k = t / time;
            if (interpolation != CameraMovement.MovementInterpolation.Linear)
            {
                k = Mathf.SmoothStep(0f, 1f, k);
            }
            transform.position = Vector3.Lerp(start, position, k);
            yield return null;
        }
        transform.position = position;
        move = null;
    }

    public void StopMove()
    {
        if (move != null)
        {
            StopCoroutine(move);
            move = null;
        }
    }

    public void FadeIn(float time)
    {
        StopFade();
        fade = StartCoroutine(Fading(1f, time));
    }

    /// <summary>
    /// Fades to transparent, then hides the performer.
    /// </summary>
    public void FadeOut(float time)
    {
        StopFade();
        fade = StartCoroutine(Fading(0f, time));
    }

    private IEnumerator Fading(float alpha, float time)
    {
        Renderer r = GetComponent<Renderer>();
        Color c = r != null ? r.material.color : Color.white;
        float start = alpha > 0f ? 0f : c.a;
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            c.a = Mathf.Lerp(start, alpha, t / time);
            if (r != null)
            {
                r.material.color = c;
            }
            yield return null;
        }
        c.a = alpha;
        if (r != null)
        {
            r.material.color = c;
        }
        fade = null;
        if (alpha <= 0f)
        {
            gameObject.SetActive(false);
        }
    }

    public void StopFade()
    {
        if (fade != null)
        {
            StopCoroutine(fade);
            fade = null;
        }
    }
    #endregion
}
