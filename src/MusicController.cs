/*
 * Plays a list of music clips as sample-aligned loops and moves the audio mixer between menu,
 * gameplay and game-over snapshots. Start creates one muted, looping AudioSource per clip on this
 * object, starts the LoopScheduler coroutine, and plays the first loop once its audio data has
 * loaded. Each frame, LoopScheduler checks whether the current loop is about to end. If so,
 * AdvanceToNextLoop picks the next loop by loopType and schedules the hand-over on the DSP clock,
 * and the color controller is told to switch in step. GameDidStart records the time used to hold
 * back advances just after a game begins.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MusicController : MonoBehaviour
{

    public const bool MusicUpdatesColors = true;

    public AudioMixer mixer;
    public AudioClip[] musicClips;

    public enum QLoopType
    {
        Straight,
        PingPong,
        LastTwo,
    }

    public QLoopType loopType = QLoopType.Straight;
    public bool advance;
    public bool skipIntro;

    /// <summary>
    /// Wraps mixer snapshot transitions. Its mixer is assigned in Start, so a transition is only
    /// possible after Start has run.
    /// </summary>
    [System.Serializable]
    public class SnapshotManager{

        [HideInInspector]
        public AudioMixer mixer;
        public AudioMixerSnapshot menuSnap;
        public AudioMixerSnapshot inGameSnap;
        public AudioMixerSnapshot gameOverSnap;

        /// <summary>
        /// One-element arrays are reused on every transition. A weight of 1 blends fully to the
        /// single target snapshot.
        /// </summary>
        AudioMixerSnapshot[] target = new AudioMixerSnapshot[1];
        float[] weights = new float[1]{1f};

        public void TransitionToSnapshot(AudioMixerSnapshot snap, float duration = 1.8f){
            target[0] = snap;
            mixer.TransitionToSnapshots(target, weights, duration);
        }
    }
    
    public SnapshotManager snapshots = new SnapshotManager();

    /// <summary>
    /// Indexed in parallel with musicClips, so a loop's index is its clip's index. current is the
    /// index of the loop that is playing or scheduled.
    /// </summary>
    AudioSource[] musicLoops;
    int current;

    // Steps of the PingPong loop order
    int playhead;

    /// <summary>
    /// Precondition: musicLoops exists and current is in range, which needs at least one clip.
    /// </summary>
    AudioSource currentSource { get { return musicLoops[current]; } }

    float gameStartTime;

    IEnumerator Start()
    {
        CreateAudioSources();

        snapshots.mixer = mixer;

        StartCoroutine(LoopScheduler());

        // Play is delayed until the clip's data is loaded, so playback does not start late or
        // silent on a clip that is still loading.
        while (currentSource.clip.loadState != AudioDataLoadState.Loaded)
        {
            // Wait for it to load
            yield return null;
        }
        currentSource.Play();
    }

    void CreateAudioSources()
    {
        int n = musicClips.Length;
        if (n == 0)
        {
            return;
        }
        musicLoops = new AudioSource[n];

        // Every loop is routed to the first group that matches "Master", so the mixer's snapshots
        // and exposed parameters affect all loops.
        AudioMixerGroup masterGroup = mixer.FindMatchingGroups("Master")[0];

        for (int i = 0; i < musicClips.Length; i++)
        {
            AudioSource loop = gameObject.AddComponent<AudioSource>();
            musicLoops[i] = loop;

            // Sources start muted. SetAudioSourcesMuted is what can unmute them.
            loop.mute = true;
            loop.clip = musicClips[i];
            loop.loop = true;
            loop.playOnAwake = false;

            loop.outputAudioMixerGroup = masterGroup;

            loop.spatialBlend = 0;
        }
    }

    public void TransitionToMainMenu()
    {
        snapshots.TransitionToSnapshot(snapshots.menuSnap, 1.8f);
    }
    public void TransitionToGameplay()
    {
        snapshots.TransitionToSnapshot(snapshots.inGameSnap, 1.8f);
    }
    public void TransitionToGameOver()
    {
        snapshots.TransitionToSnapshot(snapshots.gameOverSnap, 1.8f);
    }

    public void GameDidStart()
    {
        gameStartTime = Time.time;
    }

    /// <summary>
    /// Polls every frame. loopCheckAhead is the window before a loop's end in which the next loop
    /// is scheduled.
    /// </summary>
    IEnumerator LoopScheduler()
    {
        float loopCheckAhead = 0.1f;
        while (true)
        {
            if (currentSource != null)
            {
                if (currentSource.isPlaying)
                {
                    // Seconds left in the current clip. For example, with an 8 s clip at time
                    // 7.95, deadline is 0.05. That is below 0.1, so an advance is scheduled.
                    double deadline = currentSource.clip.length - currentSource.time;

                    float sinceStart = Time.time - gameStartTime;
                    // Advances are held back if the loop would end less than 5 s after
                    // GameDidStart. For example, a game that started 2 s ago with deadline 0.05
                    // gives 2.05 < 5, so the loop repeats. Before GameDidStart is called,
                    // gameStartTime is 0 and Time.time alone is used.
                    bool skipAdvance = sinceStart + deadline < 5;

                    if (advance && !skipAdvance && deadline < loopCheckAhead)
                    {
                        AdvanceToNextLoop(deadline);

                        // The color change is delayed by the same deadline, so it lands when the
                        // new loop starts.
                        StartCoroutine(ColorController.Instance.ActivateNextSetDelayed((float)deadline));

                        // Waits twice the check window. This is longer than the remaining deadline
                        // (under 0.1 s), so the same loop end is not scheduled again.
                        yield return new WaitForSeconds(loopCheckAhead * 2);
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Schedules on AudioSettings.dspTime rather than Time.time, because audio scheduling runs on
    /// the DSP clock and gives a gapless, sample-accurate switch.
    /// </summary>
    void AdvanceToNextLoop(double deadline)
    {
        double nextPlayTime = AudioSettings.dspTime + deadline;
        int next = current;

        if (loopType == QLoopType.Straight)
        {
            // Cycles through all loops. For example, with 3 clips, 0, 1, 2, 0 and so on.
            next = (current + 1) % musicLoops.Length;
        }
        else if (loopType == QLoopType.PingPong)
        {
            playhead++;
            // playhead counts advances and bounces between 0 and n-1. For example, with 4 clips,
            // playheads 1 to 6 give 1, 2, 3, 2, 1, 0.
            next = Mathf.FloorToInt(Mathf.PingPong(playhead, musicLoops.Length - 1));
        }
        else if (loopType == QLoopType.LastTwo)
        {
            // Bounces from the current index rather than a counter. With 4 clips, 2 gives
            // PingPong(3,3)=3 and 3 gives PingPong(4,3)=2, so playback alternates between the last
            // two loops once it reaches them.
            next = Mathf.FloorToInt(Mathf.PingPong(current + 1, musicLoops.Length - 1));
        }

        // Index 0 is treated as the intro. With skipIntro set, any wrap to 0 goes to loop 1
        // instead.
        if (next == 0 && skipIntro)
        {
            next = 1;
        }

        // Nothing is scheduled when the loop would not change, for example with a single clip
        // or when the intro is skipped while loop 1 plays.
        if (next == current)
        {
            return;
        }

        AudioSource nextSource = musicLoops[next];

        // Schedule the current to end at the deadline time
        currentSource.SetScheduledEndTime(nextPlayTime);

        // Schedule the next to play at the deadline time
        nextSource.PlayScheduled(nextPlayTime);

        // current is switched now, before the hand-over is heard. LoopScheduler's wait covers the
        // gap.
        current = next;
    }

    IEnumerator DebugLogger()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f / 1.5f);
        }
    }

    /// <summary>
    /// Sets the exposed mixer parameter "MusicVolume" and labels the currently selected UI object.
    /// For example, -12.5 shows "Music -12.50 dB". A selected object with a Text child is required.
    /// </summary>
    public void DebugSetMusicVolume(float value)
    {
        mixer.SetFloat("MusicVolume", value);
        EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text = string.Format("Music {0:##.00} dB", value);
    }

    public void DebugSetLowpassCutoff(float value)
    {
        mixer.SetFloat("LowCut", value);
        // The "####" format drops decimals. For example, 440.4 shows "Cutoff 440 Hz".
        EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text = string.Format("Cutoff {0:####} Hz", value);
    }

    public void SetAudioSourcesMuted(bool mute)
    {
        // GetComponentsInChildren includes this object, so the loop sources added in
        // CreateAudioSources are covered as well as any children.
        foreach (AudioSource source in transform.GetComponentsInChildren<AudioSource>())
        {
            source.mute = mute;
            // Mixer effects are bypassed along with muting.
            source.bypassEffects = mute;
        }

        GameController.Instance.muteMusic = mute;
    }
}
