/*
 * Wraps a Unity VideoPlayer for one item. SetUrl starts preparation, configuring the player on
 * first use; PrepareCompleted then runs FirstFrame, which records the video's aspect ratio on the
 * item, creates the overlay texture and sets Prepared, the flag IVE_Main waits on. Until the
 * player is prepared and its object is active, the playback and seek methods do nothing and return
 * 0 where they return a time.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class IVE_Movie : MonoBehaviour
{
    public VideoPlayer MoviePlayer;
    public bool Prepared { get; protected set; }
    public bool HasError { get; protected set; }
    public string Error { get; protected set; } = "";
    public bool Initialized { get; protected set; }
    public double Length
    {
        get
        {
            if (IsPrepared() == true)
            {
                return MoviePlayer.length;
            }

            return 0;
        }
    }

    public double GetTime
    {
        get
        {
            return MoviePlayer.time;
        }
    }

    public IVE_Settings.Item item;
    IEnumerator OnPlayAction;

    /// <summary>
    /// Starts with audio track 0 muted and looping on; only the parameterless Play unmutes it.
    /// </summary>
    public void Init()
    {
        MoviePlayer.SetDirectAudioMute(0, true);
        MoviePlayer.playOnAwake = true;
        MoviePlayer.waitForFirstFrame = false;
        MoviePlayer.isLooping = true;
        MoviePlayer.skipOnDrop = true;
        MoviePlayer.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.Direct;


        MoviePlayer.prepareCompleted += PrepareCompleted;

        // Returning true lets the application quit once the player has been stopped.
        Application.wantsToQuit += WantsToQuit;
        Application.runInBackground = true;

        Initialized = true;
    }

    bool WantsToQuit() {
        if (MoviePlayer != null)
        {
            MoviePlayer.Stop();
        }
        return true;
    }

    /// <summary>
    /// The error handler is added for each preparation and removed by whichever of PrepareCompleted
    /// or ErrorReceived runs first.
    /// </summary>
    public void SetUrl(string url)
    {
        if (!Initialized)
        {
            Init();
        }
        Error = "";
        HasError = Prepared = false;
        MoviePlayer.errorReceived += ErrorReceived;
        MoviePlayer.url = url;
        MoviePlayer.SetDirectAudioMute(0, true);
        MoviePlayer.Prepare();
    }

    void PrepareCompleted(VideoPlayer vPlayer)
    {
        MoviePlayer.errorReceived -= ErrorReceived;
        FirstFrame();
    }

    void ErrorReceived(VideoPlayer vPlayer, string message)
    {
        Error = message;
        item.error = Error + System.Environment.NewLine + item.Description();
        Debug.LogError(Error);
        HasError = true;
        MoviePlayer.errorReceived -= ErrorReceived;
    }

    /// <summary>
    /// While the player is not prepared, this starts preparation and returns false, so callers have
    /// to try again later.
    /// </summary>
    bool IsPrepared()
    {
        if (!MoviePlayer.gameObject.activeInHierarchy)
        {
            return false;
        }
        if (!MoviePlayer.isPrepared)
        {
            MoviePlayer.Prepare();
            return false;
        }
        return true;
    }

    public void Play()
    {
        if (!IsPrepared())
        {
            return;
        }
        
        MoviePlayer.SetDirectAudioMute(0, false);
        MoviePlayer.Play();
    }

    public void Pause()
    {
        if (!IsPrepared())
        {
            return;
        }

        MoviePlayer.Pause();
        if (OnPlayAction != null)
        {
            StopCoroutine(OnPlayAction);
        }
    }

    public void Stop()
    {
        Pause();
        Rewind();
    }

    public double Rewind()
    {
        return SetTime(0);
    }

    /// <summary>
    /// Length of one frame: a 10 s video with 250 frames gives 0.04 s, so NextFrame moves forward
    /// 0.16 s and PreviosFrame back 0.04 s.
    /// </summary>
    private double frameTime { get { return ((double)MoviePlayer.length / (double)MoviePlayer.frameCount); } }
    public double NextFrame()
    {
        return SetTime(MoviePlayer.time + 4 * frameTime);
    }

    public double PreviosFrame()
    {
        return SetTime(MoviePlayer.time - frameTime);
    }

    /// <summary>
    /// Clamps into the video's length and returns the time actually set: with a length of 10, 12
    /// becomes 10 and -0.5 becomes 0.
    /// </summary>
    public double SetTime(double time)
    {
        if (!IsPrepared())
        {
            return 0;
        }

        if (time < 0)
        {
            time = 0;
        }

        if (time > MoviePlayer.length)
        {
            time = MoviePlayer.length;
        }

        MoviePlayer.time = time;
        return time;
    }

    /// <summary>
    /// Prepared is set last, after the pause and rewind, so anything waiting on it finds the movie
    /// at time 0.
    /// </summary>
    void FirstFrame()
    {
        // Automatically scale update quad with video ratio
        if (MoviePlayer.texture.height > 0)
        {
            // A 1920 by 1080 frame gives about 1.78, stored as the x scale with y and z left at 1.
            float ratio = (float)MoviePlayer.texture.width / (float)MoviePlayer.texture.height;
            if (item.movie.playOnObject)
            {
                item.movie.ratio = new Vector3(ratio, 1, 1);
            }
            else
            {
                item.ratio = new Vector3(ratio, 1, 1);
            }
        }

        IVE_Main.IVE_Loader.CreateOverlayTexture(gameObject, item.ratio.x);

        if (!item.movie.playOnAwake)
        {
            MoviePlayer.Pause();
        }
        Rewind();
        Prepared = true;
    }

    /// <summary>
    /// Unlike Play, this does not unmute the audio; the coroutine moves the controller's slider
    /// each frame while the player runs, and Pause stops it.
    /// </summary>
    public void Play(PlayToolbarController controller)
    {
        if (!IsPrepared())
        {
            return;
        }

        MoviePlayer.Play();
        OnPlayAction = OnPlay(controller);
        StartCoroutine(OnPlayAction);

    }

    private IEnumerator OnPlay(PlayToolbarController controller)
    {
        while (MoviePlayer.isPlaying)
        {
            controller.UpdateSlider((float)MoviePlayer.time);
            yield return (null);
        }
    }
}
