/*
 * The required modifier forces all four values in initializers, and validation also rejects blanks
 * and malformed emails.
 */
using System.ComponentModel.DataAnnotations;

namespace BeltaBex.Requests;

public class RegisterUserRequest
{
    [Required] [EmailAddress] public required string Email { get; set; }
    [Required] public required string UserName { get; set; }
    [Required] public required string Password { get; set; }
    [Required] public required string ConfirmPassword { get; set; }
}
