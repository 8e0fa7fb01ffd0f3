/// <summary>
/// Movement of a suicide bomber: it walks on to its target until its explosion goes off.
/// </summary>
public class SuicideBomberMove : BasicCharacterMove
{
}
