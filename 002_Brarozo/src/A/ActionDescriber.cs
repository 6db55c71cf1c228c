/*
 * Builds a readable description of a recorded action by filling text templates from an XML
 * document embedded in the assembly as a manifest resource. The document is loaded once by the
 * static constructor and is only read after that, and every formatter queries fixed sections of
 * its root. Describe chooses the formatter from whether a keyword is given and from the action.
 * Each formatter takes the first matching element and returns an empty string when that element or
 * its format attribute is missing. Otherwise it replaces placeholder tokens with the target, the
 * group value for the mode, the text or a key character.
 */
namespace A
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Resources;
    using System.Reflection;
    using System.Text;

    internal class ActionDescriber { 
        static readonly XDocument document; 
        /// <summary>
        /// Predicate delegates created on the first FormatTextAction or FormatKey call and reused
        /// by every later call.
        /// </summary>
        static Func<XElement, bool> textActionFilter; 
        static Func<XElement, bool> keyActionFilter; 
        /// <summary>
        /// If LoadDocument throws, the exception surfaces as a TypeInitializationException on the
        /// first use of the class, and the class stays unusable.
        /// </summary>
        static ActionDescriber() { 
            document = LoadDocument();
        } 
        public ActionDescriber() { 
        }

        /// <summary>
        /// Without a keyword, the action value matched by IsTextAction goes to FormatTextAction,
        /// the one matched by IsKeyAction goes to FormatKey, and any other goes to FormatAction.
        /// With a keyword, FormatKeyword runs first. Only for the text action is an empty result
        /// retried with FormatTextAction; other empty results are returned as they are.
        /// </summary>
        public static string Describe(string keyword, string action, string target, string mode, string text, string keyCode) { 
            string temp; 
            if(String.IsNullOrWhiteSpace(keyword)) { 
                if(action == DM.A(21922)) {
                    temp = FormatTextAction(target, mode, text); 
                } else if(action == DM.A(21890)) {
                    temp = FormatKey(keyCode); 
                } else { 
                    // For this one mode the trimmed text replaces the target, so FormatAction puts
                    // the text where the target token would go.
                    if(mode == DM.A(21979)) {
                        target = text.Trim(); 
                    } 
                    temp = FormatAction(action, target, mode); 
                } 
            } else { 
                // The keyword is rewritten by one fixed substitution before it is inserted into
                // any template.
                keyword = keyword.Replace(DM.A(13874), DM.A(13906)); 
                temp = FormatKeyword(keyword, action, target, mode, keyCode); 
                if(String.IsNullOrEmpty(temp)) { 
                    if(action == DM.A(21922)) { 
                        temp = FormatTextAction(target, mode, text); 
                    } 
                } 
            } 
            return temp; 
        } 
        static string FormatAction(string action, string target, string mode) { 
            // Takes the first element in the action section whose matching attribute equals the
            // action; later duplicates are ignored.
            XElement objLog = document.Root.Element(DM.A(22889)).Descendants(DM.A(9163)).Where(element => {
                    return element.Attribute(DM.A(22966)).Value == action; 
                }).FirstOrDefault(); 
            if(objLog == null || objLog.Attribute(DM.A(22906)) == null) {
                return String.Empty; 
            } 
            // A mode with no group, or with a blank group value, makes the element's second
            // attribute the whole result, with no token substitution.
            string strValue = LookupGroup(mode); 
            string strResult = String.Empty; 
            if(String.IsNullOrWhiteSpace(strValue)) { 
                strResult = objLog.Attribute(DM.A(22919)).Value; 
            } else { 
                string strFormat = objLog.Attribute(DM.A(22906)).Value; 
                // For this one action the format can vary by mode. The element names a token in an
                // attribute, and a child whose attribute equals the mode supplies the value for
                // that token. When no child matches, the format is left unchanged.
                if(action == DM.A(21560)) { 
                    if(objLog.Attribute(DM.A(22926)) != null ) { 
                        XElement objData = objLog.Descendants(DM.A(22953)).Where(element => {
                                return element.Attribute(DM.A(40373)).Value == mode; 
                            }).FirstOrDefault(); 
                        if(objData != null) { 
                            strFormat = strFormat.Replace(objLog.Attribute(DM.A(22926)).Value, 
                                    objData.Attribute(DM.A(22966)).Value); 
                        } 
                    } 
                } 
                // A blank target removes one token entirely, while a non-blank target fills a
                // different token; in both cases the group value then replaces its own token.
                if(String.IsNullOrWhiteSpace(target)) { 
                    strResult = strFormat.Replace(DM.A(22975), String.Empty).Replace(DM.A(23012), strValue); 
                } else { 
                    strResult = strFormat.Replace(DM.A(23041), target).Replace(DM.A(23012), strValue); 
                } 
            } 
            return strResult; 
        } 
        /// <summary>
        /// Uses the same template rules as FormatAction, but picks the element through IsTextAction
        /// instead of the action argument, and inserts the text afterwards.
        /// </summary>
        static string FormatTextAction(string target, string mode, string text) { 
            XElement objLog = document.Root.Element(DM.A(22889)).Descendants(DM.A(9163)).Where(textActionFilter ?? (textActionFilter =
                            new Func<XElement,bool>(IsTextAction))).FirstOrDefault(); 
            if(objLog == null || objLog.Attribute(DM.A(22906)) == null) {
                return String.Empty; 
            } 
            string strValue = LookupGroup(mode); 
            string strResult = String.Empty; 
            if(String.IsNullOrWhiteSpace(strValue)) { 
                strResult = objLog.Attribute(DM.A(22919)).Value; 
            } else { 
                string strFormat = objLog.Attribute(DM.A(22906)).Value; 
                if(String.IsNullOrWhiteSpace(target)) { 
                    strResult = strFormat.Replace(DM.A(22975), String.Empty).Replace(DM.A(23012), strValue); 
                } else { 
                    strResult = strFormat.Replace(DM.A(23041), target).Replace(DM.A(23012), strValue); 
                } 
            } 
            // The text step runs after group substitution, so it also applies to the
            // second-attribute result when the mode has no group. Empty text removes one token;
            // any other text replaces a different token.
            if(String.IsNullOrEmpty(text)) { 
                strResult = strResult.Replace(DM.A(23072), String.Empty); 
            } else { 
                strResult = strResult.Replace(DM.A(23093), text); 
            } 
            return strResult; 
        } 
        /// <summary>
        /// Fills the key template with the character for keyCode. The character comes from a
        /// character-section entry whose attribute matches, or otherwise is decoded from the code
        /// itself.
        /// </summary>
        static string FormatKey(string keyCode) { 
            XElement objLog = document.Root.Element(DM.A(22889)).Descendants(DM.A(9163)).Where(keyActionFilter ?? (keyActionFilter = IsKeyAction)).FirstOrDefault(); 
            if(objLog == null || objLog.Attribute(DM.A(22906)) == null) {
                return String.Empty; 
            } 
            string strResult; 
            // A blank key code returns the second attribute unchanged, without looking for a
            // character.
            if(String.IsNullOrWhiteSpace(keyCode)) { 
                strResult = objLog.Attribute(DM.A(22919)).Value; 
            } else { 
                XElement objChar = document.Root.Element(DM.A(12729)).Descendants(DM.A(12738)).Where(element => {
                        return element.Attribute(DM.A(23309)).Value == keyCode; 
                    }).FirstOrDefault(); 
                string strFormat; 
                if(objChar != null) { 
                    strFormat = objChar.Attribute(DM.A(22966)).Value; 
                } else { 
                    // The key code is read as a decimal byte and decoded as ASCII, so "65" gives
                    // "A". byte.Parse throws for non-numeric input or values above 255, and codes
                    // 128 to 255 decode to "?".
                    strFormat = Encoding.ASCII.GetString(new byte[]{byte.Parse(keyCode)}); 
                } 
                strResult = objLog.Attribute(DM.A(22906)).Value.Replace(DM.A(23106), strFormat); 
            } 
            return strResult; 
        } 
        /// <summary>
        /// Reads from the keyword section instead of the action section, and the keyword fills its
        /// own token in every non-empty result.
        /// </summary>
        static string FormatKeyword(string keyword, string action, string target, string mode, string keyCode) { 
            XElement objKeyword = document.Root.Element(DM.A(12745)).Descendants(DM.A(9163)).Where(element => { 
                    return element.Attribute(DM.A(22966)).Value == action; 
                }).FirstOrDefault(); 
            if(objKeyword == null || objKeyword.Attribute(DM.A(22906)) == null) { 
                return String.Empty; 
            } 
            string strFormat = objKeyword.Attribute(DM.A(22906)).Value; 
            string strResult = String.Empty; 
            // For the two key-type actions the character entry is looked up first, so a matching
            // entry wins even when keyCode is blank. Only a blank code with no entry falls back to
            // the second attribute.
            if(action == DM.A(21890) || action == DM.A(23117)) { 
                XElement objChar = document.Root.Element(DM.A(12729)).Descendants(DM.A(12738)).Where(element => {
                        return element.Attribute(DM.A(23309)).Value == keyCode; 
                    }).FirstOrDefault(); 
                string strCharValue; 
                if(objChar != null) { 
                    strCharValue = objChar.Attribute(DM.A(22966)).Value; 
                } else if(String.IsNullOrWhiteSpace(keyCode)) { 
                    return objKeyword.Attribute(DM.A(22919)).Value.Replace(DM.A(23138), keyword); 
                } else { 
                    string strDecoded = Encoding.ASCII.GetString(new byte[]{byte.Parse(keyCode)}); 
                    strCharValue = strDecoded; 
                } 
                strResult = strFormat.Replace(DM.A(23138), keyword).Replace(DM.A(23106), strCharValue); 
            } else { 
                // Other actions follow FormatAction's group rule, and the keyword token is filled
                // after the target and group tokens.
                string strValue = LookupGroup(mode); 
                if(String.IsNullOrWhiteSpace(strValue)) { 
                    strFormat = objKeyword.Attribute(DM.A(22919)).Value; 
                    strResult = strFormat.Replace(DM.A(23138), keyword); 
                } else { 
                    if(String.IsNullOrWhiteSpace(target)) { 
                        strResult = strFormat.Replace(DM.A(22975), String.Empty); 
                    } else { 
                        strResult = strFormat.Replace(DM.A(23041), target); 
                    } 
                    strResult = strResult.Replace(DM.A(23012), strValue).Replace(DM.A(23138), keyword); 
                } 
            } 
            return strResult; 
        } 

        /// <summary>
        /// Opens the embedded resource under a fixed name; a missing resource throws
        /// MissingManifestResourceException with that name appended.
        /// </summary>
        static XDocument LoadDocument() { 
            string strResourceName = DM.A(23159); 
            Stream objResource = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName); 
            if(objResource == null) {
                throw new MissingManifestResourceException(DM.A(23240) + strResourceName); 
            } 
            return XDocument.Load(objResource); 
        } 
        /// <summary>
        /// Returns an attribute of the first group element whose matching attribute equals name, or
        /// null when none matches. Callers test the result with IsNullOrWhiteSpace, so null and a
        /// blank value lead to the same branch.
        /// </summary>
        static string LookupGroup(string name) { 
            XElement objGroup = document.Root.Element(DM.A(12781)).Elements(DM.A(13882)).Where(element => {
                    return element.Attribute(DM.A(22966)).Value == name; 
                }).FirstOrDefault(); 
            if(objGroup == null) {
                return null; 
            } 
            return objGroup.Attribute(DM.A(23309)).Value; 
        } 
        static Boolean IsTextAction(XElement element) { 
            return element.Attribute(DM.A(22966)).Value == DM.A(21922);
        } 
        static Boolean IsKeyAction(XElement element) { 
            return element.Attribute(DM.A(22966)).Value == DM.A(21890);
        } 
    } 
} 
