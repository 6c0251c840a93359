namespace QuameRio
{
    using System;

    /// <summary>
    /// Entry point; the using block disposes the game and its graphics resources when Run returns
    /// after Exit.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            using (var game = new Game1())
            {
                game.Run();
            }
        }
    }
}
