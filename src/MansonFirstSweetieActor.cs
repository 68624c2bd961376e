/// <summary>
/// An actor that plays the Sweetie speech when the player enters its trigger.
/// </summary>
public class MansonFirstSweetieActor : Actor
{
    protected override void SelectSpeech()
    {
        ShowSpeech("Sweetie");
    }
}
