/*
 * Minimal internal type with a single integer Id, visible only within its own assembly.
 */
namespace Dorvorio.Shared.Models.Tests
{
    internal class TestModel
    {
        public int Id { get; set; }
    }
}
