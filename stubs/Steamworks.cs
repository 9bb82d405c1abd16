// Stand-in for Steamworks.NET, the Steam client and Steam's lobby servers. Each running copy is one Steam user,
// named by the setting STEAM_PERSONA (default: the system user's name). The copies on this machine share users
// and lobbies through the folder in the setting STEAM_STANDIN_DIR (default: steam-standin in the temp folder).

namespace Steamworks;

public struct CSteamID
{
    public ulong m_SteamID;

    public CSteamID(ulong id) => m_SteamID = id;

    public static explicit operator ulong(CSteamID id) => id.m_SteamID;
    public static explicit operator CSteamID(ulong id) => new CSteamID(id);
    public override string ToString() => m_SteamID.ToString();
}

public struct LobbyCreated_t { public ulong m_ulSteamIDLobby; }
public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }
public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; }
public struct AvatarImageLoaded_t { public CSteamID m_steamID; public int m_iImage; }

public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic, k_ELobbyTypeInvisible }

public class Callback<T> : IDisposable
{
    static readonly List<Action<T>> registered = new List<Action<T>>();
    Action<T> func;

    public static Callback<T> Create(Action<T> func)
    {
        registered.Add(func);
        return new Callback<T> { func = func };
    }

    public void Dispose() => registered.Remove(func);

    internal static void Post(T result) => SteamAPI.asked.Add(() => registered.ToList().ForEach(func => func(result)));
}

public static class SteamAPI
{
    internal static List<Action> asked = new List<Action>(), answered = new List<Action>();

    // Steam's answers come from its servers: each is delivered on the second call after it was asked for.
    public static void RunCallbacks()
    {
        var due = answered;
        (answered, asked) = (asked, new List<Action>());
        due.ForEach(deliver => deliver());
    }
}

public static class SteamUser
{
    static string Dir => Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "steam-standin");
    internal static string Persona => Environment.GetEnvironmentVariable("STEAM_PERSONA") ?? Environment.UserName;

    internal static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Dir, name)).FullName;

    // Derived from the persona name (FNV-1a), so that every copy works it out alike; it registers the name.
    public static CSteamID GetSteamID()
    {
        ulong hash = 14695981039346656037;
        foreach (char c in Persona) hash = (hash ^ c) * 1099511628211;
        var id = new CSteamID(76561197960265728 + (hash & 0xFFFFFFFF));
        File.WriteAllText(Path.Combine(Folder("users"), id.ToString()), Persona);
        return id;
    }
}

public static class SteamFriends
{
    internal static readonly List<CSteamID> avatars = new List<CSteamID>();

    public static string GetPersonaName() => SteamUser.Persona;

    public static string GetFriendPersonaName(CSteamID steamIDFriend)
    {
        var file = Path.Combine(SteamUser.Folder("users"), steamIDFriend.ToString());
        return File.Exists(file) ? File.ReadAllText(file) : "[unknown]";
    }

    // The first request for a user's avatar answers -1 and loads it; later ones answer its image at once.
    public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
    {
        if (avatars.Contains(steamIDFriend)) return avatars.IndexOf(steamIDFriend) + 1;
        avatars.Add(steamIDFriend);
        Callback<AvatarImageLoaded_t>.Post(new AvatarImageLoaded_t { m_steamID = steamIDFriend, m_iImage = avatars.Count });
        return -1;
    }
}

// Every avatar is a blank 184×184 RGBA placeholder.
public static class SteamUtils
{
    static bool Loaded(int iImage) => iImage > 0 && iImage <= SteamFriends.avatars.Count;

    public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
    {
        pnWidth = pnHeight = Loaded(iImage) ? 184u : 0;
        return Loaded(iImage);
    }

    public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
    {
        if (!Loaded(iImage) || nDestBufferSize < 184 * 184 * 4) return false;
        Array.Clear(pubDest, 0, 184 * 184 * 4);
        return true;
    }
}

// A lobby is a folder: the file members lists its members in join order, and data-KEY holds each data key.
public static class SteamMatchmaking
{
    static List<CSteamID> found = new List<CSteamID>();
    static readonly HashSet<CSteamID> joined = new HashSet<CSteamID>();

    // Steam takes a user out of its lobbies when the game exits.
    static SteamMatchmaking() => AppDomain.CurrentDomain.ProcessExit += (_, _) => joined.ToList().ForEach(LeaveLobby);

    static string Lobby(CSteamID lobby, string file = "") => Path.Combine(SteamUser.Folder("lobbies"), lobby.ToString(), file);
    static List<string> Members(CSteamID lobby) => File.Exists(Lobby(lobby, "members")) ? File.ReadAllLines(Lobby(lobby, "members")).ToList() : new List<string>();

    public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
    {
        var lobby = new CSteamID(109775240000000000 + (ulong)Random.Shared.NextInt64(1L << 40));
        Directory.CreateDirectory(Lobby(lobby));
        Callback<LobbyCreated_t>.Post(new LobbyCreated_t { m_ulSteamIDLobby = lobby.m_SteamID });
        JoinLobby(lobby);
    }

    public static void JoinLobby(CSteamID steamIDLobby)
    {
        if (!Directory.Exists(Lobby(steamIDLobby))) return;
        var me = SteamUser.GetSteamID().ToString();
        if (!Members(steamIDLobby).Contains(me)) File.AppendAllLines(Lobby(steamIDLobby, "members"), new[] { me });
        joined.Add(steamIDLobby);
        Callback<LobbyEnter_t>.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
    }

    // The lobby goes when its last member leaves.
    public static void LeaveLobby(CSteamID steamIDLobby)
    {
        joined.Remove(steamIDLobby);
        var me = SteamUser.GetSteamID().ToString();
        var rest = Members(steamIDLobby).Where(m => m != me).ToArray();
        if (rest.Length > 0) File.WriteAllLines(Lobby(steamIDLobby, "members"), rest);
        else if (Directory.Exists(Lobby(steamIDLobby))) Directory.Delete(Lobby(steamIDLobby), true);
    }

    public static void RequestLobbyList()
    {
        found = Directory.GetDirectories(SteamUser.Folder("lobbies")).Select(d => new CSteamID(ulong.Parse(Path.GetFileName(d)))).ToList();
        Callback<LobbyMatchList_t>.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count });
    }

    public static CSteamID GetLobbyByIndex(int iLobby) => found[iLobby];

    public static void RequestLobbyData(CSteamID steamIDLobby) =>
        Callback<LobbyDataUpdate_t>.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });

    // A key that isn't set reads as "".
    public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) =>
        File.Exists(Lobby(steamIDLobby, "data-" + pchKey)) ? File.ReadAllText(Lobby(steamIDLobby, "data-" + pchKey)) : "";

    public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
    {
        if (!Directory.Exists(Lobby(steamIDLobby))) return false;
        File.WriteAllText(Lobby(steamIDLobby, "data-" + pchKey), pchValue);
        return true;
    }

    public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
    {
        var members = Members(steamIDLobby);
        return new CSteamID(iMember < members.Count ? ulong.Parse(members[iMember]) : 0);
    }
}
