/// <summary>
/// Exposes one static ChaperoneData field, shared by all code without an instance.
/// </summary>
public class ViveData
{
    public static ChaperoneData Chaperone;
}
