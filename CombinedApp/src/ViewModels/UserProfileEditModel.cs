/*
 * Form model for editing the profile's name and its grade, practice area and profession ids.
 * DataAnnotations supply the labels, a prompt and a 15-character limit on the name. ToUserProfile
 * copies these four values onto the shared App.UserProfile and returns that same object, not a new
 * one.
 */
using System.ComponentModel.DataAnnotations;
using CombinedApp.DAL.Entities;

namespace CombinedApp.ViewModels
{
    public class UserProfileEditModel
    {

        [Display(Name = "Name", Prompt = "Please Enter Name")]
        [StringLength(15, ErrorMessage = "Name should not exceed 15 characters")]
        public string Name { get; set; }

        [Display(Name = "Grade")]
        public int? GradeId { get; set; }

        [Display(Name = "Practice Area")]
        public int? PracticeAreaId { get; set; }

        [Display(Name = "Profession")]
        public int? ProfessionId { get; set; }

        internal UserProfile ToUserProfile()
        {
            App.UserProfile.GradeId = GradeId;
            App.UserProfile.PracticeAreaId = PracticeAreaId;
            App.UserProfile.ProfessionId = ProfessionId;
            App.UserProfile.Name = Name;

            return App.UserProfile;
        }
    }
}
