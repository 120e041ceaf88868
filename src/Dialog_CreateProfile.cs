/*
 * Shows a small window that collects a profile name, checks it when Create is pressed, and passes
 * a new WorkProfile to the caller's callback before closing. The caller supplies both the list
 * used for the duplicate check and the callback, and the dialog only reads that list.
 * DoWindowContents runs every GUI frame, so profileName keeps the typed text between frames and
 * the text field is redrawn from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;

namespace WorkProfiles
{
    public class Dialog_CreateProfile : Window
    {
        private string profileName = "";
        private readonly List<WorkProfile> existingProfiles;
        private readonly Action<WorkProfile> onCreate;

        public override Vector2 InitialSize => new Vector2(300f, 180f);

        private const int MaxNameLength = 9;

        public Dialog_CreateProfile(List<WorkProfile> profiles, Action<WorkProfile> onCreate)
        {
            existingProfiles = profiles;
            this.onCreate = onCreate;
            doCloseX = true;
            closeOnClickedOutside = true;
        }

        public override void DoWindowContents(Rect inRect)
        {
            // Label for the input field
            Widgets.Label(new Rect(0f, 0f, inRect.width, 30f), "EnterProfileName".Translate());
            profileName = Widgets.TextField(new Rect(0f, 35f, inRect.width, 30f), profileName, MaxNameLength);

            // Display max name length
            Text.Font = GameFont.Tiny;
            Widgets.Label(new Rect(0f, 65f, inRect.width, 20f), "MaxNameLengthLabel".Translate());
            Text.Font = GameFont.Small;

            // Create Button
            if (Widgets.ButtonText(new Rect(0f, 105f, inRect.width / 2 - 5f, 35f), "CreateButton".Translate()))
            {
                // Whitespace-only input is rejected before trimming, so the trimmed name below can
                // never be empty. The early return leaves the dialog open for another try.
                if (string.IsNullOrWhiteSpace(profileName))
                {
                    Messages.Message("ProfileNameCannotBeEmpty".Translate(), MessageTypeDefOf.RejectInput, false);
                    return;
                }

                // Trim the input to MaxNameLength. 
                // Although the TextField limits input, this ensures consistency in case of programmatic changes.
                string newName = profileName.Trim();
                if (newName.Length > MaxNameLength)
                {
                    newName = newName.Substring(0, MaxNameLength);
                }

                // The check is exact and case-sensitive on the trimmed name. An existing "Mine"
                // blocks " Mine " but not "mine".
                if (existingProfiles.Any(p => p.Name == newName))
                {
                    Messages.Message("ProfileNameExists".Translate(), MessageTypeDefOf.RejectInput, false);
                    return;
                }

                var newProfile = new WorkProfile(newName);
                // The dialog never adds the profile to existingProfiles itself, so storing it is
                // left to the callback.
                onCreate(newProfile);
                Close(true);
            }

            // Cancel Button
            if (Widgets.ButtonText(new Rect(inRect.width / 2 + 5f, 105f, inRect.width / 2 - 5f, 35f), "CancelButton".Translate()))
            {
                Close(true);
            }
        }
    }
}
