/*
 * Validation rejects null, empty or whitespace-only user names and passwords.
 */
using System.ComponentModel.DataAnnotations;

namespace BeltaBex.Requests;

public class LoginUserRequest
{
    [Required] public string UserName { get; set; }
    [Required] public string Password { get; set; }
}
