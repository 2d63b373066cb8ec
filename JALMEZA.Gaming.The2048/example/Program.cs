// Example of JALMEZA.Gaming.The2048: a 4x4 game played with the moves given on the command line
// (up, down, left, right), then its save loaded back.
using System;
using System.Linq;
using JALMEZA.Gaming.The2048;

GameData game = GameLogic.GenerateNewGame(2, 4, 4);
Print("new game", game);
foreach (string move in args)
{
    Print(move, GameLogic.SubmitInteraction(game, Enum.Parse<Interactions>(move, true)));
}
string save = game.SerializedString;
Console.WriteLine("save:\n" + save);
GameData loaded = GameData.Deserialize(save);
Print("loaded back", loaded);

static void Print(string title, GameData game)
{
    Console.WriteLine(title + ": score " + game.Score + ", " + game.State);
    for (int y = 0; y < game.Height; y++)
    {
        Console.WriteLine(string.Concat(Enumerable.Range(0, (int)game.Witdh).Select(x =>
            (game.CurrentTitles.FirstOrDefault(t => t.X == x && t.Y == y && t.Value > 0)?.Value.ToString() ?? ".").PadLeft(6))));
    }
}
