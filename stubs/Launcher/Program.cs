// Plays Android's part and no more: MainApplication is created and its OnCreate called, then
// MainActivity is created and its OnCreate called with a null bundle (Phone.Start), and the main
// loop runs until the app quits. The app keeps its files in ~/.local/share/com.SolnoNix.DrinkingGame.
// The user's fingers are lines on standard input: "tap NAME" or "hold NAME MS" touches the element
// of that name on the page shown, "type NAME TEXT" types the rest of the line into that entry,
// "yes" or "no" is the answer to the next dialog, "look" prints the page as it is now with the names
// of what it shows, "back" is the back key, "wait SECONDS" lets the app run, "quit" (or the end of
// input) ends the app. A name is an x:Name, also one inside a view of its own on the page, or the
// type of an element that has none; NAME:N is the N-th of a name that stands more than once.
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
            case "tap": await Phone.Tap(await Phone.Element(word[1])); break;
            case "hold": await Phone.Hold(await Phone.Element(word[1]), int.Parse(word[2])); break;
            case "type": await Phone.Type(await Phone.Element(word[1]), Rest(line, word)); break;
            case "yes": Phone.Answers.Enqueue(true); break;
            case "no": Phone.Answers.Enqueue(false); break;
            case "look": await Phone.Look(); break;
            case "back": await Phone.Back(); break;
            case "wait": await Task.Delay(TimeSpan.FromSeconds(double.Parse(word[1]))); break;
            case "quit": Phone.Quit(); break;
            default: Console.Error.WriteLine("commands: tap NAME, hold NAME MS, type NAME TEXT, yes, no, look, back, wait SECONDS, quit"); break;
        }
    }
    catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
    {
        Console.Error.WriteLine(e.Message);
    }
}
Phone.Quit();
return Phone.Crash == null ? 0 : 1;

// The line after its command and name and the one space that follows them.
static string Rest(string line, string[] word)
{
    var rest = line.TrimStart().Substring(word[0].Length).TrimStart().Substring(word[1].Length);
    return rest.Length > 0 ? rest.Substring(1) : "";
}
