/*
 * Wraps a playback toolbar's slider and six buttons, found by name under root, re-raising their UI
 * events as public C# events and letting each control be hidden or disabled. SetMovie binds those
 * events to an IVE_Movie. It clears every subscriber, sets the slider range to the movie length,
 * then routes slider moves to SetTime and the buttons to the movie. Times returned by the movie
 * are written back with SetValueWithoutNotify, so OnPlaySlider does not fire and seek again.
 * UpdateSlider and InitializeSlider move the slider the same silent way.
 */
using UnityEngine.UIElements;

public class PlayToolbarController
{
    private readonly Slider PlaySlider;
    private readonly Button PreviousFrameButton;
    private readonly Button RewindButton;
    private readonly Button PlayButton;
    private readonly Button PauseButton;
    private readonly Button StopButton;
    private readonly Button NextFrameButton;

    public event EventCallback<ChangeEvent<float>> OnPlaySlider;
    public event EventCallback<ClickEvent> OnPreviousFrameButton;
    public event EventCallback<ClickEvent> OnRewindButton;
    public event EventCallback<ClickEvent> OnPlayButton;
    public event EventCallback<ClickEvent> OnPauseButton;
    public event EventCallback<ClickEvent> OnStopButton;
    public event EventCallback<ClickEvent> OnNextFrameButton;

    public PlayToolbarController(VisualElement root, bool hidePlaySlider = false, bool hidePreviosFrameBtn = false, bool hideRewindBtn = false, bool hidePlayBtn = false, bool hidePauseBtn = false, bool hideStopBtn = false, bool hideNextFrameBtn = false)
    {
        #region Variables
        PlaySlider = root.Q<Slider>("play_slider");
        // The lambda reads the event when it fires, so handlers added later, including SetMovie's,
        // are reached.
        PlaySlider.RegisterValueChangedCallback(evt => OnPlaySlider?.Invoke(evt));

        PreviousFrameButton = root.Q<Button>("previous-frame_btn");
        PreviousFrameButton.RegisterCallback<ClickEvent>(evt => OnPreviousFrameButton?.Invoke(evt));

        RewindButton = root.Q<Button>("rewind_btn");
        RewindButton.RegisterCallback<ClickEvent>(evt => OnRewindButton?.Invoke(evt));

        PlayButton = root.Q<Button>("play_btn");
        PlayButton.RegisterCallback<ClickEvent>(evt => OnPlayButton?.Invoke(evt));

        PauseButton = root.Q<Button>("pause_btn");
        PauseButton.RegisterCallback<ClickEvent>(evt => OnPauseButton?.Invoke(evt));

        StopButton = root.Q<Button>("stop_btn");
        StopButton.RegisterCallback<ClickEvent>(evt => OnStopButton?.Invoke(evt));

        NextFrameButton = root.Q<Button>("next-frame_btn");
        NextFrameButton.RegisterCallback<ClickEvent>(evt => OnNextFrameButton?.Invoke(evt));
        #endregion

        #region Setup
        // DisplayStyle.None removes a control from layout; its callbacks stay registered.
        PlaySlider.style.display = hidePlaySlider ? DisplayStyle.None : DisplayStyle.Flex;
        PreviousFrameButton.style.display = hidePreviosFrameBtn ? DisplayStyle.None : DisplayStyle.Flex;
        RewindButton.style.display = hideRewindBtn ? DisplayStyle.None : DisplayStyle.Flex;
        PlayButton.style.display = hidePlayBtn ? DisplayStyle.None : DisplayStyle.Flex;
        PauseButton.style.display = hidePauseBtn ? DisplayStyle.None : DisplayStyle.Flex;
        StopButton.style.display = hideStopBtn ? DisplayStyle.None : DisplayStyle.Flex;
        NextFrameButton.style.display = hideNextFrameBtn ? DisplayStyle.None : DisplayStyle.Flex;
        #endregion
    }

    public void SetEnabled(bool mode)
    {
        PlaySlider.SetEnabled(mode);
        PreviousFrameButton.SetEnabled(mode);
        RewindButton.SetEnabled(mode);
        PlayButton.SetEnabled(mode); 
        PauseButton.SetEnabled(mode);
        StopButton.SetEnabled(mode);
        NextFrameButton.SetEnabled(mode);
    }

    public void InitializeSlider(float min, float max, float value)
    {
        PlaySlider.SetValueWithoutNotify(value);
        PlaySlider.highValue = max;
        PlaySlider.lowValue = min;
    }

    /// <summary>
    /// Rounds to two decimals, e.g. 3.14159 becomes 3.14, and does not raise OnPlaySlider, so
    /// playback updates are not sent back to the movie.
    /// </summary>
    public void UpdateSlider(float value) => PlaySlider.SetValueWithoutNotify(UnityEngine.Mathf.Round(value * 100f) / 100f);

    public void SetMovie(IVE_Movie Movie)
    {
        if (Movie is null)
            return;

        // Clearing first makes a second call replace the previous movie's handlers instead of
        // stacking them; outside subscribers are dropped too.
        ClearEvents();

        InitializeSlider(0, (float)Movie.Length, 0);

        OnPlaySlider += evt => Movie.SetTime(evt.newValue);
        OnPreviousFrameButton += evt => PlaySlider.SetValueWithoutNotify((float)Movie.PreviosFrame());
        OnNextFrameButton += evt => PlaySlider.SetValueWithoutNotify((float)Movie.NextFrame());
        OnRewindButton += evt => PlaySlider.SetValueWithoutNotify((float)Movie.Rewind());
        OnPlayButton += evt => Movie.Play(this);
        OnPauseButton += evt => Movie.Pause();
        // Stop also returns the slider to 0 silently, matching the stopped movie.
        OnStopButton += evt =>
        {
            Movie.Stop();
            PlaySlider.SetValueWithoutNotify(0);
        };
    }

    /// <summary>
    /// Assigning null is allowed only inside the declaring class, which removes every subscriber at
    /// once.
    /// </summary>
    private void ClearEvents()
    {
        OnPlaySlider = null;
        OnPreviousFrameButton = null;
        OnNextFrameButton = null;
        OnRewindButton = null;
        OnPlayButton = null;
        OnPauseButton = null;
        OnStopButton = null;
    }
}
