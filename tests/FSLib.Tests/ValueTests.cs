/*
 * Pins the behaviour of the FSLib.Value helpers String and Other with input and output pairs:
 * template replacement, HTML, URL, script and SQL escaping, XOR round trips, truncation,
 * path-character replacement, null-or-empty checks, random strings and IP masking. String is
 * aliased as VString so it does not clash with System.String. Many helpers are expected to return
 * an empty string for null or empty input.
 */
using System;
using System.Linq;
using System.Text;
using FSLib.Value;
using Xunit;
using VString = FSLib.Value.String;

namespace FSLib.Tests
{
    public class ValueTests
    {
        [Fact]
        public void TemplateReplace_ReplacesEachTag_AndThrowsOnUnequalArrays()
        {
            // Each tag is replaced at every occurrence, and the StringBuilder overload edits the
            // builder in place.
            Assert.Equal("Hi Ann, 3 new", VString.TemplateReplace("Hi {name}, {n} new", new[] { "{name}", "{n}" }, new[] { "Ann", "3" }));
            var sb = new StringBuilder("{a}-{b}-{a}");
            VString.TemplateReplace(sb, new[] { "{a}", "{b}" }, new[] { "x", "y" });
            Assert.Equal("x-y-x", sb.ToString());
            // Tag and value arrays of different lengths throw InvalidOperationException in both
            // overloads.
            Assert.Throws<InvalidOperationException>(() => VString.TemplateReplace("t", new[] { "a" }, new string[0]));
            Assert.Throws<InvalidOperationException>(() => VString.TemplateReplace(sb, new[] { "a", "b" }, new[] { "c" }));
        }

        [Fact]
        public void Html_EncodeDecodeFilterTrans()
        {
            Assert.Equal("&lt;a href=&quot;x&quot;&gt;&amp;", VString.HTMLEncode("<a href=\"x\">&"));
            Assert.Equal("<a>&", VString.HTMLDecode("&lt;a&gt;&amp;"));
            Assert.Equal("", VString.HTMLEncode(null));
            Assert.Equal("", VString.HTMLDecode(""));
            // Source line breaks are dropped, <BR/> and <p ...> each become CRLF regardless of
            // case, and the closing </P> vanishes.
            Assert.Equal("ab\r\ncd\r\ne", VString.HTMLFilter("a\r\nb<BR/>c<p class=\"x\">d</P>e"));
            // Entity-encoded tags are removed as well, leaving only the text.
            Assert.Equal("bold", VString.HTMLFilter("&lt;b&gt;bold&lt;/b&gt;"));
            // The < is escaped and CRLF becomes <br />.
            Assert.Equal("a&lt;b<br />c", VString.HTMLTrans("a<b\r\nc"));
        }

        [Fact]
        public void RemoveLimitHTMLTags_DefusesTagsAndEventAttributes()
        {
            // Only the opening < of the listed tags is escaped, closing tags stay, and the o of an
            // on-event attribute becomes &#111; in any letter case, so the attribute no longer
            // reads as onclick.
            Assert.Equal("&lt;script>x</script><a &#111;nclick=\"f()\">&lt;IFRAME src=y>",
                VString.RemoveLimitHTMLTags("<script>x</script><a onclick=\"f()\"><IFRAME src=y>"));
            Assert.Equal("<b &#111;nMouseover=z>", VString.RemoveLimitHTMLTags("<b onMouseover=z>"));
        }

        [Fact]
        public void Url_EncodeDecode()
        {
            // Spaces become +, reserved characters become lower-case %xx escapes, and 中 becomes
            // its three UTF-8 bytes.
            Assert.Equal("a+b%26c%3d%e4%b8%ad", VString.UrlEncode("a b&c=中"));
            Assert.Equal("a b&c=中", VString.UrlDecode("a+b%26c%3d%e4%b8%ad"));
            Assert.Equal("", VString.UrlEncode(null));
            Assert.Equal("", VString.UrlDecode(""));
        }

        [Fact]
        public void Script_TopicEncEscapesAndCutsAtLimit()
        {
            // Quotes and backslashes get a backslash, and CRLF becomes a literal \n.
            Assert.Equal("it\\'s a\\\\b\\n", VString.Topic_Enc("it's a\\b\r\n"));
            // With a limit of 10, an 11-char text is cut to 7 chars plus ..., so the result is
            // exactly 10; a text already at 10 is left whole.
            Assert.Equal("abcdefg...", VString.Topic_Enc("abcdefghijk", 10));
            Assert.Equal("abcdefghij", VString.Topic_Enc("abcdefghij", 10));
            Assert.Equal("", VString.Topic_Enc(null));
            // Only </ is defused, as <\/; other < characters stay.
            Assert.Equal("a<b<\\/script><", VString.Topic_Enc("a<b</script><"));
        }

        [Fact]
        public void Script_StrEncDeEncAndShowStrings()
        {
            string org = "a\\b</c>'d";
            string enc = VString.StrEnc(org);
            Assert.Equal("a\\\\b<\\/c>\\'d", enc);
            Assert.Equal(org, VString.DeEnc(enc, false));
            // With true, the decoded text also has <, > and ' HTML-encoded.
            Assert.Equal("a\\b&lt;/c&gt;&#39;d", VString.DeEnc(enc, true));
            Assert.Equal("x\\ny", VString.StrEnc("x\r\ny"));
            Assert.Equal("it\\'s", VString.ShowString("it's"));
            // Without a second argument the single quote is escaped; with "\"" the double quote is
            // escaped instead.
            Assert.Equal("say \\\"hi\\\"", VString.ShowString("say \"hi\"", "\""));
            Assert.Equal("a\\\"b\\'<\\/i>\\nc", VString.ShowScriptString("a\"b'</i>\r\nc"));
            // A lone CR also becomes \n.
            Assert.Equal("x\\ny", VString.ShowScriptString("x\ry"));
            Assert.Equal("", VString.ShowScriptString(null));
        }

        [Fact]
        public void Sql_EncodeDoublesQuotesAndFilterDropsOperators()
        {
            Assert.Equal("O''Neil", VString.SqlEncode("O'Neil"));
            // =, ;, <>, --, quotes, commas, + and & are removed, while words, digits and their
            // spaces remain.
            Assert.Equal("a1 or b2 x", VString.SqlFilter("a=1; or b<>2 --'x',+&"));
        }

        [Fact]
        public void XORObO_RoundTrips()
        {
            string enc = VString.XORObO("hello world", "key");
            Assert.NotEqual("hello world", enc);
            // Each char is XORed with the key char at its index modulo the key length, so index 0
            // and index 3 both use k; with false as the third argument the call turns the encoded
            // text back.
            Assert.Equal((char)('h' ^ 'k'), enc[0]);
            Assert.Equal((char)('l' ^ 'k'), enc[3]);
            Assert.Equal("hello world", VString.XORObO(enc, "key", false));
        }

        [Fact]
        public void CheckIfCharExists_AndGetValue()
        {
            // Order does not matter; one char outside the other string makes the result false.
            Assert.True(VString.CheckIfCharExists("abc", "cab"));
            Assert.False(VString.CheckIfCharExists("abc", "abd"));
            Assert.Equal("abcd", VString.GetValue("abcdef", 4));
            // With true the cut keeps the total at the limit, here 1 char plus ..., and a text
            // within the limit is unchanged.
            Assert.Equal("a...", VString.GetValue("abcdef", 4, true));
            Assert.Equal("abc", VString.GetValue("abc", 4, true));
            Assert.Equal("", VString.GetValue(null, 3));
        }

        [Fact]
        public void ReplacePathChr_ReplacesEachForbiddenChar()
        {
            // Each of / : * ? " < > | \ becomes a space by default, or the given replacement.
            Assert.Equal("a b c d e f g h i j", VString.ReplacePathChr("a/b:c*d?e\"f<g>h|i\\j"));
            Assert.Equal("x_y", VString.ReplacePathChr("x?y", "_"));
            Assert.Equal("", VString.ReplacePathChr(null));
        }

        [Fact]
        public void CheckNullOrEmpty_AllWithAnd_AnyWithout()
        {
            // With true, the result is true only when all values are null or empty; with false,
            // one null or empty value is enough.
            Assert.True(VString.CheckNullOrEmpty(true, "", null));
            Assert.False(VString.CheckNullOrEmpty(true, "a", ""));
            Assert.False(VString.CheckNullOrEmpty(true, "", "a"));
            Assert.True(VString.CheckNullOrEmpty(false, "a", ""));
            Assert.False(VString.CheckNullOrEmpty(false, "a", "b"));
        }

        [Fact]
        public void GetRandomString_LengthAndCharacters()
        {
            // The defaults give 4 characters, and a length alone gives digits only.
            string d = Other.GetRandomString();
            Assert.Equal(4, d.Length);
            Assert.True(Other.GetRandomString(50).All(char.IsDigit));
            string chars = Other.GetRandomString(200, Other.ContentType.CharactersOnly);
            // CharactersOnly means ASCII letters and digits, with both cases expected over 200
            // draws; All stays within codes 33 to 125 and includes non-alphanumerics.
            Assert.True(chars.All(c => c < 128 && char.IsLetterOrDigit(c)));
            Assert.Contains(chars, char.IsUpper);
            Assert.Contains(chars, char.IsLower);
            string all = Other.GetRandomString(300, Other.ContentType.All);
            Assert.Equal(300, all.Length);
            Assert.True(all.All(c => c >= 33 && c <= 125));
            Assert.Contains(all, c => !char.IsLetterOrDigit(c));
            Assert.DoesNotContain(Other.GetRandomString(200, Other.ContentType.CharactersOnly, Other.OutType.LowerCase), char.IsUpper);
            Assert.DoesNotContain(Other.GetRandomString(200, Other.ContentType.All, Other.OutType.UpperCase), char.IsLower);
        }

        [Fact]
        public void IPMask_HidesLastTwoParts()
        {
            // With true the last two parts become *, and an IPv6 address such as fe80::1 becomes a
            // single *.
            Assert.Equal("202.96.*.*", Other.IPMask("202.96.128.86", true));
            Assert.Equal("202.96.128.86", Other.IPMask("202.96.128.86", false));
            Assert.Equal("*", Other.IPMask("fe80::1", true));
        }
    }
}
