/// <summary>
/// Empty internal class whose only member is a public parameterless constructor.
/// </summary>
internal class AssemblyMarker
{
    public AssemblyMarker()
    {
    }
}
