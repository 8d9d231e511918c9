/*
 * Describes the fields of a user sign-up form and attaches a display label and a validation rule
 * to each field through data annotations. The class has no logic, so whatever data-annotations
 * validator checks an instance applies these rules.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Identity.PWA.Pages
{
    public class User
    {
        [Display(Name = "First Name*:")]
        [Required(ErrorMessage = "You must specify your first name.")]
        public string FirstName { get; set; }
        [Display(Name = "Middle Name:")]

        public string MiddleName { get; set; }

        [Display(Name = "Last Name*:")]
        [Required(ErrorMessage = "You must specify your last name.")]
        public string LastName { get; set; }


        [Display(Name = "Email*:")]
        [Required(ErrorMessage = "You must specify email.")]
        public string Email { get; set; }
        /// <summary>
        /// MinLength passes a null value, so a missing password is caught by Required instead. That
        /// attribute carries the same message, so both failures read the same.
        /// </summary>
        [Display(Name = "Password*:")]
        [MinLength(8, ErrorMessage = "Your password should be at least 8 characters.")]
        [Required(ErrorMessage = "Your password should be at least 8 characters.")]
        public string Password { get; set; }

        /// <summary>
        /// The date is nullable so that an unset date is null and Required can reject it; a plain
        /// DateTime always holds a value.
        /// </summary>
        [Display(Name = "Birth Date*:")]
        [Required(ErrorMessage = "You must specify birth date.")]
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// A bool Range from true to true accepts only true, so an unchecked box fails. Required
        /// could not do this, because false is a value.
        /// </summary>
        [Range(typeof(bool), "true", "true", ErrorMessage = "You must agree with the terms.")]
        [Display(Name = "Agree to Terms*:")]
        public bool AcceptTerms { get; set; }
        /// <summary>
        /// Required with no message falls back to the default text and also rejects empty or
        /// whitespace-only strings.
        /// </summary>
        [Required]

        public string Country { get; set; }
        [Required]

        public string City { get; set; }
        [Required]

        public string AddressLine { get; set; }

        /// <summary>
        /// MiddleName and this field carry no Required, so they may be left empty.
        /// </summary>
        public string AddressLine2 { get; set; }
    }
}
