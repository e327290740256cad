// Plays Android's part and no more: MainApplication is created and its OnCreate called, then
// MainActivity is created and its OnCreate called with a null bundle (Phone.Start), and the main
// loop runs until the app quits. The app keeps its files in ~/.local/share/com.SolnoNix.DrinkingGame.
// The user's fingers are lines on standard input: "tap NAME" or "hold NAME MS" touches the element
// of that x:Name on the page shown, "back" is the back key, "wait SECONDS" lets the app run,
// "quit" (or the end of input) ends the app.
using System;
using System.IO;
using System.Threading.Tasks;
using Android;
using SolnoNix.Droid;

var home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "com.SolnoNix.DrinkingGame");
Directory.CreateDirectory(home);
Phone.Start<MainApplication, MainActivity>(home);
string line;
while (Phone.Running && (line = Console.ReadLine()) != null)
{
    var word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (word.Length > 0 ? word[0] : "")
        {
            case "tap": await Phone.Tap(word[1]); break;
            case "hold": await Phone.Hold(word[1], int.Parse(word[2])); break;
            case "back": await Phone.Back(); break;
            case "wait": await Task.Delay(TimeSpan.FromSeconds(double.Parse(word[1]))); break;
            case "quit": Phone.Quit(); break;
            default: Console.Error.WriteLine("commands: tap NAME, hold NAME MS, back, wait SECONDS, quit"); break;
        }
    }
    catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
    {
        Console.Error.WriteLine(e.Message);
    }
}
Phone.Quit();
return Phone.Crash == null ? 0 : 1;
