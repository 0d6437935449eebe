/*
 * Lobby versions of the network enums: the side enum adds Spectator as 3, and the packet list
 * repeats PacketType in the same order so the shared names keep equal values.
 */
namespace AvatarFighter
{
    public enum InputSideLobby { None = 0, Remote, Local, Spectator };

    public enum PacketTypeLobby
    {
        Ack = 0, RequestAck,
        Input16, Input32,
        DoneFighting, PCFight, VerifyFrame, VerifyFrame2,
        Character, SelectedChar, DoneCharSelect,
        PostIdx, PostSelected, PlayerInfo, GameInfo, CharSelectTime,
        Customizing, PostFightTime, PostFightRematch,
        LeaderboardEntry, MyLeaderboardInfo, SimLatencySetting, Pause,
        /// <summary>
        /// Lobby-only kinds start at 23, right after Pause at 22.
        /// </summary>
        StartLobbyFight,    // lobby-only code
        GamerQueue,         // lobby-only code
        DontTalkToMe,       // lobby-only code
        SkipMyTurn,         // lobby-only code
    };
}
