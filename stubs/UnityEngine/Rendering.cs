// Stand-in for the Unity engine: camera, sprites, materials, gizmos, UI and audio. Nothing is drawn
// or heard; the state is kept for the host to print, and a clip that plays writes its name.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal const float ScreenWidth = 1920f;
        internal const float ScreenHeight = 1080f;

        public float orthographicSize = 5f;

        /// <summary>
        /// Returns any Camera found, whereas Unity's Camera.main gives the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindAnyObjectByType<Camera>();

        // Orthographic: the view is 2 * orthographicSize world units high on a fixed screen.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = position - transform.position;
            // The screen size is fixed at 1920x1080 and the camera's rotation is ignored, whereas
            // Unity uses the real screen and the full projection.
            float pixelsPerUnit = ScreenHeight / (2f * orthographicSize);
            return new Vector3(ScreenWidth / 2f + local.x * pixelsPerUnit, ScreenHeight / 2f + local.y * pixelsPerUnit, local.z);
        }
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        // No shaders exist here.
        public static Shader Find(string name) => null;
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Material[] sharedMaterials = { new Material(null) { name = "Sprites-Default" } };
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        /// <summary>
        /// These draw calls do nothing here, whereas Unity draws them in the Scene view.
        /// </summary>
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public void Play()
        {
            if (clip != null)
            {
                Console.WriteLine($"[audio] {clip.name}{(loop ? " (loop)" : "")}");
            }
        }

        public void PlayOneShot(AudioClip oneShot) => Console.WriteLine($"[audio] {oneShot.name}");
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        private float fill = 1f;
        public Sprite sprite;
        public Color color = Color.white;

        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : Behaviour
    {
        public string text = "";
    }
}
