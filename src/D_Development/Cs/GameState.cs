public enum GameStates
{
    Playing,
    Paused,
    Tutorial,
    // Read under these names, written as Playing: one state.
    Game = Playing, Regular = Playing, Running = Playing
}

public static class GameState
{
    public static GameStates CurrentState;
}
