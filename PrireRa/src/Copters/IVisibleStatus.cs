/*
 * What any tracked object shows: an identity, a position and an attitude.
 */
namespace PrireRa.Copters
{
    using PrireRa.Geography;

    public interface IVisibleStatus : ILocation, ILocation2D, IAttitude
    {
        string Id { get; }
        string Name { get; }
    }
}
