/// <summary>
/// The board a survival special mode plays on.
/// </summary>
public enum GameBoardSize
{
    Small,
    Large
}
