public enum HorseGait
{
    Walk,
    Trot,
    Gallop
}
