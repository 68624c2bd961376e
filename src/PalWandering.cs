/// <summary>
/// A pal behaviour that walks, without haste, toward the player on each LiteUpdate.
/// </summary>
public class PalWandering : PalBehaviour
{
    protected override void LiteUpdate()
    {
        AgentMove.isHaste = false;
        AgentMove.GoToPoint(Player.position);
    }
}
