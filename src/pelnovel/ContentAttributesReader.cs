/*
 * Loads a fixed set of attribute definition files from a ContentAttributes folder under the macro
 * directory, strips marked comment blocks from them, and answers which definition tokens and data
 * type belong to a given attribute name. The constructor reads and cleans seven files once into
 * _ContentFileTexts. GetTargetInfo and GetTargetType then choose which cached texts to search
 * based on what the name contains. Both resolve range-style names through GetRangeText before
 * scanning with FindWords or GetWord. Scanning is line-based: each line is split on '=' and ';',
 * and the scan stops at the first line whose first token is the backslash marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Tekla.Structures;

namespace pelnovel
{
    public class ContentAttributesReader
    {
        /// <summary>
        /// Date is declared but TargetType never returns it. NotExist is the result for unknown or
        /// missing type names.
        /// </summary>
        public enum TargetTypes
        {
            String = 0,
            Integer,
            Double,
            Date,
            NotExist
        }

        public ContentAttributesReader()
        {
            _ContentFileTexts = new List<string>();

            String macroDirectory = String.Empty;
            TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref macroDirectory);
            // This is a verbatim string, so two backslashes are appended on each side of the
            // folder name. File names are concatenated directly onto this path in ContentFile.
            macroDirectory += @"\\ContentAttributes\\";
            //////////////////////////////////////////
            // Treat reinforcing bar
            //////////////////////////////////////////
            String BulkRebar = ContentFile(macroDirectory, "beam_1_0_rebar.cs");
            // The order of the adds fixes the indexes that GetTargetInfo and GetTargetType rely
            // on: index 0 is this file, index 1 the rebar group file, and indexes 2 to 6 the
            // remaining five. A file that cannot be read is still added as empty text, so the
            // count stays seven.
            _ContentFileTexts.Add(RemoveGroupLine(BulkRebar, true));
            String RebarGroup = ContentFile(macroDirectory, "rebar_group_1.1_0_rebar.cs");
            // Only the group file is also filtered by RemoveLastLine. That filter runs after
            // comment blocks are removed, so blocks spanning several lines are already gone before
            // lines are filtered.
            _ContentFileTexts.Add(RemoveLastLine(RemoveGroupLine(RebarGroup, true)));
            String RebarPosition = ContentFile(macroDirectory, "rebar_group_2_0_position_of_rebar.cs");
            _ContentFileTexts.Add(RemoveGroupLine(RebarPosition, true));
            String UserPathRebar = ContentFile(macroDirectory, "UserPathReinforcements.cs");
            _ContentFileTexts.Add(RemoveGroupLine(UserPathRebar, true));
            String UserPathsRebarGroup = ContentFile(macroDirectory, "UserPathsRebarGroup.cs");
            _ContentFileTexts.Add(RemoveGroupLine(UserPathsRebarGroup, true));
            String UserPathsPositionOfRebars = ContentFile(macroDirectory, "UserPathsGroupsPositioningOfRebars.cs");
            _ContentFileTexts.Add(RemoveGroupLine(UserPathsPositionOfRebars, true));
            String UserPathsRebarSet = ContentFile(macroDirectory, "UserPathRebarSet.cs");
            _ContentFileTexts.Add(RemoveGroupLine(UserPathsRebarSet, true));
        }

        /// <summary>
        /// Returns the tokens after the attribute name on its definition line, or an empty list if
        /// the name is not found. Names containing string table entry 76095 are searched in files 2
        /// onward, and the first hit wins. Other names try file 0, which is skipped when the name
        /// contains entry 76064, and then fall back to file 1.
        /// </summary>
        public List<String> GetTargetInfo(String name)
        {
            List<String> retList = new List<String>();
            if (name.Contains(StringTable.GetString(76095)))
            {
                for (int i = 2; i < _ContentFileTexts.Count; i++)
                {
                    retList = GetTargetInfoString(_ContentFileTexts[i], name);
                    if (0 < retList.Count) { break; }
                }
            }
            else
            {
                if (!name.Contains(StringTable.GetString(76064)))
                {
                    retList = GetTargetInfoString(_ContentFileTexts[0], name);
                }
                if (0 == retList.Count)
                {
                    retList = GetTargetInfoString(_ContentFileTexts[1], name);
                }
            }
            return retList;
        }

        /// <summary>
        /// Uses the same file selection as GetTargetInfo but signals not-found with NotExist
        /// instead of an empty list. The two routings must be changed together.
        /// </summary>
        public ContentAttributesReader.TargetTypes GetTargetType(String name)
        {
            TargetTypes targetType = TargetTypes.NotExist;
            if (name.Contains(StringTable.GetString(76095)))
            {
                for (int i = 2; i < _ContentFileTexts.Count; i++)
                {
                    targetType = GetTargetsType(_ContentFileTexts[i], name);
                    if (TargetTypes.NotExist != targetType) { break; }
                }
            }
            else
            {
                if (!name.Contains(StringTable.GetString(76064)))
                {
                    targetType = GetTargetsType(_ContentFileTexts[0], name);
                }
                if (TargetTypes.NotExist == targetType)
                {
                    targetType = GetTargetsType(_ContentFileTexts[1], name);
                }
            }
            return targetType;
        }

        /// <summary>
        /// Holds the cleaned texts of the seven content files, indexed by the order they are added
        /// in the constructor. It is only assigned in the constructor.
        /// </summary>
        private List<String> _ContentFileTexts;

        /// <summary>
        /// Returns every token after the first on the first line whose first token equals name
        /// exactly, with no trimming and case-sensitive comparison. Scanning stops with an empty
        /// result at a line whose first token is the backslash marker, so only definitions before
        /// it are found. Example: the line "len==Tekla.Structures.Double;" with name "len" yields
        /// ["Tekla.Structures.Double"], because empty tokens are removed.
        /// </summary>
        private static List<String> FindWords(String texts, String name)
        {
            List<String> retList = new List<String>();
            String[] lines = texts.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in lines)
            {
                String[] words = s.Split(new String[] { _SEPARATOR, _ATTRIBUTEEND }, StringSplitOptions.RemoveEmptyEntries);
                if (words[0].Equals(name))
                {
                    retList.AddRange(words);
                    retList.RemoveAt(0);
                    return retList;
                }
                else if (words[0].Equals(_FUNCTIONSTART))
                {
                    return retList;
                }
            }
            return retList;
        }

        /// <summary>
        /// Runs the same scan as FindWords but returns only the second token, which GetTargetsType
        /// treats as the type name. It returns an empty string when the name is absent or appears
        /// only after the backslash marker.
        /// </summary>
        private static string GetWord(String texts, String name)
        {
            String retWord = _EMPTYWORD;
            String[] lines = texts.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in lines)
            {
                String[] words = s.Split(new String[] { _SEPARATOR, _ATTRIBUTEEND }, StringSplitOptions.RemoveEmptyEntries);
                if (words[0].Equals(name))
                {
                    return words[1];
                }
                else if (words[0].Equals(_FUNCTIONSTART))
                {
                    return retWord;
                }
            }
            return retWord;
        }

        /// <summary>
        /// Only the three exact full type names are mapped. Any other text, including the empty
        /// result from GetWord, gives NotExist.
        /// </summary>
        private static TargetTypes TargetType(String dataType)
        {
            TargetTypes retType = TargetTypes.NotExist;
            switch (dataType)
            {
                case _STRING:
                    retType = TargetTypes.String;
                    break;
                case _INT:
                    retType = TargetTypes.Integer;
                    break;
                case _DOUBLE:
                    retType = TargetTypes.Double;
                    break;
                case _EMPTYWORD:
                    retType = TargetTypes.NotExist;
                    break;
                default:
                    retType = TargetTypes.NotExist;
                    break;
            }
            return retType;
        }

        /// <summary>
        /// Returns the whole file text, or an empty string if opening or reading throws. The
        /// exception is discarded, so lookups in that slot simply find nothing.
        /// </summary>
        private static String ContentFile(String directoryPath, String fileName)
        {
            String retStrings = String.Empty;
            try
            {
                using (StreamReader sr = new StreamReader(directoryPath + fileName))
                {
                    retStrings = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return retStrings;
        }

        /// <summary>
        /// Keeps only lines containing '=', the backslash marker or '//', and drops all others.
        /// Kept lines containing '#' lose their quoted part: with two quotes, the text between them
        /// is cut along with the quotes; with one quote, everything from it onward is cut; with no
        /// quote or more than two, the line is dropped. Example: 'n="#1"=Tekla.Structures.Integer;'
        /// becomes 'n==Tekla.Structures.Integer;', which FindWords still reads as name n with the
        /// Integer type.
        /// </summary>
        private static String RemoveLastLine(String texts)
        {
            StringBuilder attFile = new StringBuilder();
            String[] lines = texts.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String l in lines)
            {
                if (l.Contains(_SEPARATOR) || l.Contains(_FUNCTIONSTART) || l.Contains(_IGNORECOMMENT))
                {
                    if (l.Contains(_HASH))
                    {
                        String[] halfText = l.Split(new Char[] { '"' });
                        if (3 == halfText.Length)
                        {
                            attFile.Append(halfText[0]);
                            attFile.Append(halfText[2]);
                            attFile.Append(Environment.NewLine);
                        }
                        else if (2 == halfText.Length)
                        {
                            attFile.Append(halfText[0]);
                            attFile.Append(Environment.NewLine);
                        }
                    }
                    else
                    {
                        attFile.Append(l);
                        attFile.Append(Environment.NewLine);
                    }
                }
            }
            return attFile.ToString();
        }

        private static String RemoveGroupLine(String texts, Boolean removeEmptyLines = false)
        {
            String retText = _EMPTYWORD;
            retText = Regex.Replace(texts, _COMMENTSTART + @".*?" + StringTable.GetString(76500) + @".*?" + StringTable.GetString(76505) + @".*?" + StringTable.GetString(76471), m =>
            {
                if (m.Value.StartsWith("/*/*"))
                {
                    return Environment.NewLine;
                }
                else if (m.Value.StartsWith("/**/"))
                {
                    return String.Empty;
                }
                return m.Value;
            }, RegexOptions.Singleline);
            if (removeEmptyLines)
            {
                // Removes empty or whitespace-only lines, including those left by the replacements
                // above. In Multiline mode, ^ and $ apply to each line.
                retText = Regex.Replace(retText, @"^\s*$\n", String.Empty, RegexOptions.Multiline);
            }
            return retText;
        }

        /// <summary>
        /// Reports whether name appears as the third token of a line at or after the first line
        /// containing the backslash marker. The search ends with false at the first line containing
        /// '//', whether before or after the marker. Example: after the marker, 'a=b=name;' splits
        /// to [a, b, name] and matches.
        /// </summary>
        private static bool GetRangeText(String content, String name)
        {
            bool afterFunctionStart = false;
            String[] separators = new String[2] { _SEPARATOR, _ATTRIBUTEEND };
            String[] lines = content.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in lines)
            {
                if (s.Contains(_FUNCTIONSTART))
                {
                    afterFunctionStart = true;
                }
                if (afterFunctionStart)
                {
                    if (!s.Contains(_IGNORECOMMENT))
                    {
                        String[] words = s.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        if (3 <= words.Length)
                        {
                            if (words[2].Equals(name))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else if (s.Contains(_IGNORECOMMENT))
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// When the name contains string table entry 35981 and GetRangeText finds the full name,
        /// the lookup uses only the part after the last occurrence of that entry's text. Otherwise
        /// the full name is passed to FindWords.
        /// </summary>
        private List<String> GetTargetInfoString(String texts, String attName)
        {
            if (attName.Contains(StringTable.GetString(35981)))
            {
                if (GetRangeText(texts, attName))
                {
                    String[] textSplit = attName.Split(new String[] { StringTable.GetString(35981) }, StringSplitOptions.None);
                    // Splitting with None keeps empty parts, so a name ending with the entry's
                    // text leaves an empty lookup name.
                    attName = textSplit[textSplit.Length - 1];
                }
            }
            return FindWords(texts, attName);
        }

        /// <summary>
        /// Applies the same name reduction as GetTargetInfoString, then maps the second token of
        /// the definition line to a TargetTypes value.
        /// </summary>
        private TargetTypes GetTargetsType(String texts, String attName)
        {
            if (attName.Contains(StringTable.GetString(35981)))
            {
                if (GetRangeText(texts, attName))
                {
                    String[] textSplit = attName.Split(new String[] { StringTable.GetString(35981) }, StringSplitOptions.None);
                    attName = textSplit[textSplit.Length - 1];
                }
            }
            return TargetType(GetWord(texts, attName));
        }

        /// <summary>
        /// Tokens on a definition line are split on this and _ATTRIBUTEEND, and empty tokens are
        /// removed.
        /// </summary>
        private static String _SEPARATOR = "=";
        private static String _ATTRIBUTEEND = ";";
        private static String _IGNORECOMMENT = "//";
        /// <summary>
        /// This verbatim string is a single backslash. It marks where definitions end for FindWords
        /// and GetWord, and where GetRangeText starts looking.
        /// </summary>
        private static String _FUNCTIONSTART = @"\";
        private static String _HASH = "#";
        private static String _COMMENTSTART = @"/\*";
        private const String _EMPTYWORD = "";
        /// <summary>
        /// These are the exact type names compared in TargetType, and no other spelling is
        /// recognised.
        /// </summary>
        private const String _STRING = "Tekla.Structures.String";
        private const String _INT = "Tekla.Structures.Integer";
        private const String _DOUBLE = "Tekla.Structures.Double";
    }
}
