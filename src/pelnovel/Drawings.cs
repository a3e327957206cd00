namespace pelnovel
{
    public static class Drawings
    {
        public static class DrawingMark
        {
            /// <summary>
            /// Elements of a rebar mark. The value of each element is its code in the mark
            /// definition ("code[.details]" items joined by '#'), so the values have no gaps:
            /// the element list shows them in this order, without PulloutPicture.
            /// </summary>
            public enum AttributeTypes
            {
                Name = 0,
                Size = 1,
                Grade = 2,
                Class = 3,
                Length = 4,
                Number = 5,
                Position = 6,
                Shape = 7,
                /// <summary>
                /// Each value is the code written to and read from mark definitions, so changing a
                /// value changes the meaning of stored codes. PulloutPicture keeps 8 even though
                /// the element list leaves it out.
                /// </summary>
                PulloutPicture = 8,
                CC = 9,
                CCMin = 10,
                CCMax = 11,
                CCExact = 12,
                CCTarget = 13,
                Text = 14,
                UDA = 15,
                Template = 16,
                Symbol = 17,
                LengthItemized1 = 18,
                LengthItemized2 = 19
            }
        }

        /// <summary>
        /// Name of the element as shown in the lists; it is also the key of its localized text
        /// </summary>
        public static string GetTranslationValue(DrawingMark.AttributeTypes attributeType)
        {
            // The returned text is also the localization key, so a changed text needs a matching
            // translation entry.
            switch (attributeType)
            {
                case DrawingMark.AttributeTypes.Name:
                    return "Name";
                case DrawingMark.AttributeTypes.Size:
                    return "Size";
                case DrawingMark.AttributeTypes.Grade:
                    return "Grade";
                case DrawingMark.AttributeTypes.Class:
                    return "Class";
                case DrawingMark.AttributeTypes.Length:
                    return "Length";
                case DrawingMark.AttributeTypes.Number:
                    return "Number";
                case DrawingMark.AttributeTypes.Position:
                    return "Position";
                case DrawingMark.AttributeTypes.Shape:
                    return "Shape";
                case DrawingMark.AttributeTypes.PulloutPicture:
                    return "Pullout picture";
                case DrawingMark.AttributeTypes.CC:
                    return "CC";
                case DrawingMark.AttributeTypes.CCMin:
                    return "CC min";
                case DrawingMark.AttributeTypes.CCMax:
                    return "CC max";
                case DrawingMark.AttributeTypes.CCExact:
                    return "CC exact";
                case DrawingMark.AttributeTypes.CCTarget:
                    return "CC target";
                case DrawingMark.AttributeTypes.Text:
                    return "Text";
                case DrawingMark.AttributeTypes.UDA:
                    return "User defined attribute";
                case DrawingMark.AttributeTypes.Template:
                    return "Template";
                case DrawingMark.AttributeTypes.Symbol:
                    return "Symbol";
                case DrawingMark.AttributeTypes.LengthItemized1:
                    return "Length itemized 1";
                case DrawingMark.AttributeTypes.LengthItemized2:
                    return "Length itemized 2";
            }

            // Used only for values outside the enum, e.g. (AttributeTypes)20 gives "20".
            return attributeType.ToString();
        }

        /// <summary>
        /// Code of the element in the mark definition
        /// </summary>
        public static int GetCodeValue(DrawingMark.AttributeTypes attributeType)
        {
            // The code is the enum value itself, e.g. CCMin gives 10.
            return (int)attributeType;
        }
    }
}
