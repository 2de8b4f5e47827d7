// The stand-in phone: launches the app on the Android stand-in and reads a person's taps and
// typing as commands, one a line, from standard input (see README).
using System;

namespace Device
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone(Console.Out);
            phone.Start();
            bool typed = !Console.IsInputRedirected;
            while (true)
            {
                if (typed)
                    Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null)
                    break;
                if (!typed && line.Trim().Length > 0)
                    phone.Write("> " + line);
                if (!phone.Do(line))
                    break;
            }
        }
    }
}
