using UnityEngine;

/// <summary>
/// An authored camera route between two markers through a line of points.
/// </summary>
public class CutsceneCameraPath : MonoBehaviour
{
    [Header("Markers")]
    [SerializeField] private string fromMarkerId;
    [SerializeField] private string toMarkerId;

    [Header("Points")]
    [SerializeField] private Transform[] points;

    public bool IsValid
    {
        get
        {
            if (points == null || points.Length < 2)
            {
                return false;
            }

            foreach (Transform point in points)
            {
                if (point == null)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public bool Matches(string fromId, string toId)
    {
        return fromMarkerId == fromId && toMarkerId == toId;
    }

    /// <summary>
    /// t runs along the points by length: the first point at 0, the last at 1.
    /// </summary>
    public Vector3 EvaluatePosition(float t)
    {
        float totalLength = 0f;

        for (int i = 1; i < points.Length; i++)
        {
            totalLength += Vector3.Distance(points[i - 1].position, points[i].position);
        }

        float remaining = Mathf.Clamp01(t) * totalLength;

        for (int i = 1; i < points.Length; i++)
        {
            Vector3 start = points[i - 1].position;
            Vector3 end = points[i].position;
            float segmentLength = Vector3.Distance(start, end);

            // The last segment takes whatever is left, so rounding never runs past the end.
            if (remaining <= segmentLength || i == points.Length - 1)
            {
                return segmentLength > 0f ? Vector3.Lerp(start, end, remaining / segmentLength) : end;
            }

            remaining -= segmentLength;
        }

        return points[0].position;
    }
}
