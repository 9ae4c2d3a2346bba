/*
 * Makes the first instance of this component the shared one and destroys any later copy. It plays
 * the first microphone's live recording through the attached AudioSource. Start fetches that
 * AudioSource, so it must run before StartStream. StopStream clears the playing flag and halts
 * playback.
 */
using UnityEngine;

public class MicrophoneInput : MonoBehaviour
{
    static MicrophoneInput _instance = null;
    public static MicrophoneInput Instance => _instance;
    AudioSource audioSource;
    bool playing;
    void Awake()
    {
        if (_instance != null)
        {
            if (_instance != this)
            {
                Destroy(gameObject);
                return;
            }
        }
        _instance = this;
    }
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }
    public void StartStream()
    {
        if (Microphone.devices.Length == 0)
        {
            return;
        }
        string mic = Microphone.devices[0];
        // Records into a one-second clip at 44100 Hz with looping on, so the clip buffer is
        // overwritten cyclically while playback loops over it.
        audioSource.clip = Microphone.Start(mic, true, 1, 44100);
        audioSource.loop = true;
        audioSource.Play();
        playing = true;
        // Waits until the microphone has begun to record, so playback does not start on silence.
        while (playing && !(Microphone.GetPosition(mic) > 0))
        {
        }
    }
    public void StopStream()
    {
        playing = false;
        audioSource.Stop();
    }
    void Update()
    {
    }
}
