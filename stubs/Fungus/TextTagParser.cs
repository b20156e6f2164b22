// Stand-in for Fungus's text tag tokenizer (TextTagParser, TextTagToken, TokenType) for Say text like "Hi {w=1}{b}there{/b}{wi}".
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Fungus
{
    public enum TokenType
    {
        Invalid,
        Words,
        BoldStart,
        BoldEnd,
        ItalicStart,
        ItalicEnd,
        ColorStart,
        ColorEnd,
        SizeStart,
        SizeEnd,
        Wait,
        WaitForInputNoClear,
        WaitForInputAndClear,
        WaitOnPunctuationStart,
        WaitOnPunctuationEnd,
        Clear,
        SpeedStart,
        SpeedEnd,
        Exit,
        Message
    }

    public class TextTagToken
    {
        public TokenType type = TokenType.Invalid;
        public List<string> paramList = new List<string>();
    }

    public static class TextTagParser
    {
        /// <summary>
        /// The table holds only these tags, and any other tag falls through to literal words;
        /// Fungus's own parser also knows further tags such as {vpunch}, {hpunch}, {punch}, {flash}
        /// and {audio}, which the real writer acts on instead of printing.
        /// </summary>
        static readonly Dictionary<string, TokenType> tags = new Dictionary<string, TokenType>
        {
            { "b", TokenType.BoldStart }, { "/b", TokenType.BoldEnd },
            { "i", TokenType.ItalicStart }, { "/i", TokenType.ItalicEnd },
            { "color", TokenType.ColorStart }, { "/color", TokenType.ColorEnd },
            { "size", TokenType.SizeStart }, { "/size", TokenType.SizeEnd },
            { "w", TokenType.Wait }, { "wi", TokenType.WaitForInputNoClear }, { "wc", TokenType.WaitForInputAndClear },
            { "wp", TokenType.WaitOnPunctuationStart }, { "/wp", TokenType.WaitOnPunctuationEnd },
            { "c", TokenType.Clear }, { "s", TokenType.SpeedStart }, { "/s", TokenType.SpeedEnd },
            { "x", TokenType.Exit }, { "m", TokenType.Message }
        };

        // Text between tags becomes Words tokens; an unknown tag is kept as literal words.
        public static List<TextTagToken> Tokenize(string storyText)
        {
            var tokens = new List<TextTagToken>();
            int position = 0;
            foreach (Match match in Regex.Matches(storyText ?? "", "\\{.*?\\}"))
            {
                AddWords(tokens, storyText.Substring(position, match.Index - position));
                position = match.Index + match.Length;

                string inner = match.Value.Substring(1, match.Value.Length - 2);
                string tag = inner;
                string args = null;
                int eq = inner.IndexOf('=');
                if (eq >= 0)
                {
                    tag = inner.Substring(0, eq);
                    args = inner.Substring(eq + 1);
                }

                TokenType type;
                if (!tags.TryGetValue(tag.Trim(), out type))
                {
                    AddWords(tokens, match.Value);
                    continue;
                }
                var token = new TextTagToken { type = type };
                if (args != null)
                {
                    foreach (var arg in args.Split(','))
                    {
                        token.paramList.Add(arg.Trim());
                    }
                }
                tokens.Add(token);
            }
            AddWords(tokens, storyText == null ? "" : storyText.Substring(position));
            return tokens;
        }

        static void AddWords(List<TextTagToken> tokens, string words)
        {
            if (words.Length == 0)
            {
                return;
            }
            var token = new TextTagToken { type = TokenType.Words };
            token.paramList.Add(words);
            tokens.Add(token);
        }
    }
}
