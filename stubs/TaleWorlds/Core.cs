// Stand-in for the game's TaleWorlds.Core: the message log and the random pick that the module uses.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.Core
{
    public class InformationMessage
    {
        public InformationMessage(string information) : this(information, Color.White) { }

        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }

        public string Information { get; }
        public Color Color { get; }
    }

    public static class InformationManager
    {
        /// <summary>Every message shown so far, oldest first.</summary>
        public static List<InformationMessage> Shown { get; } = new List<InformationMessage>();

        public static void DisplayMessage(InformationMessage message)
        {
            Shown.Add(message);
            Console.WriteLine($"{message.Color} {message.Information}");
        }
    }

    public static class Extensions
    {
        private static readonly Random Random = new Random();

        /// <summary>A random element, or default when there is none.</summary>
        public static T GetRandomElement<T>(this IEnumerable<T> source)
        {
            List<T> list = source.ToList();
            return list.Count == 0 ? default(T) : list[Random.Next(list.Count)];
        }
    }
}
