// The phone host's entry point: starts BusAlarm and feeds it standard input, one input a line.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main()
        {
            try
            {
                Phone P = new Phone();
                Console.Write(P.Screen());
                string Line;
                while (!P.fClosed && (Line = Console.ReadLine()) != null)
                {
                    if (Line.Trim().Length == 0)
                        continue;
                    Console.WriteLine("> " + Line);
                    Console.Write(P.Input(Line));
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("BusAlarm stopped on an unhandled exception: " + e);
                return 1;
            }
        }
    }
}
