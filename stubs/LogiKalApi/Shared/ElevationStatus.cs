// Stand-in for the window-construction program's shared API types: an elevation's processing status and finished state.
namespace Ofcas.Lk.Api.Shared
{
    /// <summary>
    /// Processing status by id: 0 unknown, 1 calculation, 2 offer, 3 planning, 4 order,
    /// 5 fabrication, 6 frozen.
    /// </summary>
    public sealed class ElevationProcessingStatus
    {
        internal ElevationProcessingStatus(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    /// <summary>
    /// Finished state by id: 0 invalid, 1 valid, 2 unfinished, 3 being created, 4 created empty.
    /// </summary>
    public sealed class ElevationState
    {
        internal ElevationState(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
