/// <summary>
/// Contract for something that accumulates state and can be reset.
/// </summary>
public interface IAccumulator
{
    void Accumulate();
    void Reset();
}
