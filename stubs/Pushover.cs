// Stand-in for the PushoverClient package, which no registry serves here: a plain stand-in of the
// Pushover push service. It delivers to the console, nothing else.
using System;

namespace PushoverClient
{
    public class Pushover
    {
        public Pushover(string appToken)
        {
        }

        public void Push(string title, string message, string userKey, string device)
        {
            Console.WriteLine("Pushover: " + title + ": " + message);
        }
    }
}
