// Stands in for the ArabicSupport plug-in: a small working Persian/Arabic shaper (contextual forms, lam-alef) with right-to-left order for a left-to-right renderer.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        // letter -> forms {isolated, final, initial, medial}; right-joining letters have only the first two.
        static readonly Dictionary<char, char[]> forms = new Dictionary<char, char[]>();

        static ArabicFixer()
        {
            // Presentation Forms-B: U+0621..U+064A (less the gap U+063B..U+0640) are laid out in order, 1, 2 or 4 forms each.
            const string rightJoining = "\u0622\u0623\u0624\u0625\u0627\u0629\u062F\u0630\u0631\u0632\u0648\u0649";
            char form = '\uFE80';
            Add('\u0621', form++);
            for (char c = '\u0622'; c <= '\u064A'; c++)
            {
                if (c >= '\u063B' && c <= '\u0640') continue;
                bool dual = rightJoining.IndexOf(c) < 0;
                Add(c, form, dual);
                form += (char)(dual ? 4 : 2);
            }
            // Presentation Forms-A: the Persian letters.
            Add('\u067E', '\uFB56', true);  // پ
            Add('\u0686', '\uFB7A', true);  // چ
            Add('\u0698', '\uFB8A', false); // ژ
            Add('\u06A9', '\uFB8E', true);  // ک
            Add('\u06AF', '\uFB92', true);  // گ
            Add('\u06CC', '\uFBFC', true);  // ی
        }

        static void Add(char c, char first) => forms[c] = new[] { first };
        static void Add(char c, char first, bool dual) =>
            forms[c] = dual ? new[] { first, (char)(first + 1), (char)(first + 2), (char)(first + 3) } : new[] { first, (char)(first + 1) };

        static bool IsMark(char c) => (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
        static bool JoinsBefore(char c) => c == '\u0640' || (forms.TryGetValue(c, out var f) && f.Length == 4); // can join the next letter
        static bool JoinsAfter(char c) => c == '\u0640' || (forms.TryGetValue(c, out var f) && f.Length >= 2);  // can join the previous letter
        static bool IsArabic(char c) => (c >= '\u0600' && c <= '\u06FF') || (c >= '\uFB50' && c <= '\uFEFF');
        static bool IsLtr(char c) => char.IsLetterOrDigit(c) && !IsArabic(c) || (c >= '\u06F0' && c <= '\u06F9') || (c >= '\u0660' && c <= '\u0669');

        public static string Fix(string str) => Fix(str, false, false);

        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            if (string.IsNullOrEmpty(str)) return str;
            string[] lines = str.Split('\n');
            for (int i = 0; i < lines.Length; i++) lines[i] = FixLine(lines[i], showTashkeel, useHinduNumbers);
            return string.Join("\n", lines);
        }

        static string FixLine(string line, bool showTashkeel, bool useHinduNumbers)
        {
            bool arabic = false;
            foreach (char c in line) if (IsArabic(c)) { arabic = true; break; }
            if (!arabic) return line;
            return Reverse(Shape(line, showTashkeel, useHinduNumbers));
        }

        /// <summary>Gives each letter its contextual form (logical order kept).</summary>
        static string Shape(string s, bool showTashkeel, bool useHinduNumbers)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (IsMark(c)) { if (showTashkeel) sb.Append(c); continue; }
                if (useHinduNumbers && c >= '0' && c <= '9') { sb.Append((char)('\u06F0' + (c - '0'))); continue; }
                if (!forms.TryGetValue(c, out var f)) { sb.Append(c); continue; }

                int p = i - 1; while (p >= 0 && IsMark(s[p])) p--;
                int n = i + 1; while (n < s.Length && IsMark(s[n])) n++;
                bool joinPrev = f.Length >= 2 && p >= 0 && JoinsBefore(s[p]);
                char next = n < s.Length ? s[n] : '\0';

                if (c == '\u0644' && "\u0622\u0623\u0625\u0627".IndexOf(next) >= 0 && next != '\0') // lam-alef ligature
                {
                    char lig = "\uFEF5\uFEF7\uFEF9\uFEFB"["\u0622\u0623\u0625\u0627".IndexOf(next)];
                    sb.Append(joinPrev ? (char)(lig + 1) : lig);
                    i = n;
                    continue;
                }

                bool joinNext = f.Length == 4 && n < s.Length && JoinsAfter(next);
                sb.Append(joinPrev && joinNext ? f[3] : joinNext ? f[2] : joinPrev ? f[1] : f[0]);
            }
            return sb.ToString();
        }

        /// <summary>Visual order for a left-to-right renderer: reversed, but runs of digits and Latin text stay in reading order.</summary>
        static string Reverse(string s)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                if (!IsLtr(s[i])) { tokens.Add(Mirror(s[i]).ToString()); i++; continue; }
                int end = i, j = i;
                while (j < s.Length && !IsArabic(s[j]) || j < s.Length && IsLtr(s[j]))
                {
                    if (IsLtr(s[j])) end = j;
                    j++;
                }
                tokens.Add(s.Substring(i, end - i + 1));
                i = end + 1;
            }
            tokens.Reverse();
            return string.Concat(tokens);
        }

        static char Mirror(char c)
        {
            switch (c)
            {
                case '(': return ')';
                case ')': return '(';
                case '[': return ']';
                case ']': return '[';
                case '{': return '}';
                case '}': return '{';
                case '<': return '>';
                case '>': return '<';
                case '«': return '»';
                case '»': return '«';
                default: return c;
            }
        }
    }
}
