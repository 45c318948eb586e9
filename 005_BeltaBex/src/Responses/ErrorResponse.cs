/*
 * Two error shapes that each carry a list of messages. The attribute renames the first shape's
 * property to "errorMessages" only for System.Text.Json. The second shape's parameterless and
 * single-string constructors chain into the list constructor, giving an empty list or a one-item
 * list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BeltaBex.Responses;

public class ErrorResponse
{
    [JsonPropertyName("errorMessages")] public IEnumerable<string> ErrorMessages { get; set; }
}

public class ErrorResponse2
{
    public IEnumerable<string> ErrorMessages { get; set; }

    public ErrorResponse2() : this(new List<string>())
    {
    }

    public ErrorResponse2(string errorMessage) : this(new List<string> { errorMessage })
    {
    }

    public ErrorResponse2(IEnumerable<string> errorMessages)
    {
        ErrorMessages = errorMessages;
    }
}
