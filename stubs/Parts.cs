// Stand-in for the game engine (not the engine itself): the parts the scripts use. Nothing is
// drawn or heard: the audio device writes "sound: NAME" on the console, the animator only keeps
// its values, and colliders are boxes for the triggers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A blank clip of that length.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public AudioClip clip;
        public bool playOnAwake;

        public bool isPlaying { get; private set; }
        [NonSerialized] bool awake;

        /// <summary>Plays the clip when the source becomes active, if playOnAwake is set.</summary>
        internal void Refresh()
        {
            bool now = isActiveAndEnabled && !gameObject.IsAsset;
            if (now && !awake && playOnAwake)
            {
                Play();
            }
            awake = now;
        }

        public void Play()
        {
            isPlaying = true;
            Emit(clip);
        }

        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => Emit(clip);
        public void PlayOneShot(AudioClip clip, float volumeScale) => Emit(clip);

        static void Emit(AudioClip clip)
        {
            if (clip is not null)
            {
                Console.WriteLine("sound: " + clip.name);
            }
        }
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class RuntimeAnimatorController : Object { }

    /// <summary>Keeps the values it is given; triggers read back as true through GetBool.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public AnimatorUpdateMode updateMode;

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
        public void SetTrigger(string name) => bools[name] = true;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0;
    }

    /// <summary>Draws nothing: Play and Stop have nothing to show.</summary>
    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
    }

    public class SpriteRenderer : Component { }

    public class Camera : Behaviour { }

    public class LineRenderer : Component
    {
        [SerializeField] Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    /// <summary>Axis-aligned: center and size scaled by lossyScale around the position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    /// <summary>With no worldCamera the canvas covers the screen and its world units are pixels.</summary>
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Component
    {
        public bool blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 worldPosition) => new Vector2(worldPosition.x, worldPosition.y);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
