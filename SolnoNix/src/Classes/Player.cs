/*
 * Holds one participant's mutable match state: number, name and avatar, score and win/loss counts,
 * drink tallies, shield and damage, board position, walking progress, and lists of finished games,
 * earlier minigames and earlier steps.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using SolnoNix;

namespace SolnoNix.Classes
{
    public class Player
    {
        public int Index = 1;//p1, p2, p3 ect...
        public string Name = "";
        public ImageSource AVA;
        public int AvatarIndex = 2;
        public int Points;
        public int Wins;
        public int Losses;
        public int TotalDrinks;
        public int LastDrinks;
        public bool HasShield;
        public int Damage;
        public List<string> GamesFinished = new List<string>();
        public List<Map.ETileType> PreviousMinigames = new List<Map.ETileType>();
        public List<Dictionary<int, int>> PreviousSteps = new List<Dictionary<int, int>>();
        public int X;
        public int Y;

        public int RouteSteps;
        public int StepsToWalk;//how many steps the currentPlayer has stepped
    }
}
