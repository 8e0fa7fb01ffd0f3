/// <summary>
/// How hard a dialog box shakes while a line is said: none, three lesser and three greater steps.
/// </summary>
public enum Extent
{
    none,
    less1,
    less2,
    less3,
    great1,
    great2,
    great3
}
