// The start: Android's part and no more. The stand-in host starts MainActivity and the text phone shows it.
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            new Stubs.TextPhone(new DorneVel.Droid.MainActivity()).Run(Console.In, Console.Out);
        }
    }
}
