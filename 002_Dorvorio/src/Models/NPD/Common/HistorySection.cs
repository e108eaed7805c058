using System.Collections.Generic;

namespace Dorvorio.Models.NPD.Common
{
    /// <summary>
    /// A titled section of history text, filled paragraph by paragraph.
    /// </summary>
    public class HistorySection : IHistorySection
    {
        private readonly List<string> _paragraphs = new List<string>();

        public string Title { get; }
        public string[] Paragraphs => _paragraphs.ToArray();

        public HistorySection(string title)
        {
            Title = title;
        }

        public void AddParagraph(string paragraph)
        {
            _paragraphs.Add(paragraph);
        }
    }
}
