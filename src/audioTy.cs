/// <summary>
/// Names two audio kinds, GameSound and Music.
/// </summary>
public enum audioTy
{
	GameSound,
	Music
}
