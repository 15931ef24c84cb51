/*
 * Declares an empty internal class with no members, visible only inside this assembly.
 */
namespace AutoPlex
{
    internal class PlaceholderControl
    {
    }
}
