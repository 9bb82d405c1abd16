/*
 * Keeps this object at a fixed offset from the target: on Start it snaps there and faces the
 * target, then eases toward that point every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraTargetSwitcher : MonoBehaviour
{
    public GameObject target;
    public float moveSpeed = 3.5f;
    public static CameraTargetSwitcher Instance;
    public Vector3 cameraOffset = new Vector3(0, 10, -10);
    private GameObject lastTarget;

    void Start()
    {
        if(target != null)
        {
            transform.position = target.transform.position + cameraOffset;
            transform.LookAt(target.transform);
        }
    }

    void Update()
    {
        if (target != null)
        {
            // Each frame covers a fraction moveSpeed × deltaTime of the remaining gap, e.g. 3.5 /
            // 60 ≈ 6% at 60 fps; it does not turn to face the target again.
            transform.position = Vector3.Lerp(transform.position,target.transform.position + cameraOffset, moveSpeed * Time.deltaTime);
        }
    }

}
