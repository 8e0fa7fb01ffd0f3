/// <summary>
/// Five values sent together as cloud script parameters (fields p1 to p5).
/// </summary>
[System.Serializable]
public class un<T1, T2, T3, T4, T5>
{
    public T1 p1;
    public T2 p2;
    public T3 p3;
    public T4 p4;
    public T5 p5;

    public un(T1 v1, T2 v2, T3 v3, T4 v4, T5 v5)
    {
        p1 = v1;
        p2 = v2;
        p3 = v3;
        p4 = v4;
        p5 = v5;
    }
}
