/*
 * Lists the player and app commands with fixed numeric values from 1 to 14, plus a parameterless
 * delegate type for command handlers.
 */
namespace symenia.Mobile.EvviDor.Objects
{
    public delegate void CommandHandler();

    public enum Commands
    {
        Play_Pause = 1,
        Short_Skip_Forward = 2,
        Short_Skip_Back = 3,
        Long_Skip_Forward = 4,
        Long_Skip_Back = 5,
        GoTo_End_Of_Track = 6,
        Next_Track = 7,
        Prev_Track = 8,
        Exit = 9,
        Volume_Up = 10,
        Volume_Down = 11,
        Stop = 12,
        RefreshFeeds = 13,
        TogglePlaylist = 14
    }
}
