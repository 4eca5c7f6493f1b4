/// <summary>
/// Holds a single integer in a settable property and has no other behaviour.
/// </summary>
public class SegmentoProfondita {
    public int value { get; set; }
}
