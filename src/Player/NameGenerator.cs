/*
 * Hands out a random unused "adjective noun" name from the 100 pairs made by the two ten-word
 * lists, checking against the taken names as a set, so duplicates among them do not matter. Only
 * when all 100 pairs are taken does it add a number to the first pair.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace torvavan.headshot.Player
{
    /// <summary>
    /// Makes player names from a word pair, e.g. "Brave Turnip"; a number is added when every pair
    /// is taken.
    /// </summary>
    public static class NameGenerator
    {
        static readonly string[] s_Adjectives =
        {
            "Brave", "Sneaky", "Wobbly", "Rusty", "Grumpy", "Shiny", "Sleepy", "Speedy", "Soggy", "Lucky",
        };

        static readonly string[] s_Nouns =
        {
            "Turnip", "Walrus", "Pickle", "Noodle", "Badger", "Toaster", "Goblin", "Potato", "Pigeon", "Muffin",
        };

        public static string GetName(IEnumerable<string> takenNames)
        {
            var taken = new HashSet<string>(takenNames);
            var free = s_Adjectives.SelectMany(adjective => s_Nouns.Select(noun => $"{adjective} {noun}"))
                .Where(name => !taken.Contains(name))
                .ToArray();

            if (free.Length > 0)
            {
                return free[Random.Range(0, free.Length)];
            }

            // Counting up from 2, the first number whose name is absent wins: if "Brave Turnip 2"
            // is taken, it returns "Brave Turnip 3".
            var number = 2;
            while (taken.Contains($"{s_Adjectives[0]} {s_Nouns[0]} {number}"))
            {
                number++;
            }
            return $"{s_Adjectives[0]} {s_Nouns[0]} {number}";
        }
    }
}
