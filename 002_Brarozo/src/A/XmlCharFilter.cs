namespace A
{
    using System;
    using System.Text;

    /// <summary>
    /// XML 1.0 Specifications： http://www.w3.org/TR/2008/REC-xml-20081126/
    ///
    /// Chars(部分为作者注释)：
    /// Char       ::=        #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF] /* any Unicode character, excluding the surrogate blocks, FFFE, and FFFF. 
    /// </summary>
    internal static class XmlCharFilter
    {
        /// <summary>
        /// 移除XML1.0规范中规定的无效字符
        /// </summary>
        /// <param name="input">输入字符串</param>
        /// <returns>输出字符串</returns>
        public static string RemoveInvalidChars(string input)
        {
            // Null is rejected, while an empty string returns an empty string.
            if (input == null)
            {
                throw new ArgumentNullException(DM.A(23320));
            }

            // The output is never longer than the input, so this capacity avoids any regrowth.
            var builder = new StringBuilder(input.Length);

            for (var i = 0; i < input.Length; i++)
            {
                // Each UTF-16 code unit is tested on its own, except that a well-formed surrogate pair
                // is kept whole, as it encodes a character in 0x10000–0x10FFFF.
                if (char.IsSurrogatePair(input, i))
                {
                    builder.Append(input, i, 2);
                    i++;
                }
                else if (IsValidChar((int)input[i])) 
                {
                    builder.Append(input[i]);       // 有效字符
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// For example, 0x9 is kept, while 0x1F and 0xFFFE are dropped.
        /// </summary>
        private static bool IsValidChar(int code)
        {
            switch (code)
            {
                case 0x9:
                case 0xA:
                case 0xD:
                    return true;
                default:
                    if ((code >= 0x20 && code <= 0xD7FF)
                        || (code >= 0xE000 && code <= 0xFFFD)
                        || (code >= 0x10000 && code <= 0X10FFFF)) 
                    {
                        return true;
                    }
                    return false;
            }
        }
    }
}
