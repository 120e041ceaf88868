/*
 * At startup, points the Work main button's tab window at CustomWorkTab, so opening the Work tab
 * shows the mod's window instead of the standard one.
 */
using RimWorld;
using Verse;

namespace WorkProfiles
{
    [StaticConstructorOnStartup]
    public static class WorkProfilesInitializer
    {
        static WorkProfilesInitializer()
        {
            var workButton = DefDatabase<MainButtonDef>.GetNamed("Work", errorOnFail: true);
            if (workButton != null)
            {
                workButton.tabWindowClass = typeof(CustomWorkTab);
            }
        }
    }
}
