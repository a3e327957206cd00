using System.Collections.Generic;
using Tekla.Structures;

namespace pelnovel
{
    public static class Misc
    {
        /// <summary>
        /// Reads an advanced option of Tekla Structures
        /// </summary>
        /// <param name="name">name of the option, e.g. XS_PROGRAM</param>
        /// <param name="value">value of the option; left as it is when the option is not found</param>
        /// <returns>true when the option was found</returns>
        public static bool GetTeklaAdvancedOption(string name, ref string value)
        {
            // value is left as passed when the option is missing, so callers put their default in
            // it first.
            return TeklaStructuresSettings.GetAdvancedOption(name, ref value);
        }
    }

    /// <summary>
    /// Codes of the special rebar characters in the localization strings (":N?")
    /// </summary>
    public static class BitConvert
    {
        public const string TAIL_COUNTERCLOCKWISE = ":1?";
        public const string TAIL_CLOCKWISE = ":2?";
        public const string TAIL_STRAIGHT = ":3?";
        public const string FILLET_180 = ":4?";
        public const string FILLET_90 = ":5?";
        public const string FILLET_0 = ":6?";
        public const string BEND_BACKSIDE_DIAMETER = ":7?";
        public const string BEND_BACKSIDE_RADIUS = ":8?";
    }

    public static class Input
    {
        /// <summary>
        /// Reads a list of whole numbers separated by spaces, e.g. "1 3 12"
        /// </summary>
        /// <param name="text">the text to read</param>
        /// <param name="list">the numbers are added to this list</param>
        /// <returns>true when the text holds only digits and spaces; otherwise nothing is added</returns>
        public static bool ParseIntList(string text, ref List<int> list)
        {
            // The whole text is checked before anything is added, so a rejected text leaves the
            // list untouched. A minus sign is rejected, so negatives never parse; an empty text
            // returns true and adds nothing.
            foreach (char character in text)
            {
                if (!char.IsDigit(character) && character != ' ')
                {
                    return false;
                }
            }

            // Dropping empty entries lets runs of spaces separate numbers.
            foreach (string number in text.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                int value;
                // A token of digits can still fail here, e.g. one past int.MaxValue; it is skipped
                // and the method still returns true.
                if (int.TryParse(number, out value))
                {
                    list.Add(value);
                }
            }

            return true;
        }
    }
}
