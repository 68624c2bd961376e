/// <summary>
/// An Actor subclass that adds no members of its own.
/// </summary>
public class SnowLevelPlayerActor : Actor
{
}
