/// <summary>
/// Two states; default(PalStates) is Stand, since its value is zero.
/// </summary>
public enum PalStates
{
    Stand,
    FollowPlayer
}
