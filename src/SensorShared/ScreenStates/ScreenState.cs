namespace SensorShared.ScreenStates
{
    /// <summary>
    /// Members are declared without explicit values, so each state's underlying number follows
    /// declaration order; reordering or inserting members changes the numbers of those after it.
    /// </summary>
    public enum ScreenState
    {
        // This is the flag for when we don't know whats on the screen.
        // This could be when the program has started but hasnt found a watch window or any of the other terminal flag types.
        // it could also be that we found a watch window but don't know which screen is showing.
        Degradet,

        // This could be that we are in actual gameplay for a running game or something else could be on the game screen like the desktop or another window.
        NotVisible,

        // This is when we are capturing but the watchorp has no internet and can't check with the server which screen is currently visible.
        CouldNotUpdate,

        // This is when the watchdrop has started capturing to send to the server and we are ready to LIVE.
        Working,
    }
}
