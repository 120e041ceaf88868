/*
 * Extends the game's work tab with a row of profile controls along the bottom of the window. The
 * row holds save, delete, reset and rename icons, one button per profile, and a plus icon for a
 * new profile. Each control calls into the map's WorkProfileManager, which the tab looks up on
 * every access and adds to the map in its constructor when it is missing. Renaming runs in a
 * dialog that edits the profile object directly. Creating opens Dialog_CreateProfile with a
 * callback to AddNewProfile.
 */
using Verse;
using RimWorld;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace WorkProfiles
{
    [StaticConstructorOnStartup]
    public class CustomWorkTab : MainTabWindow_Work
    {
        /// <summary>
        /// Textures are loaded once at startup; with error reporting turned off, a missing texture
        /// yields null.
        /// </summary>
        private static readonly Texture2D SaveIcon = LoadTexture("Icons/save");
        private static readonly Texture2D DeleteIcon = LoadTexture("Icons/delet");
        private static readonly Texture2D ResetIcon = LoadTexture("Icons/reset");
        private static readonly Texture2D EditIcon = LoadTexture("Icons/editing");
        private static readonly Texture2D PlusIcon = LoadTexture("Icons/Plus"); 
        private const int MaxProfiles = 10;

        // Функция для safe-загрузки текстуры
        private static Texture2D LoadTexture(string path)
        {
            return ContentFinder<Texture2D>.Get(path, false);
        }

        // Получаем менеджер профилей
        private WorkProfileManager ProfileManager
        {
            // Looked up afresh on every access, so it is null without a current map and follows
            // map changes.
            get => Find.CurrentMap?.GetComponent<WorkProfileManager>();
        }

        // Конструктор
        public CustomWorkTab()
        {
            // Adds the component to the current map if it has none; the manager's constructor
            // makes sure a default profile exists.
            if (ProfileManager == null && Find.CurrentMap != null)
            {
                Find.CurrentMap.components.Add(new WorkProfileManager(Find.CurrentMap));
            }
        }

        // Отрисовка окна
        public override void DoWindowContents(Rect inRect)
        {
            base.DoWindowContents(inRect); // Оригинальная вкладка Работа
            if (ProfileManager == null) return;

            float iconSize = 24f;
            float largeIconSize = iconSize * 4f / 3f; // 32px 
            float plusIconSize = 20f; // Размер иконки плюса
            float spacing = 5f;
            float buttonWidth = 80f;

            // Controls are laid out left to right starting 10 pixels in, on a row whose top sits
            // 34 pixels above the bottom edge (24-pixel icon plus 10). x advances by each
            // control's width plus 5.
            float x = inRect.xMin + 10f;
            float y = inRect.yMax - iconSize - 10f;

            // Кнопка Сохранить
            Rect saveRect = new Rect(x, y, iconSize, iconSize);
            if (DoIconButton(saveRect, SaveIcon))
            {
                ProfileManager.SaveCurrentProfile();
                Messages.Message("ProfileSaved".Translate(ProfileManager.CurrentProfile.Name), MessageTypeDefOf.PositiveEvent);
            }
            TooltipHandler.TipRegion(saveRect, "SaveProfileTooltip".Translate());
            x += iconSize + spacing;

            // Кнопка Удалить (работает только для активного профиля)
            Rect deleteRect = new Rect(x, y, iconSize, iconSize);
            if (DoIconButton(deleteRect, DeleteIcon))
            {
                // Repeats the guard in DeleteCurrentProfile, so the message appears only when a
                // deletion happens; it names the profile that became current.
                if (ProfileManager.CurrentProfile != ProfileManager.Profiles[0] && ProfileManager.Profiles.Count > 1)
                {
                    ProfileManager.DeleteCurrentProfile();
                    Messages.Message("ProfileDeleted".Translate(ProfileManager.CurrentProfile.Name), MessageTypeDefOf.NeutralEvent);
                }
            }
            TooltipHandler.TipRegion(deleteRect, "DeleteProfileTooltip".Translate());
            x += iconSize + spacing;

            // Кнопка Сбросить
            Rect resetRect = new Rect(x, y, iconSize, iconSize);
            if (DoIconButton(resetRect, ResetIcon))
            {
                // Reset empties the current profile and applies it, which sets every colonist's
                // priorities to 0 because no entries remain.
                ProfileManager.CurrentProfile.PawnPriorities.Clear();
                ProfileManager.CurrentProfile.ApplyToPawns();
                Messages.Message("ProfileCleared".Translate(ProfileManager.CurrentProfile.Name), MessageTypeDefOf.NeutralEvent);
            }
            TooltipHandler.TipRegion(resetRect, "ClearProfileTooltip".Translate());
            x += iconSize + spacing;

            // Кнопка Переименовать 
            Rect editRect = new Rect(x, y - (largeIconSize - iconSize) / 2f, largeIconSize, largeIconSize);
            // The rename icon is 32 pixels and is raised by (32 - 24) / 2 = 4 pixels, so it stays
            // centred on the 24-pixel row.
            if (DoIconButton(editRect, EditIcon))
            {
                Find.WindowStack.Add(new Dialog_RenameProfile(ProfileManager.CurrentProfile, ProfileManager.Profiles));
            }
            TooltipHandler.TipRegion(editRect, "RenameProfileTooltip".Translate());
            x += largeIconSize + spacing;

            // Кнопки переключения профилей
            for (int i = 0; i < ProfileManager.Profiles.Count; i++)
            {
                // A profile button is drawn only if its right edge stays at least 25 pixels (plus
                // icon 20 plus spacing 5) left of the window's edge. Later profiles get no button
                // in a narrow window.
                if (x + buttonWidth > inRect.xMax - (plusIconSize + spacing)) // Оставляем место для Plus
                {
                    break;
                }

                Rect profileButtonRect = new Rect(x, y, buttonWidth, iconSize);
                // Clicking the active profile's button does nothing. The active profile is marked
                // by a translucent box drawn 2 pixels larger on each side.
                bool isActive = ProfileManager.Profiles[i] == ProfileManager.CurrentProfile;
                if (Widgets.ButtonText(profileButtonRect, ProfileManager.Profiles[i].Name, true, false, Color.white, true))
                {
                    if (!isActive)
                    {
                        ProfileManager.SwitchToProfile(ProfileManager.Profiles[i]);
                        Messages.Message("ProfileSwitched".Translate(ProfileManager.CurrentProfile.Name), MessageTypeDefOf.NeutralEvent);
                    }
                }
                if (isActive)
                {
                    GUI.color = new Color(1f, 1f, 1f, 0.25f);
                    Widgets.DrawBoxSolid(profileButtonRect.ExpandedBy(2f), GUI.color);
                    GUI.color = Color.white;
                }
                x += buttonWidth + spacing;
            }

            // Кнопка плюса
            Rect plusRect = new Rect(x, y + (iconSize - plusIconSize) / 2f, plusIconSize, plusIconSize);
            if (DoIconButton(plusRect, PlusIcon))
            {
                // With MaxProfiles (10) or more profiles, a rejection message is shown instead of
                // the creation dialog.
                if (ProfileManager.Profiles.Count >= MaxProfiles)
                {
                    Messages.Message("MaxProfilesReached".Translate(), MessageTypeDefOf.RejectInput);
                }
                else
                {
                    // The callback passes the created profile to AddNewProfile, which makes it
                    // current, and then reports its name.
                    Find.WindowStack.Add(new Dialog_CreateProfile(ProfileManager.Profiles, (profile) =>
                    {
                        ProfileManager.AddNewProfile(profile);
                        Messages.Message("ProfileCreated".Translate(profile.Name), MessageTypeDefOf.NeutralEvent);
                    }));
                }
            }
            TooltipHandler.TipRegion(plusRect, "CreateProfileTooltip".Translate());
        }

        // Кнопка с иконкой
        private bool DoIconButton(Rect rect, Texture2D icon)
        {
            bool clicked = false;
            Color originalColor = GUI.color;
            // The hover tint is set before drawing and the previous GUI colour is restored
            // afterwards, so later widgets are not tinted.
            if (Mouse.IsOver(rect))
            {
                GUI.color = GenUI.MouseoverColor;
            }
            // A null texture draws nothing and counts as no click.
            if (icon != null && Widgets.ButtonImage(rect, icon))
            {
                clicked = true;
            }
            GUI.color = originalColor;
            return clicked;
        }
    }

    // Диалог для переименования профиля
    public class Dialog_RenameProfile : Window
    {
        private string profileName;
        private readonly WorkProfile profileToRename;
        private readonly List<WorkProfile> existingProfiles;
        private const int MaxNameLength = 9; // Ограничение на 9 символов

        public override Vector2 InitialSize => new Vector2(300f, 180f);

        public Dialog_RenameProfile(WorkProfile profile, List<WorkProfile> profiles)
        {
            profileToRename = profile;
            existingProfiles = profiles;
            // The field starts with the current name; the profile changes only when Save passes
            // validation.
            this.profileName = profile.Name;
            doCloseX = true;
            closeOnClickedOutside = true;
        }

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(new Rect(0f, 0f, inRect.width, 30f), "EnterProfileName".Translate());
            profileName = Widgets.TextField(new Rect(0f, 35f, inRect.width, 30f), profileName, MaxNameLength);
            Text.Font = GameFont.Tiny;
            Widgets.Label(new Rect(0f, 65f, inRect.width, 20f), "MaxNameLengthLabel".Translate());
            Text.Font = GameFont.Small;

            if (Widgets.ButtonText(new Rect(0f, 105f, inRect.width / 2f - 5f, 35f), "SaveButton".Translate()))
            {
                if (string.IsNullOrWhiteSpace(profileName))
                {
                    Messages.Message("ProfileNameCannotBeEmpty".Translate(), MessageTypeDefOf.RejectInput, false);
                }
                else
                {
                    // Saving trims the text and cuts it to nine characters; for example, "  Farm "
                    // becomes "Farm".
                    string newName = profileName.Trim();
                    if (newName.Length > MaxNameLength)
                    {
                        newName = newName.Substring(0, MaxNameLength);
                    }
                    // The name must differ from every other profile's name under an exact
                    // comparison, so a profile may keep its own name.
                    if (existingProfiles.Any(p => p != profileToRename && p.Name == newName))
                    {
                        Messages.Message("ProfileNameExists".Translate(), MessageTypeDefOf.RejectInput, false);
                    }
                    else
                    {
                        // The shared profile object is renamed in place, so the profile buttons
                        // show the new name on the next draw.
                        profileToRename.Name = newName;
                        Messages.Message("ProfileRenamed".Translate(newName), MessageTypeDefOf.NeutralEvent);
                        Close();
                    }
                }
            }

            if (Widgets.ButtonText(new Rect(inRect.width / 2f + 5f, 105f, inRect.width / 2f - 5f, 35f), "CancelButton".Translate()))
            {
                Close();
            }
        }
    }
}
