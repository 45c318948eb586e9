namespace BeltaBex.Services.PoolData;

/// <summary>
/// One pool model of the pool data sheet; dimensions are in metres.
/// </summary>
public record PoolData(string Name, decimal? Length, decimal? Width, decimal? Depth);

/// <summary>
/// The pool models, read once from the downloaded pool data sheet.
/// </summary>
public interface IPoolDataService
{
    IReadOnlyList<PoolData>? PoolData { get; }
    Task InitializeAsync();
}
