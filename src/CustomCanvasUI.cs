/*
 * Holds the scene's players and main panels behind a static reference set in Awake, so player
 * objects can reach them without searching the scene.
 */
using UnityEngine;

public class CustomCanvasUI : MonoBehaviour
{
    public static CustomCanvasUI instance;   // Singleton

    [Tooltip("Assign Main Panel so it can be turned on from Player:OnStartClient")]
    public RectTransform mainPanel;


    [Tooltip("Assign Players Panel for instantiating PlayerUI as child")]
    public RectTransform playersPanel;


    void Awake()
    {
        instance = this;
    }

}
