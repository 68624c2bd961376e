public enum HandSide {
    /// <summary>
    /// Left has underlying value 0, so it is the default HandSide.
    /// </summary>
    Left,
    Right
}
