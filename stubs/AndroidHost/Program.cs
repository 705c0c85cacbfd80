// The host example: plays Android for the app. It creates the app's Application, starts its
// launcher activity, then takes one command a line from standard input and prints the screen
// after each: tap ID [N], type ID TEXT, check ID on|off, select ID N, page ID N, menu ID, back,
// answer TEXT, push TEXT, quit.
// dotnet run --project stubs/AndroidHost -- --data DIR
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace RalsaLix.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var index = Array.IndexOf(args, "--data");
            var data = Path.GetFullPath(index >= 0 ? args[index + 1] : "data");
            Screen.Start(data);
            Console.Write(Screen.Render());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line);
                Console.Write(Screen.Execute(line));
            }
        }
    }
}
