// Replacement of the Arabic shaping library: joins Arabic letters into presentation forms and puts
// each line in display order for a renderer that only draws left to right.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        // Letter, then its isolated, final, initial and medial presentation forms (0 = no such form).
        // A letter with no initial form joins only to the right (to the letter before it).
        private static readonly char[,] Forms = {
            { '\u0621', '\uFE80', '\0', '\0', '\0' },             // hamza, joins neither side
            { '\u0622', '\uFE81', '\uFE82', '\0', '\0' },         // alef with madda above
            { '\u0623', '\uFE83', '\uFE84', '\0', '\0' },         // alef with hamza above
            { '\u0624', '\uFE85', '\uFE86', '\0', '\0' },         // waw with hamza above
            { '\u0625', '\uFE87', '\uFE88', '\0', '\0' },         // alef with hamza below
            { '\u0626', '\uFE89', '\uFE8A', '\uFE8B', '\uFE8C' }, // yeh with hamza above
            { '\u0627', '\uFE8D', '\uFE8E', '\0', '\0' },         // alef
            { '\u0628', '\uFE8F', '\uFE90', '\uFE91', '\uFE92' }, // beh
            { '\u0629', '\uFE93', '\uFE94', '\0', '\0' },         // teh marbuta
            { '\u062A', '\uFE95', '\uFE96', '\uFE97', '\uFE98' }, // teh
            { '\u062B', '\uFE99', '\uFE9A', '\uFE9B', '\uFE9C' }, // theh
            { '\u062C', '\uFE9D', '\uFE9E', '\uFE9F', '\uFEA0' }, // jeem
            { '\u062D', '\uFEA1', '\uFEA2', '\uFEA3', '\uFEA4' }, // hah
            { '\u062E', '\uFEA5', '\uFEA6', '\uFEA7', '\uFEA8' }, // khah
            { '\u062F', '\uFEA9', '\uFEAA', '\0', '\0' },         // dal
            { '\u0630', '\uFEAB', '\uFEAC', '\0', '\0' },         // thal
            { '\u0631', '\uFEAD', '\uFEAE', '\0', '\0' },         // reh
            { '\u0632', '\uFEAF', '\uFEB0', '\0', '\0' },         // zain
            { '\u0633', '\uFEB1', '\uFEB2', '\uFEB3', '\uFEB4' }, // seen
            { '\u0634', '\uFEB5', '\uFEB6', '\uFEB7', '\uFEB8' }, // sheen
            { '\u0635', '\uFEB9', '\uFEBA', '\uFEBB', '\uFEBC' }, // sad
            { '\u0636', '\uFEBD', '\uFEBE', '\uFEBF', '\uFEC0' }, // dad
            { '\u0637', '\uFEC1', '\uFEC2', '\uFEC3', '\uFEC4' }, // tah
            { '\u0638', '\uFEC5', '\uFEC6', '\uFEC7', '\uFEC8' }, // zah
            { '\u0639', '\uFEC9', '\uFECA', '\uFECB', '\uFECC' }, // ain
            { '\u063A', '\uFECD', '\uFECE', '\uFECF', '\uFED0' }, // ghain
            { '\u0641', '\uFED1', '\uFED2', '\uFED3', '\uFED4' }, // feh
            { '\u0642', '\uFED5', '\uFED6', '\uFED7', '\uFED8' }, // qaf
            { '\u0643', '\uFED9', '\uFEDA', '\uFEDB', '\uFEDC' }, // kaf
            { '\u0644', '\uFEDD', '\uFEDE', '\uFEDF', '\uFEE0' }, // lam
            { '\u0645', '\uFEE1', '\uFEE2', '\uFEE3', '\uFEE4' }, // meem
            { '\u0646', '\uFEE5', '\uFEE6', '\uFEE7', '\uFEE8' }, // noon
            { '\u0647', '\uFEE9', '\uFEEA', '\uFEEB', '\uFEEC' }, // heh
            { '\u0648', '\uFEED', '\uFEEE', '\0', '\0' },         // waw
            { '\u0649', '\uFEEF', '\uFEF0', '\0', '\0' },         // alef maksura
            { '\u064A', '\uFEF1', '\uFEF2', '\uFEF3', '\uFEF4' }, // yeh
            { '\u067E', '\uFB56', '\uFB57', '\uFB58', '\uFB59' }, // peh (names typed by players)
            { '\u0686', '\uFB7A', '\uFB7B', '\uFB7C', '\uFB7D' }, // tcheh
            { '\u0698', '\uFB8A', '\uFB8B', '\0', '\0' },         // jeh
            { '\u06A4', '\uFB6A', '\uFB6B', '\uFB6C', '\uFB6D' }, // veh
            { '\u06A9', '\uFB8E', '\uFB8F', '\uFB90', '\uFB91' }, // keheh
            { '\u06AF', '\uFB92', '\uFB93', '\uFB94', '\uFB95' }, // gaf
            { '\u06CC', '\uFBFC', '\uFBFD', '\uFBFE', '\uFBFF' }, // farsi yeh
        };

        private const char Lam = '\u0644';
        private static readonly Dictionary<char, int> Rows = new Dictionary<char, int>();

        static ArabicFixer()
        {
            for (int i = 0; i < Forms.GetLength(0); i++)
            {
                Rows[Forms[i, 0]] = i;
            }
        }

        /// <summary>
        /// Shapes the Arabic letters of the text and puts every line holding Arabic in display
        /// order. Text with no Arabic letter (null included) is returned as given.
        /// </summary>
        public static string Fix(string text)
        {
            if (text == null || !HasArabicLetter(text))
            {
                return text;
            }
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (!HasArabicLetter(line))
                {
                    continue;
                }
                string end = string.Empty;
                if (line.EndsWith("\r"))
                {
                    end = "\r";
                    line = line.Substring(0, line.Length - 1);
                }
                lines[i] = Reorder(Shape(line)) + end;
            }
            return string.Join("\n", lines);
        }

        private static bool HasArabicLetter(string s)
        {
            foreach (char c in s)
            {
                if (Rows.ContainsKey(c))
                {
                    return true;
                }
            }
            return false;
        }

        // ---- Shaping ----

        // Harakat and the other Arabic marks are skipped when looking for the neighbours.
        private static bool IsTransparent(char c)
        {
            return (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
        }

        // Tatweel and zero width joiner connect on both sides without being letters.
        private static bool IsJoinCausing(char c)
        {
            return c == '\u0640' || c == '\u200D';
        }

        // True for a character that connects to the character after it.
        private static bool JoinsToNext(char c)
        {
            int row;
            return IsJoinCausing(c) || (Rows.TryGetValue(c, out row) && Forms[row, 3] != '\0');
        }

        // True for a character that connects to the character before it.
        private static bool JoinsToPrevious(char c)
        {
            int row;
            return IsJoinCausing(c) || (Rows.TryGetValue(c, out row) && Forms[row, 2] != '\0');
        }

        // Isolated form of the lam-alef ligature for an alef form (the final form follows it), or 0.
        private static char LamAlef(char c)
        {
            switch (c)
            {
                case '\u0622': return '\uFEF5';
                case '\u0623': return '\uFEF7';
                case '\u0625': return '\uFEF9';
                case '\u0627': return '\uFEFB';
                default: return '\0';
            }
        }

        private static string Shape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int row;
                if (!Rows.TryGetValue(c, out row))
                {
                    sb.Append(c);
                    continue;
                }
                int p = i - 1;
                while (p >= 0 && IsTransparent(s[p]))
                {
                    p--;
                }
                int n = i + 1;
                while (n < s.Length && IsTransparent(s[n]))
                {
                    n++;
                }
                bool joinPrev = p >= 0 && JoinsToPrevious(c) && JoinsToNext(s[p]);
                if (c == Lam && n < s.Length && LamAlef(s[n]) != '\0')
                {
                    // The ligature joins only to the right; marks between lam and alef follow it.
                    sb.Append((char)(LamAlef(s[n]) + (joinPrev ? 1 : 0)));
                    sb.Append(s, i + 1, n - i - 1);
                    i = n;
                    continue;
                }
                bool joinNext = n < s.Length && JoinsToNext(c) && JoinsToPrevious(s[n]);
                int form = joinPrev ? (joinNext ? 4 : 2) : (joinNext ? 3 : 1);
                sb.Append(Forms[row, form]);
            }
            return sb.ToString();
        }

        // ---- Display order ----

        private const int R = 0, L = 1, EN = 2, N = 3;

        private static int DirectionOf(string s, int index)
        {
            char c = s[index];
            if (char.IsDigit(c))
            {
                return EN;
            }
            if ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
            {
                return R;
            }
            return char.IsLetter(s, index) ? L : N;
        }

        private static char Mirror(char c)
        {
            const string pairs = "()[]{}<>\u00AB\u00BB";
            int k = pairs.IndexOf(c);
            return k < 0 ? c : pairs[k ^ 1];
        }

        // A simple right-to-left paragraph: Arabic and the neutrals around it are reversed, while
        // runs of Latin letters and numbers keep their order, and the runs are laid from right to
        // left. A base character keeps its marks (and a surrogate pair its halves) after it.
        private static string Reorder(string s)
        {
            List<int> starts = new List<int>();
            for (int i = 0; i < s.Length; i++)
            {
                bool joinsCluster = i > 0 && starts.Count > 0 &&
                    (char.IsLowSurrogate(s[i]) && char.IsHighSurrogate(s[i - 1]) || IsMark(s[i]));
                if (!joinsCluster)
                {
                    starts.Add(i);
                }
            }
            int count = starts.Count;
            int[] dir = new int[count];
            for (int k = 0; k < count; k++)
            {
                dir[k] = DirectionOf(s, starts[k]);
            }
            // A single separator between two digits belongs to the number (12:30, 3.5, 1/2).
            for (int k = 1; k + 1 < count; k++)
            {
                if (dir[k] == N && dir[k - 1] == EN && dir[k + 1] == EN && ".,:/".IndexOf(s[starts[k]]) >= 0)
                {
                    dir[k] = EN;
                }
            }
            // A number after Latin text is part of that text; neutrals between two left-to-right
            // characters go with them, any other neutral goes with the Arabic.
            int lastStrong = R;
            for (int k = 0; k < count; k++)
            {
                if (dir[k] == EN && lastStrong == L)
                {
                    dir[k] = L;
                }
                else if (dir[k] == R || dir[k] == L)
                {
                    lastStrong = dir[k];
                }
            }
            for (int k = 0; k < count; k++)
            {
                if (dir[k] != N)
                {
                    continue;
                }
                int end = k;
                while (end < count && dir[end] == N)
                {
                    end++;
                }
                bool ltr = k > 0 && dir[k - 1] == L && end < count && dir[end] == L;
                for (int m = k; m < end; m++)
                {
                    dir[m] = ltr ? L : R;
                }
                k = end - 1;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            for (int k = count - 1; k >= 0; k--)
            {
                if (dir[k] == R)
                {
                    int len = (k + 1 < count ? starts[k + 1] : s.Length) - starts[k];
                    sb.Append(Mirror(s[starts[k]]));
                    sb.Append(s, starts[k] + 1, len - 1);
                    continue;
                }
                int first = k;
                while (first > 0 && dir[first - 1] != R)
                {
                    first--;
                }
                int stop = k + 1 < count ? starts[k + 1] : s.Length;
                sb.Append(s, starts[first], stop - starts[first]);
                k = first;
            }
            return sb.ToString();
        }

        private static bool IsMark(char c)
        {
            UnicodeCategory cat = char.GetUnicodeCategory(c);
            return cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.EnclosingMark;
        }
    }
}
