using UnityEngine;

/// <summary>
/// A camera stop of the cutscene: the camera goes to this transform's position with this size.
/// </summary>
public class CutsceneCameraMarker : MonoBehaviour
{
    [Header("Marker")]
    [Tooltip("Matched exactly against the timeline's marker ids.")]
    [SerializeField] private string markerId;
    [SerializeField] private float orthographicSize = 5f;

    public string MarkerId => markerId;
    public float OrthographicSize => orthographicSize;
}
