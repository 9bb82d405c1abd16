/*
 * Shows one player's row with name, ready status and Steam avatar, fed through the On...Changed
 * setters. Setting the Steam id starts an avatar lookup. If Steam has not cached the image yet,
 * the lookup returns early. The AvatarImageLoaded callback registered in Start, and disposed in
 * OnDestroy, then fills in the picture when the image arrives.
 */
using JetBrains.Annotations;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomPlayerUI : MonoBehaviour
{
    [Header("Player Components")]
    public RawImage profilePic;

    [Header("Child Text Objects")]
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI playerStatusText;

    public ulong playerSteamId;

    public bool status = false;

    private bool avatarReceived;

    protected Callback<AvatarImageLoaded_t> imageLoaded;

    void Start()
    {
        imageLoaded = Callback<AvatarImageLoaded_t>.Create(OnImageLoaded);
    }

    void OnDestroy()
    {
        imageLoaded?.Dispose();
    }

    public void SetLocalPlayer()
    {
    }

    public void OnPlayerNameChanged(string newPlayerName)
    {
        playerNameText.text = newPlayerName;
    }

    public void OnPlayerStatusChanged(bool newPlayerStatus)
    {
        status = newPlayerStatus;

        ChangeReadyStatus();
    }

    public void OnPlayerImageChanged(Texture2D newPlayerImage)
    {
        profilePic.texture = newPlayerImage;
    }

    public void OnPlayerSteamIdChanged(ulong newSteamId)
    {
        Debug.Log("OnPlayerSteamIdChanged{} ->");
        playerSteamId = newSteamId;
        SetPlayerData();
    }

    public void SetPlayerData()
    {
        Debug.Log("SetPlayerData{} ->");

        // avatarReceived is set once any lookup reaches GetSteamImageAsTexture, so a later Steam
        // id change does not fetch the picture again.
        if (!avatarReceived)
        {
            GetPlayerIcon();
        }
    }


    public void ChangeReadyStatus()
    {
        // Maps the flag to a label and colour: true gives green "Ready", false gives red "Not
        // Ready".
        if (status)
        {
            playerStatusText.text = "Ready";
            playerStatusText.color = Color.green;
        }
        else
        {
            playerStatusText.text = "Not Ready";
            playerStatusText.color = Color.red;
        }
    }


    public void GetPlayerIcon()
    {
        int imageId = SteamFriends.GetLargeFriendAvatar((CSteamID)playerSteamId);
        // -1 means Steam is still fetching the image; OnImageLoaded sets the picture once it is
        // loaded.
        if (imageId == -1)
        {
            return;
        }

        profilePic.texture = GetSteamImageAsTexture(imageId);
    }

    private void OnImageLoaded(AvatarImageLoaded_t callback)
    {
        // This callback fires for every avatar Steam loads, not just this row's, so only an image
        // for the stored id is used.
        if (callback.m_steamID.m_SteamID == playerSteamId)
        {
            profilePic.texture = GetSteamImageAsTexture(callback.m_iImage);
        }
    }

    private Texture2D GetSteamImageAsTexture(int iImage)
    {
        Texture2D texture = null;
        bool isValid = SteamUtils.GetImageSize(iImage, out uint width, out uint height);

        if (isValid)
        {
            // Steam returns 4 bytes per pixel (RGBA), so a 64×64 image needs 64 × 64 × 4 = 16,384
            // bytes.
            byte[] image = new byte[width * height * 4];

            isValid = SteamUtils.GetImageRGBA(iImage, image, (int)(width * height * 4));

            if (isValid)
            {
                // An RGBA32 texture with no mipmaps in linear space; LoadRawTextureData needs the
                // buffer size to match that format exactly, and Apply uploads it to the GPU.
                texture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
                texture.LoadRawTextureData(image);
                texture.Apply();
            }
        }

        avatarReceived = true;
        return texture;
    }
}
