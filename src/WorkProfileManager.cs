/*
 * Adds the profile operations the work tab calls: saving, switching, deleting and adding profiles.
 * Switching and adding first store the colonists' live priorities into the outgoing profile with
 * UpdateFromPawns; deleting does not. Each operation that changes the current profile then applies
 * it with ApplyToPawns.
 */
using Verse;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WorkProfiles
{
    // Класс для управления профилями
    public class WorkProfileManager : WorkProfileSaver
    {
        // Конструктор
        public WorkProfileManager(Map map) : base(map)
        {
            // After this call CurrentProfile is never null. Either a new default profile is added
            // and made current, or one named DefaultProfile already exists and the first non-null
            // profile is picked.
            EnsureDefaultProfile();
        }

        // Убедимся, что профиль по умолчанию существует
        private void EnsureDefaultProfile()
        {
            if (Profiles == null) Profiles = new List<WorkProfile>();

            // Проверяем наличие профилей
            if (Profiles.Count == 0 || !Profiles.Any(p => p != null && p.Name == "DefaultProfile".Translate()))
            {
                // Создаем профиль с именем DefaultProfile
                var defaultProfile = new WorkProfile("DefaultProfile".Translate());
                Profiles.Add(defaultProfile);
                CurrentProfile = defaultProfile;
            }

            // Проверяем, установлен ли текущий профиль
            if (CurrentProfile == null && Profiles.Count > 0)
            {
                CurrentProfile = Profiles.FirstOrDefault(p => p != null) ?? Profiles[0];
            }
        }

        // Сохранение текущего профиля
        public void SaveCurrentProfile()
        {
            if (CurrentProfile != null)
            {
                CurrentProfile.UpdateFromPawns();
            }
        }

        // Удаление текущего профиля
        public void DeleteCurrentProfile()
        {
            // The first profile in the list cannot be deleted, and neither can the only remaining
            // one. After removal, the first non-null profile becomes current and its stored
            // priorities are applied.
            if (CurrentProfile != null && Profiles.Count > 1 && CurrentProfile != Profiles[0])
            {
                Profiles.Remove(CurrentProfile);
                CurrentProfile = Profiles.FirstOrDefault(p => p != null) ?? Profiles[0];
                CurrentProfile.ApplyToPawns();
            }
        }

        // Переключение на другой профиль
        public void SwitchToProfile(WorkProfile newProfile)
        {
            if (newProfile != null && newProfile != CurrentProfile)
            {
                // Live priorities go into the outgoing profile before the switch, so work tab
                // edits made since the last save are kept.
                CurrentProfile?.UpdateFromPawns();
                CurrentProfile = newProfile;
                CurrentProfile.ApplyToPawns();
            }
        }

        // Создание нового профиля
        public void AddNewProfile(WorkProfile profile)
        {
            // Adding the same instance twice does nothing. The new profile is seeded from the
            // colonists' current priorities, so applying it right away leaves their settings as
            // they were.
            if (profile == null || Profiles.Contains(profile)) return;

            // Сохраняем текущий профиль перед созданием нового
            CurrentProfile?.UpdateFromPawns();

            // Обновляем настройки для нового профиля перед его добавлением
            profile.UpdateFromPawns();

            // Добавляем новый профиль
            Profiles.Add(profile);
            CurrentProfile = profile;

            // Переходим на новый профиль
            CurrentProfile.ApplyToPawns();
        }
    }
}
