// Stand-in for the Unity engine: 2D bodies, box colliders and the queries the scripts make.
// No gravity; a body moves by its velocity or MovePosition at each physics step, and stops short of
// another body's collider unless IgnoreCollision lets the pair pass.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        internal Vector2? moveTarget;
        public Vector2 linearVelocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 target) => moveTarget = target;
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal abstract Vector2[] Corners(Vector2 shift);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2[] Corners(Vector2 shift)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 center = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y) + shift;
            // The box ignores the transform's rotation and always uses angle 0, whereas Unity's
            // colliders turn with the transform.
            return Physics2D.Box(center, new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)), 0f);
        }
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            Vector2[] box = Box(point, size, angle);
            return Colliders(layerMask).Where(c => Overlap(box, c.Corners(Vector2.zero))).ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            Colliders(layerMask).FirstOrDefault(c =>
            {
                // Collider boxes are axis-aligned: corner 0 is the lowest, corner 2 the highest.
                Vector2[] box = c.Corners(Vector2.zero);
                float dx = Mathf.Clamp(point.x, box[0].x, box[2].x) - point.x;
                float dy = Mathf.Clamp(point.y, box[0].y, box[2].y) - point.y;
                return dx * dx + dy * dy <= radius * radius;
            });

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        internal static Vector2[] Box(Vector2 center, Vector2 size, float angle)
        {
            double radians = angle * Math.PI / 180.0;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            Vector2 Corner(float x, float y) => center + new Vector2(x * cos - y * sin, x * sin + y * cos);
            return new[] { Corner(-hx, -hy), Corner(hx, -hy), Corner(hx, hy), Corner(-hx, hy) };
        }

        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody2D body in Object.FindObjectsByType<Rigidbody2D>())
            {
                Vector2 from = body.position;
                Vector2 to = body.moveTarget ?? from + body.linearVelocity * deltaTime;
                body.moveTarget = null;

                // Unity resolves contacts with a collision response. Here a blocked move only
                // keeps the old x, the y part still applies, and linearVelocity is left unchanged.
                if (Blocked(body, to - from))
                {
                    to.x = from.x;
                }

                body.position = to;
            }
        }

        private static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsByType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        // Blocked by a collider of another body that the move newly overlaps; ground has no body.
        private static bool Blocked(Rigidbody2D body, Vector2 shift)
        {
            Collider2D own = body.GetComponent<Collider2D>();

            if (own == null || !own.enabled)
            {
                return false;
            }

            Vector2[] before = own.Corners(Vector2.zero);
            Vector2[] after = own.Corners(shift);

            return Colliders(~0).Where(other => other.attachedRigidbody != null && other.attachedRigidbody != body && !ignored.Contains((own, other)))
                .Select(other => other.Corners(Vector2.zero))
                .Any(corners => !Overlap(before, corners) && Overlap(after, corners));
        }

        // Separating axes: two rectangles overlap unless an edge normal of one separates them.
        private static bool Overlap(Vector2[] a, Vector2[] b)
        {
            foreach (Vector2[] shape in new[] { a, b })
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector2 edge = shape[i + 1] - shape[i];
                    var axis = new Vector2(-edge.y, edge.x);
                    (float minA, float maxA) = Project(a, axis);
                    (float minB, float maxB) = Project(b, axis);

                    if (maxA < minB || maxB < minA)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static (float, float) Project(Vector2[] corners, Vector2 axis)
        {
            float[] d = corners.Select(p => p.x * axis.x + p.y * axis.y).ToArray();
            return (d.Min(), d.Max());
        }
    }
}
