/*
 * Splits ResourceStrings.LinkDescription into ordered text parts: a bracketed segment written as
 * text|uri becomes a link, and all other text becomes a part with an empty uri.
 */
using System.Collections.Generic;

namespace LanlaZa.DesignServiceApplication.Utils
{
    internal class LinkDescriptionParser
    {
        public readonly List<TextPart> LinkDescription;

        public LinkDescriptionParser()
        {
            LinkDescription = new List<TextPart>();

            ParseDescription(ResourceStrings.LinkDescription);
        }

        /// <summary>
        /// Recursive: the text before the first '[', the bracketed content and the rest are parsed
        /// in that order, so parts keep their source order, and empty pieces add nothing. Example:
        /// "Open [guide|target] now" gives "Open ", then "guide" with uri "target", then " now".
        /// </summary>
        private void ParseDescription(string strInput)
        {
            if (string.IsNullOrEmpty(strInput)) return;

            var openBracketIndex = strInput.IndexOf('[');
            if (openBracketIndex >= 0)
            {
                var closeBracketIndex = strInput.IndexOf(']');
                ParseDescription(strInput.Substring(0, openBracketIndex));
                ParseDescription(strInput.Substring(openBracketIndex + 1, closeBracketIndex - openBracketIndex - 1));
                ParseDescription(strInput.Substring(closeBracketIndex + 1));
            }
            else
            {
                var separatorIndex = strInput.IndexOf('|');
                // A '|' at index 0 is not a separator, so that segment stays whole as text.
                LinkDescription.Add(separatorIndex > 0
                    ? new TextPart(strInput.Substring(0, separatorIndex), strInput.Substring(separatorIndex + 1))
                    : new TextPart(strInput, string.Empty));
            }
        }
    }

    internal class TextPart
    {
        public TextPart(string text, string uri)
        {
            Text = text;
            Uri = uri;
        }

        public string Text { get; }
        public string Uri { get; }
    }
}
