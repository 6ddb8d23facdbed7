#region Using Statements
#endregion

namespace Explodimals
{
	/// <summary>
	/// The main class.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		private static void Main(string[] args)
		{
			// The game is disposed once Run returns or throws.
			using (var game = new Game1())
				game.Run();
		}
	}
}
