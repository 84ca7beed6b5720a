/*
 * Entry point: creates the game and runs its loop on a single-threaded apartment thread.
 */
using System;

namespace Cubicity
{
    public static class Program
    {
        static BaseGame game;

        [STAThread]
        static void Main()
        {
            game = new BaseGame();
            game.Run();
        }
    }
}
