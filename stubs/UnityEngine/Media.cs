// Stand-in for Unity's animation, audio, events, UI, TextMeshPro and video (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    // Built by the host in place of an animator controller asset: the parameters it declares.
    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = Array.Empty<AnimatorControllerParameter>();
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly Dictionary<int, float> floats = new Dictionary<int, float>(), speeds = new Dictionary<int, float>();
        readonly HashSet<int> triggers = new HashSet<int>();

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController?.parameters ?? Array.Empty<AnimatorControllerParameter>();
        public static int StringToHash(string name) => Host.Id(name);
        public void SetFloat(int id, float value) => floats[id] = value;

        // Eases toward value over about dampTime seconds.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            speeds.TryGetValue(id, out float speed);
            floats[id] = Mathf.SmoothDamp(GetFloat(id), value, ref speed, dampTime, float.PositiveInfinity, deltaTime);
            speeds[id] = speed;
        }

        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetTrigger(string name) => triggers.Add(StringToHash(name));
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public bool GetBool(string name) => triggers.Contains(StringToHash(name));
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// This stub ignores channels and stream and keeps no sample data. As in Unity, length in
        /// seconds is samples over frequency.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f, pitch = 1f;
        bool playing;
        float oneShotLeft;

        public float time { get; set; }
        public bool isPlaying => playing || oneShotLeft > 0f;

        public void Play() => playing = clip != null;

        public void Stop()
        {
            playing = false;
            time = 0f;
        }

        public void PlayOneShot(AudioClip shot) => oneShotLeft = MathF.Max(oneShotLeft, shot.length);

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        // A clip that does not loop stops after its length.
        internal override void Tick(float dt)
        {
            oneShotLeft -= dt;
            if (!playing) return;
            time += dt * pitch;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        /// <summary>
        /// The listeners run straight from the list, so adding one during Invoke makes List.ForEach
        /// throw InvalidOperationException. Unity runs a copy and picks up the new listener on the
        /// next Invoke.
        /// </summary>
        public void Invoke() => calls.ForEach(c => c());
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => calls.ForEach(c => c(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour { }
}
