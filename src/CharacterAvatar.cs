/// <summary>
/// Who speaks a dialog line. Heroes carry their hero id, so UIMentor finds a hero's dialog icon
/// by casting the value to int.
/// </summary>
public enum CharacterAvatar
{
    none,
    Mentor,
    Peds,
    Pigeon,
    Princess,
    Doorman,
    Doorman2,
    FireKnight = 10001,
    IceBear = 10002,
    Clown = 10003,
    Blacksmith = 10004,
    Bomber = 10005,
    Twins = 10006,
    Hunter = 10007,
    Alien = 10008
}
