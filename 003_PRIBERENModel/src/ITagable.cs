/*
 * Any object that carries a tag that can be read and set.
 */
namespace PRIBEREN.Model
{
    public interface ITagable
    {
        Tag Tag { get; set; }
    }
}
