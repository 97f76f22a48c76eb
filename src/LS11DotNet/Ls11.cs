/*
 * Declares an empty public class Ls11 that has no members at all.
 */
namespace LS11DotNet
{
    public class Ls11
    {
    }
}
