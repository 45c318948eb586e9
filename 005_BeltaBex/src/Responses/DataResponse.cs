/*
 * Wraps a single string payload in its Value property.
 */
namespace BeltaBex.Responses;

public class DataResponse
{
    public string Value { get; set; }
}
