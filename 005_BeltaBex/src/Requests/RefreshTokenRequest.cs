/*
 * Carries one refresh token; validation rejects null or blank values.
 */
using System.ComponentModel.DataAnnotations;

namespace BeltaBex.Requests;

public class RefreshTokenRequest
{
    [Required] public string RefreshToken { get; set; }
}
