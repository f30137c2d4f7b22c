/// <summary>
/// What the CPU keeps beside each CPU particle: whether it came near a controller in the last render.
/// </summary>
public struct ExtraCubeData
{
    public bool proxToggleL;
    public bool proxToggleR;
}
