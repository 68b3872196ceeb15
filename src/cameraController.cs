using UnityEngine;

/// <summary>
/// Follows the target in x and y and keeps its own z.
/// </summary>
public class cameraController : MonoBehaviour
{
    public static cameraController activeCamera;
    public Transform target;

    void Awake()
    {
        activeCamera = this;
    }

    void LateUpdate()
    {
        transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
    }
}
