/*
 * A titled section of paragraphs; AddParagraph is the only mutating member.
 */
namespace Dorvorio.Models.NPD.Common
{
    public interface IHistorySection 
    {
        string Title { get; }
        string[] Paragraphs { get; }
        void AddParagraph(string paragraph);
    }

}
