/// <summary>
/// Plain holder for one pachinko layout, with a name and integer targets filled by GameConfig.Init.
/// </summary>
public class PachinkoLayout
{
    public string name;
    public int[] targets;
}
