/*
 * Names the screens of the organisation stage: MO description, MO selection and MO guide list.
 */
namespace CombinedApp.Helpers;

public enum OrganisationScreens
{
    MoDescriptionPage,
    SelectMoPage,
    MoGuideListPage
}
