/*
 * Produces a name that is not yet in a given list by appending or incrementing a numeric counter,
 * either inside trailing parentheses or after a suffix. GetNextAvailableName loops and feeds each
 * rejected candidate back in, using the two private parsers to read the candidate's current
 * counter.
 */
namespace PRIBEREN.Model.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides static methods for helping with rename operations.
    /// </summary>
    public static class RenameHelper
    {
        /// <summary>
        /// Gets the next available name for an element.
        /// </summary>
        /// <param name="itemNameContainer">Container containing items.</param>
        /// <param name="currentName">The old element name (old name).</param>
        /// <param name="suffix">The suffix used for numbering.</param>
        /// <returns>The next valid name that can be used for the element.</returns>
        public static string GetNextAvailableName(List<string> itemNameContainer, string currentName, string suffix)
        {
            string availableName = null;
            var counter = 1;
            var name = currentName;
            // Each pass builds on the previous candidate, so the counter climbs by one until the
            // name is absent from itemNameContainer, and the loop ends only then.
            while (availableName == null)
            {
                if (String.IsNullOrEmpty(suffix))
                {
                    // With no suffix, "Wall" becomes "Wall (1)", then "Wall (2)" on the next pass,
                    // because text after the last '(' is replaced by the incremented counter.
                    counter = GetCounterFromName(name);
                    if (counter == -1)
                    {
                        name = name + " (1)";
                    }
                    else
                    {
                        counter++;
                        name = name.Substring(0, name.LastIndexOf("(") + 1) + counter + ")";
                    }
                }
                else if (name.Contains(suffix))
                {
                    // Contains is case-sensitive here, while finding the suffix position ignores
                    // case. If no number follows the last suffix, the parser returns -1, so
                    // "Door-copy" with suffix "-copy" becomes "Door-copy0".
                    counter = GetCounterFromSuffix(name, suffix);
                    counter++;
                    var index = name.LastIndexOf(suffix, StringComparison.OrdinalIgnoreCase);
                    name = name.Substring(0, index) + suffix + counter;
                }
                else
                {
                    // First use of the suffix starts at 1: "Door" with suffix "-" becomes
                    // "Door-1", and later passes go through the branch above.
                    name = name + suffix + counter;
                }

                if (itemNameContainer.Contains(name) == false)
                {
                    availableName = name;
                }
            }

            return availableName;
        }

        private static int GetCounterFromSuffix(string itemName, string suffix)
        {
            var index = itemName.LastIndexOf(suffix, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return -1;
            }

            // Everything after the last suffix occurrence must parse as an integer, otherwise -1
            // is returned.
            var counterStartIndex = index + suffix.Length;
            var counterString = itemName.Substring(counterStartIndex, itemName.Length - counterStartIndex);
            if (!int.TryParse(counterString, out var counter))
            {
                return -1;
            }

            return counter;
        }

        private static int GetCounterFromName(string itemName)
        {
            var startIndex = itemName.LastIndexOf("(");
            var endIndex = itemName.LastIndexOf(")");

            var counterStartIndex = startIndex + 1;
            var counterLength = endIndex - startIndex - 1;
            if (startIndex < 0 && endIndex < 0)
            {
                return -1;
            }

            // An empty pair "()" or a ')' placed before the last '(' gives a length under 1 and
            // returns -1.
            if (counterLength < 1)
            {
                return -1;
            }

            var counterString = itemName.Substring(counterStartIndex, counterLength);
            if (!int.TryParse(counterString, out var counter))
            {
                return -1;
            }

            return counter;
        }
    }
}
