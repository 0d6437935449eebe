/*
 * Declares enums for input sides, prediction methods and packet kinds, each numbered from zero in
 * declaration order, so inserting a member shifts every later value.
 */
namespace AvatarFighter
{
    internal enum InputSide { None = 0, Remote, Local };

    /// <summary>
    /// MAX is 2, the number of methods before it.
    /// </summary>
    public enum NetworkMethod { Predict_Yes = 0, Predict_No, MAX };

    public enum PacketType
    {
        Ack = 0, RequestAck,
        Input16, Input32,
        DoneFighting, PCFight, VerifyFrame, VerifyFrame2,
        Character, SelectedChar, DoneCharSelect,
        PostIdx, PostSelected, PlayerInfo, GameInfo, CharSelectTime,
        Customizing, PostFightTime, PostFightRematch,
        LeaderboardEntry, MyLeaderboardInfo, SimLatencySetting, Pause,
    };
}
