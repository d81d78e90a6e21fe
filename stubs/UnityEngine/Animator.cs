// Stand-in for the Unity engine: an Animator with float, bool and trigger parameters. The host gives
// a trigger a clip with its length and animation events, as a clip asset does in Unity; the clip
// plays at the animator's speed and calls its events on this GameObject's scripts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private readonly Dictionary<int, Clip> clips = new Dictionary<int, Clip>();
        private Clip current;
        private float clipTime;
        private bool clipStarting;

        public float speed { get; set; } = 1f;

        /// <summary>
        /// The name of the trigger whose clip is playing, or null.
        /// </summary>
        public string currentClip => current?.name;

        public static int StringToHash(string name) => name.GetHashCode();

        /// <summary>
        /// Host side: the trigger plays this clip; events are (time in seconds, method name).
        /// </summary>
        public void AddClip(string trigger, float length, params (float time, string method)[] events) =>
            clips[StringToHash(trigger)] = new Clip { name = trigger, length = length, events = events };

        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(int id) => triggers.Remove(id);

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => current = null;

        // Back to the default state: parameters cleared and no clip playing.
        public void Rebind()
        {
            floats.Clear();
            bools.Clear();
            triggers.Clear();
            current = null;
        }

        public void Update(float deltaTime)
        {
            // A trigger that has a clip is consumed and starts it; one without waits, as in Unity.
            foreach (int id in triggers.Where(clips.ContainsKey).Take(1).ToList())
            {
                triggers.Remove(id);
                current = clips[id];
                clipTime = 0f;
                clipStarting = true;
            }

            Clip playing = current;

            if (playing == null)
            {
                return;
            }

            float from = clipStarting ? -1f : clipTime;
            clipStarting = false;
            clipTime += deltaTime * speed;

            foreach ((float time, string method) in playing.events)
            {
                // An event may rebind or restart the animator; the old clip's later events are dropped.
                if (current != playing)
                {
                    return;
                }

                if (time > from && time <= clipTime)
                {
                    Fire(method);
                }
            }

            if (current == playing && clipTime >= playing.length)
            {
                current = null;
            }
        }

        private void Fire(string method)
        {
            MonoBehaviour[] receivers = gameObject.components.OfType<MonoBehaviour>()
                .Where(b => Engine.Find(b.GetType(), method) != null).ToArray();

            if (receivers.Length == 0)
            {
                Debug.LogError($"'{name}' AnimationEvent '{method}' has no receiver.");
            }

            foreach (MonoBehaviour receiver in receivers)
            {
                Engine.Send(receiver, method);
            }
        }

        private sealed class Clip
        {
            public string name;
            public float length;
            public (float time, string method)[] events;
        }
    }
}
