/*
 * Decides whether two parts count as equal.
 */
namespace PRIBEREN.Model
{
    public interface IPartComparer
    {
        bool AreEqual(IPart part1, IPart part2);
    }
}
