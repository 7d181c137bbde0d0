namespace ConsoleApplication
{
	public class Program
	{
		static readonly System.Random random = new System.Random();

		/// <summary>
		/// The letters of text in a random order (Fisher–Yates).
		/// </summary>
		public string RandomStringMain(string text)
		{
			char[] letters = text.ToCharArray();
			for (int i = letters.Length - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				char swap = letters[i];
				letters[i] = letters[j];
				letters[j] = swap;
			}
			return new string(letters);
		}
	}
}
