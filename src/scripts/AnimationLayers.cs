/// <summary>
/// Names animation layers; Head is the only member, with value zero.
/// </summary>
public enum AnimationLayers {
    Head,
}
