/*
 * Drives a slider as a rate control. Moving it off zero starts a loop that, about eventsPerSecond
 * times a second, adds the slider's current offset to an accumulated value, shows it in a text
 * field and raises OnInfiniteSliderValueChanged. A mouse-up on the drag container snaps the slider
 * back to zero and cancels the loop by swapping in a fresh CancellationTokenSource. SetSliderValue
 * overwrites the accumulated value without raising the event.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Cysharp.Threading.Tasks;
using System.Threading;

public class InfiniteSliderController : IDisposable
{
    public event Action<float> OnInfiniteSliderValueChanged;

    private float value;
    private int frequency;
    private Slider slider;
    private TextField valueField;
    private CancellationTokenSource cancellationTokenSource;
    public InfiniteSliderController(VisualElement element, ushort maxDelta = 10, ushort eventsPerSecond = 10, string format = "N2")
    {
        cancellationTokenSource = new CancellationTokenSource();
        // Delay between ticks in milliseconds, by integer division: 10 events per second gives 100
        // ms.
        frequency = 1000 / eventsPerSecond;

        #region Variables
        slider = element.Q<Slider>("infinite_slider");
        VisualElement sliderTracker = slider.Q("unity-drag-container");
        #endregion

        #region Setup
        slider.lowValue = -maxDelta;
        slider.highValue = maxDelta;

        slider.value = 0;
        #endregion

        #region Events
        slider.RegisterValueChangedCallback(evt =>
        {
            // A loop starts only when the slider leaves zero, so later moves in the same drag
            // change the step of the running loop instead of starting another.
            if (evt.previousValue != 0)
                return;

            var token = cancellationTokenSource.Token;

            UniTask.RunOnThreadPool(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // UI elements and the event are touched on the main thread; only the wait
                    // happens on the thread pool.
                    await UniTask.SwitchToMainThread();
                    
                    // Each tick adds the live slider position, so at 2.5 with a 100 ms delay the
                    // value grows by 25 per second.
                    value += slider.value;
                    valueField.value = value.ToString(format);

                    OnInfiniteSliderValueChanged?.Invoke(value);

                    await UniTask.SwitchToThreadPool();

                    await UniTask.Delay(frequency, cancellationToken: token);
                }
            },true);        
        });
        
        sliderTracker.RegisterCallback<MouseUpEvent>(evt =>
        {
            Debug.Log("MouseUpEvent fired");

            slider.value = 0;

            // Cancelling ends the running loop's delay; the new source gives the next drag a token
            // that is not already cancelled.
            cancellationTokenSource.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
        });
        #endregion

        #region UI
        valueField = element.Q<TextField>("value_field");
        #endregion
    }

    public void SetSliderValue(float value)
    {
        this.value = value;
        // Uses the default float formatting, not the constructor's format argument.
        valueField.value = value.ToString();
    }

    public void Dispose()
    {
        cancellationTokenSource?.Dispose();
    }
}
