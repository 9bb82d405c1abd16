using UnityEngine;

public class PlayerRoomManager : MonoBehaviour
{
    
    /// <summary>
    /// Holds no behaviour. Unity still calls the empty methods while the component is enabled.
    /// </summary>
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
