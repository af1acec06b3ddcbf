// Stand-in for the game engine's audio (UnityEngine, UnityEngine.Audio): nothing is heard. A
// source keeps its clock, so that a playing or scheduled clip's time runs with the frames.
namespace UnityEngine {
  public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

  public static class AudioSettings {
    /// <summary>
    /// Frame time here; Unity's dspTime is the audio system's own clock.
    /// </summary>
    public static double dspTime {
      get { return Time.time; }
    }
  }

  public class AudioClip : Object {
    public float length { get; private set; }
    /// <summary>
    /// Always Loaded here; Unity reports the clip's real load state.
    /// </summary>
    public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
      return new AudioClip { name = name, length = (float) lengthSamples / frequency };
    }
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public bool mute, loop, playOnAwake = true, bypassEffects;
    public float spatialBlend;
    public Audio.AudioMixerGroup outputAudioMixerGroup;
    double start = -1, end = double.MaxValue;

    void OnEnable() {
      if (playOnAwake && clip != null) {
        Play();
      }
    }

    // Seconds into the clip: from the start of play, wrapping when it loops.
    public float time {
      get {
        double t = AudioSettings.dspTime - start;
        if (!isPlaying || t < 0) {
          return 0;
        }
        return clip != null && loop && clip.length > 0 ? (float) (t % clip.length) : (float) t;
      }
    }

    public bool isPlaying {
      get {
        double now = AudioSettings.dspTime;
        if (start < 0 || now >= end) {
          return false;
        }
        return loop || clip == null || now - start < clip.length || now < start;
      }
    }

    public void Play() {
      PlayScheduled(AudioSettings.dspTime);
    }

    public void PlayScheduled(double time) {
      start = time;
      end = double.MaxValue;
    }

    public void SetScheduledEndTime(double time) {
      end = time;
    }
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object {
  }

  public class AudioMixerSnapshot : Object {
  }

  public class AudioMixer : Object {
    public AudioMixerGroup[] groups = { new AudioMixerGroup { name = "Master" } };

    public AudioMixerGroup[] FindMatchingGroups(string subPath) {
      return System.Array.FindAll(groups, g => g.name.StartsWith(subPath));
    }

    /// <summary>
    /// Always true here; Unity's SetFloat returns false for a name that is not an exposed
    /// parameter.
    /// </summary>
    public bool SetFloat(string name, float value) {
      return true;
    }

    public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) {
    }
  }
}
