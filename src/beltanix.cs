namespace beltanix
{
	/// <summary>
	/// Bonus words, saved as "hwc": a = words toward the current reward, b = reward level, c = all words found.
	/// </summary>
	[System.Serializable]
	public struct Vector2
	{
		public int a, b, c;

		public Vector2(int a, int b)
		{
			this.a = a;
			this.b = b;
		}
	}

	/// <summary>
	/// A bonus reward step: current = words it needs, total = words up to and including it.
	/// </summary>
	public class Upgrade
	{
		public int current, total;

		public Upgrade(int current, int total)
		{
			this.current = current;
			this.total = total;
		}
	}
}
