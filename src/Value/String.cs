/*
 * Static text helpers for templates, HTML and URL encoding, escaping text for single-quoted script
 * strings, truncation, character stripping and null checks. Most methods chain string Replace or
 * Regex calls and return a new string; the StringBuilder overload of TemplateReplace edits its
 * argument in place. DeEnc undoes the backslash, quote and "</" escapes that StrEnc and Topic_Enc
 * add.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace FSLib.Value {
    public static class String {
        /// <summary>
        /// Replacements run in array order on the evolving result, so later tags also match text
        /// inserted earlier: tags {"a","b"} with dest {"b","c"} turn "a" into "c".
        /// </summary>
        public static string TemplateReplace(string template, string[] tags, string[] dest) {
            if(tags.Length != dest.Length)
                throw new InvalidOperationException("数组长度必须一样.");
            for(int i = 0; i < tags.Length; i++) {
                template = template.Replace(tags[i], dest[i]);
            }
            return template;
        }

        /// <summary>
        /// Edits the builder in place, with the same ordering as the string overload.
        /// </summary>
        public static void TemplateReplace(StringBuilder template, string[] tags, string[] dest) {
            if(tags.Length != dest.Length)
                throw new InvalidOperationException("数组长度必须一样.");
            for(int i = 0; i < tags.Length; i++) {
                template.Replace(tags[i], dest[i]);
            }
        }

        public static string HTMLEncode(string OrgString) {
            if(string.IsNullOrEmpty(OrgString))
                return string.Empty;
            return HttpUtility.HtmlEncode(OrgString);
        }

        public static string HTMLDecode(string OrgString) {
            if(string.IsNullOrEmpty(OrgString))
                return string.Empty;
            return HttpUtility.HtmlDecode(OrgString);
        }

        public static string HTMLFilter(string OrgString) {
            if(string.IsNullOrEmpty(OrgString))
                return string.Empty;
            // Decodes entities first, so encoded markup such as &lt;b&gt; also becomes a tag and
            // is stripped. Then it drops CRLF pairs, turns <br…> and </P…> tags into CRLF, and
            // finally removes every remaining tag with a non-greedy match.
            return
                Regex.Replace(
                    Regex.Replace(HTMLDecode(OrgString).Replace("\r\n", ""), "<(br|/P)[^>]*>", "\r\n",
                                  RegexOptions.IgnoreCase),
                    "<.*?>", "");
        }

        public static string HTMLTrans(string OrgString) {
            if(string.IsNullOrEmpty(OrgString))
                return string.Empty;
            // Encoding runs before the CRLF swap so the inserted <br /> is not escaped itself.
            return HTMLEncode(OrgString).Replace("\r\n", "<br />");
        }

        public static string RemoveLimitHTMLTags(string org) {
            // Tags go first: "<script" becomes "&lt;script", so the tag is shown as text. Handler
            // names such as "onclick" then get their leading o rewritten as a numeric character
            // reference, so they no longer read as on-attributes.
            return _eventRegex.Replace(_tagRegex.Replace(org, "&lt;${verb}"), "&#111;n${verb}");
        }

        private static Regex _tagRegex = new Regex(@"\<(?<verb>object|embed|iframe|script|frameset|applet)",
                                                   RegexOptions.IgnoreCase);

        private static Regex _eventRegex = new Regex(@"on(?<verb>load|click|dblclick|mouse|key|unload|error)",
                                                     RegexOptions.IgnoreCase);

        public static string UrlEncode(string OrgString) {
            if(string.IsNullOrEmpty(OrgString))
                return string.Empty;
            return HttpUtility.UrlEncode(OrgString);
        }

        public static string UrlDecode(string OrgString) {
            if(string.IsNullOrEmpty(OrgString))
                return string.Empty;
            return HttpUtility.UrlDecode(OrgString);
        }

        public static string Topic_Enc(string SorceStr) {
            // Default budget of 100 output characters.
            return Topic_Enc(SorceStr, 100);
        }

        /// <summary>
        ///     Js漏洞过滤
        /// </summary>
        public static string Topic_Enc(string SorceStr, int Limit) {
            string TempStr = "";
            int Tmpcontentlength = Limit;
            if(SorceStr == null || SorceStr == "")
                return string.Empty;
            // Input longer than Limit reserves three characters of budget for the "..." appended
            // at the end.
            if(SorceStr.Length > Limit)
                Tmpcontentlength = Tmpcontentlength - 3;
            // Newlines are removed here, so only carriage returns produce the \n escape, and CRLF
            // text gets one escape per line break.
            SorceStr = SorceStr.Replace("\n", "");
            for(int i = 0; i <= SorceStr.Length - 1; i++) {
                // A "</" pair is read as one two-character token; every other step reads a single
                // character.
                switch(SorceStr.Substring(i, string.CompareOrdinal(SorceStr, i, "</", 0, 2) == 0 ? 2 : 1)) {
                    case @"\":
                        // Each piece is added whole or not at all, and only if it fits the budget;
                        // a later, shorter piece can still fit after a longer one is skipped.
                        if(TempStr.Length + 2 <= Tmpcontentlength)
                            TempStr += @"\\";
                        break;
                    case "'":
                        if(TempStr.Length + 2 <= Tmpcontentlength)
                            TempStr += @"\'";
                        break;
                    case "</":
                        // Skips the '/' already consumed as part of the token.
                        i++;
                        if(TempStr.Length + 3 <= Tmpcontentlength)
                            TempStr += @"<\/";
                        break;
                    case "\r":
                        if(TempStr.Length + 2 <= Tmpcontentlength)
                            TempStr += @"\n";
                        break;
                    default:
                        if(TempStr.Length + 1 <= Tmpcontentlength)
                            TempStr += SorceStr.Substring(i, 1);
                        break;
                }
            }
            if(SorceStr.Length > Limit)
                TempStr += "...";
            return TempStr;
        }

        public static string StrEnc(string SorceStr) {
            if(SorceStr == null || SorceStr == "")
                return string.Empty;
            // Backslashes are doubled first so those added by later steps are not doubled again;
            // a\b becomes a\\b and it's becomes it\'s.
            SorceStr = SorceStr.Replace(@"\", @"\\");
            SorceStr = SorceStr.Replace(@"</", @"<\/");
            SorceStr = SorceStr.Replace("'", @"\'");
            // Carriage returns are dropped and each newline becomes the two-character escape \n.
            SorceStr = SorceStr.Replace("\r", "");
            SorceStr = SorceStr.Replace("\n", @"\n");
            return SorceStr;
        }

        public static string ShowString(string OrgStr) {
            return ShowString(OrgStr, "'");
        }

        public static string ShowString(string OrgStr, string ChrRep) {
            return OrgStr.Replace(ChrRep, "\\" + ChrRep);
        }

        public static string ShowScriptString(string OrgStr) {
            if(OrgStr == null || OrgStr == "")
                return "";
            OrgStr = OrgStr.Replace(@"\", @"\\").Replace("'", @"\'").Replace("</", @"<\/").Replace("\"", @"\""");
            // If the text has any newline, carriage returns are dropped and each newline becomes
            // the \n escape; otherwise each lone carriage return becomes that escape.
            if(OrgStr.IndexOf("\n") != -1) {
                OrgStr = OrgStr.Replace("\n", "\\n").Replace("\r", "");
                return OrgStr;
            }
            OrgStr = OrgStr.Replace("\r", @"\n");
            return OrgStr;
        }

        public static string DeEnc(string SrcString, bool UseHTMLEncode) {
            // Undoes the "</", quote and backslash escapes, with the backslash step last so
            // escaped backslashes are not split early; \n escapes and escaped double quotes stay
            // as they are.
            SrcString = SrcString.Replace(@"<\/", @"</").Replace(@"\'", @"'").Replace(@"\\", @"\");
            if(UseHTMLEncode)
                return HTMLEncode(SrcString);
            return SrcString;
        }

        /// <summary>
        ///     数据库编码方式（过滤单引号）
        /// </summary>
        public static string SqlEncode(string OrgString) {
            // Doubles each single quote, so it's becomes it''s.
            return OrgString.Replace("'", "''");
        }

        public static string XORObO(string S1, string S2) {
            return XORObO(S1, S2, true);
        }

        public static string XORObO(string S1, string S2, bool MD5Encode) {
            char[] Key1 = S1.ToCharArray();
            char[] Key2 = S2.ToCharArray();
            int KeyPos = 0;
            string Tmp = "";
            for(int i = 0; i <= Key1.Length - 1; i++) {
                // Each character is XORed with the key character at KeyPos, which cycles: a
                // five-character S1 and a two-character S2 use key positions 0,1,0,1,0. Applying
                // the same key twice gives back the original, and S2 must be non-empty whenever S1
                // is.
                Tmp += (char)(Key1[i] ^ Key2[KeyPos]);
                KeyPos++;
                if(KeyPos >= Key2.Length)
                    KeyPos = 0;
            }
            return Tmp;
        }

        public static bool CheckIfCharExists(string CharEnable, string ToCheck) {
            // True when every character of ToCheck occurs somewhere in CharEnable; an empty
            // ToCheck gives true.
            for(int i = 0, sum = ToCheck.Length - 1; i <= sum; i++) {
                if(CharEnable.IndexOf(ToCheck.Substring(i, 1)) == -1)
                    return false;
            }
            return true;
        }

        public static string GetValue(string sStr, int Limit, bool ShowIgnoreFlag) {
            if(string.IsNullOrEmpty(sStr))
                return "";
            if(sStr.Length <= Limit)
                return sStr;
            // Keeps Limit - 3 characters plus "...", so the result is exactly Limit long; Limit 10
            // over "abcdefghijklmno" gives "abcdefg...".
            if(ShowIgnoreFlag)
                return sStr.Substring(0, Limit - 3) + "...";
            return sStr.Substring(0, Limit);
        }

        public static string GetValue(string sStr, int Limit) {
            return GetValue(sStr, Limit, false);
        }

        public static string SqlFilter(string sql) {
            // Every occurrence of each token is removed, in the listed order.
            string[] sqlStr = new string[] {",", "--", "&", "<>", ";", "+", "=", "'"};
            foreach(var str in sqlStr) {
                sql = sql.Replace(str, "");
            }
            return sql;
        }

        /// <summary>
        ///     替换String中的/:*?”<>和|为空格为空.
        /// </summary>
        public static string ReplacePathChr(string s) {
            return ReplacePathChr(s, " ");
        }

        public static string ReplacePathChr(string s, string r) {
            if(string.IsNullOrEmpty(s))
                return string.Empty;
            // Each of ? / \ : * < > " | is replaced by r.
            return Regex.Replace(s, @"(\?|/|\\|:|\*|<|>|""|\|)", r);
        }


        /// <summary>
        ///     检查是不存在空值或null, IsAnd代表是否多项都为空(true或false)则为空.
        /// </summary>
        public static bool CheckNullOrEmpty(bool IsAnd, params string[] args) {
            // With IsAnd true, any non-empty value returns false and all-empty returns true. With
            // IsAnd false, any empty value returns true and none returns false. No arguments
            // returns IsAnd.
            foreach(string s in args) {
                bool isNull = string.IsNullOrEmpty(s);
                if(IsAnd && !isNull)
                    return false;
                if(!IsAnd) {
                    if(isNull)
                        return true;
                }
            }
            return IsAnd;
        }
    }
}
