/*
 * Holds the user name and password entered at login; data annotations require both and reject
 * passwords shorter than six characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Identity.PWA.Model
{
    public class LoginModel
    {
        [Display(Name = "نام کاربری:*:")]
        [Required(ErrorMessage = "نام کاربری را وارد نمایید")]
        public string UserName { get; set; }
        [Display(Name = "رمز عبور*:")]
        [MinLength(6, ErrorMessage = "رمز عبور باید حداقل 6 کاراکتر باشد.")]
        [Required(ErrorMessage = "رمز عبور را وارد نمایید")]
        public string Password { get; set; }
    }
}
