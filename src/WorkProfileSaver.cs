/*
 * Stores the profiles, the current profile and a per-colonist record of the last profile in the
 * map's save data, and keeps colonists' work settings in line with them during play. On load,
 * ExposeData rebuilds the record, repairs the current profile and applies each colonist's recorded
 * profile. Each map update then runs one-time setup steps and records the current profile for
 * every colonist. It also reapplies priorities to colonists who were absent on the previous
 * update.
 */
using Verse;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace WorkProfiles
{
    // Класс для сохранения и загрузки профилей
    public class WorkProfileSaver : MapComponent
    {
        /// <summary>
        /// Deep-saved, so each profile writes its own data; index 0 is the profile that the delete
        /// controls protect.
        /// </summary>
        public List<WorkProfile> Profiles;
        public WorkProfile CurrentProfile;
        /// <summary>
        /// Buffers used only while saving and loading pawnLastProfile, which is written as two
        /// parallel lists: keys by value, profiles by reference.
        /// </summary>
        private List<string> pawnLastProfileKeys;
        private List<WorkProfile> pawnLastProfileValues;
        /// <summary>
        /// Persisted guards. The first keeps the initial apply in MapComponentUpdate to a single
        /// run. The second is reset on each load, so the default-profile capture runs once after
        /// it.
        /// </summary>
        private bool hasAppliedInitialProfile = false;
        private bool hasUpdatedDefaultProfile = false;

        // Отслеживаем текущих пешек
        private HashSet<string> previousPawnIds = new HashSet<string>();
        /// <summary>
        /// Maps a ThingID to the last recorded profile; handed out by GetPawnLastProfile and edited
        /// in place by CompatibilityFixes.
        /// </summary>
        private Dictionary<string, WorkProfile> pawnLastProfile = new Dictionary<string, WorkProfile>();

        public WorkProfileSaver(Map map) : base(map)
        {
            Profiles = new List<WorkProfile>();
            pawnLastProfileKeys = new List<string>();
            pawnLastProfileValues = new List<WorkProfile>();
        }

        // Загрузка и сохранение данных
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Collections.Look(ref Profiles, "profiles", LookMode.Deep);
            Scribe_References.Look(ref CurrentProfile, "currentProfile", false);
            Scribe_Values.Look(ref hasAppliedInitialProfile, "hasAppliedInitialProfile", false);
            Scribe_Values.Look(ref hasUpdatedDefaultProfile, "hasUpdatedDefaultProfile", false);

            // Сохраняем pawnLastProfile в виде списков
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                pawnLastProfileKeys = pawnLastProfile.Keys.ToList();
                pawnLastProfileValues = pawnLastProfile.Values.ToList();
            }
            Scribe_Collections.Look(ref pawnLastProfileKeys, "pawnLastProfileKeys", LookMode.Value);
            Scribe_Collections.Look(ref pawnLastProfileValues, "pawnLastProfileValues", LookMode.Reference);

        
        if (Scribe.mode == LoadSaveMode.PostLoadInit)
        {
            // Инициализируем списки
            if (Profiles == null) Profiles = new List<WorkProfile>();
            // A profile that failed to load leaves a null entry, which is dropped here.
            Profiles.RemoveAll(p => p == null);
            if (pawnLastProfile == null) pawnLastProfile = new Dictionary<string, WorkProfile>();
            if (pawnLastProfileKeys == null) pawnLastProfileKeys = new List<string>();
            if (pawnLastProfileValues == null) pawnLastProfileValues = new List<WorkProfile>();

            // Восстанавливаем pawnLastProfile
            pawnLastProfile.Clear();
            // The record is rebuilt only when both lists are non-empty and equal in length,
            // skipping empty keys and unresolved profiles. Otherwise it stays empty and the
            // current profile is assigned to every colonist below.
            if (pawnLastProfileKeys.Count > 0 && pawnLastProfileKeys.Count == pawnLastProfileValues.Count)
            {
                for (int i = 0; i < pawnLastProfileKeys.Count; i++)
                {
                    if (!string.IsNullOrEmpty(pawnLastProfileKeys[i]) && pawnLastProfileValues[i] != null)
                    {
                        pawnLastProfile[pawnLastProfileKeys[i]] = pawnLastProfileValues[i];
                    }
                }
            }

            // Убеждаемся, что профили существуют
            if (Profiles.Count == 0)
            {
                var defaultProfile = new WorkProfile("DefaultProfile".Translate());
                Profiles.Add(defaultProfile);
                CurrentProfile = defaultProfile;
            }
            else
            {
                // Profiles named with the OldDefaultProfile translation are renamed to the
                // DefaultProfile one, which the name lookups elsewhere rely on.
                foreach (var profile in Profiles)
                {
                    if (profile != null && profile.Name == "OldDefaultProfile".Translate())
                    {
                        profile.Name = "DefaultProfile".Translate();
                    }
                }
                // A current profile that did not resolve, or is not in the list, is replaced by
                // the first non-null profile.
                if (CurrentProfile == null || !Profiles.Contains(CurrentProfile))
                {
                    CurrentProfile = Profiles.FirstOrDefault(p => p != null) ?? Profiles[0];
                }
                else if (CurrentProfile.Name == "OldDefaultProfile".Translate())
                {
                    CurrentProfile.Name = "DefaultProfile".Translate();
                }
            }

            // Устанавливаем pawnLastProfile для всех FreeColonists
            if (pawnLastProfile.Count == 0 && map != null && CurrentProfile != null)
            {
                foreach (var pawn in map.mapPawns.FreeColonists)
                {
                    pawnLastProfile[pawn.ThingID] = CurrentProfile;
                }
            }

            // Инициализация previousPawnIds
            UpdatePreviousPawnIds();

            // Применяем последний профиль к каждой пешке
            if (CurrentProfile != null && map != null)
            {
                // Each colonist gets their recorded profile, or the current one when nothing is
                // recorded. If that profile holds no entry for them, ApplyToPawn sets all their
                // priorities to 0.
                foreach (var pawn in map.mapPawns.FreeColonists)
                {
                    string pawnId = pawn.ThingID;
                    if (!pawnLastProfile.ContainsKey(pawnId) || pawnLastProfile[pawnId] == null)
                    {
                        pawnLastProfile[pawnId] = CurrentProfile;
                    }
                    pawnLastProfile[pawnId].ApplyToPawn(pawn);
                }
            }
            // Priorities were just applied, so the initial apply is marked done and the
            // default-profile capture is re-armed for the first update.
            hasAppliedInitialProfile = true;
            hasUpdatedDefaultProfile = false;

            // Вызываем функцию совместимости
            CompatibilityFixes.PostLoadSync(this);
        }
		
	}

        // Обновление профилей
        public override void MapComponentUpdate()
        {
            base.MapComponentUpdate();

            // Выполняем обновление DefaultProfile только один раз, когда пешки загружены
            if (!hasUpdatedDefaultProfile && Find.CurrentMap == map && Find.TickManager.TicksGame > 0)
            {
                // Once game time has started, a DefaultProfile with no stored priorities is filled
                // from the colonists' live settings. The flag is set even when nothing was
                // captured.
                var defaultProfile = Profiles.FirstOrDefault(p => p.Name == "DefaultProfile".Translate());
                if (defaultProfile != null && defaultProfile.PawnPriorities.Count == 0)
                {
                    defaultProfile.UpdateFromPawns();
                }
                hasUpdatedDefaultProfile = true;
            }

            // Выполняем применение начального профиля только один раз
            if (!hasAppliedInitialProfile && CurrentProfile != null && Find.CurrentMap == map && Find.TickManager.TicksGame > 0)
            {
                CurrentProfile.ApplyToPawns();
                hasAppliedInitialProfile = true;
            }

            // Обновляем пешек только тогда, когда процесс продолжается
            if (CurrentProfile != null && Find.CurrentMap != null)
            {
                // Обновляем pawnLastProfile для новых активных пешек
                UpdatePawnLastProfile();

                // Применяем текущий профиль только к новым пешкам
                ApplyProfileToReturningPawns();

                // Обновляем previousPawnIds, чтобы исключить пропавших пешек
                UpdatePreviousPawnIds();
            }
        }

        // Обновление pawnLastProfile для новых активных пешек без изменения CurrentProfile
        private void UpdatePawnLastProfile()
        {
            // Every colonist with work settings is recorded on the current profile on each update,
            // so a save stores the profile that was current for each colonist present.
            foreach (var pawn in map.mapPawns.FreeColonists)
            {
                if (pawn.workSettings != null)
                {
                    string pawnId = pawn.ThingID;
                    if (!pawnLastProfile.ContainsKey(pawnId) || pawnLastProfile[pawnId] != CurrentProfile)
                    {
                        pawnLastProfile[pawnId] = CurrentProfile;
                    }
                }
            }
        }

        // Применение текущего профиля к новым пешкам
        private void ApplyProfileToReturningPawns()
        {
            // Nothing is applied during the first 100 ticks. Colonists arriving then still enter
            // the seen set, so they are never treated as new.
            if (Find.TickManager.TicksGame < 100) return;

            var defaultProfile = Profiles.FirstOrDefault(p => p.Name == "DefaultProfile".Translate());

            foreach (var pawn in map.mapPawns.FreeColonists)
            {
                if (pawn.workSettings == null) continue;
                string pawnId = pawn.ThingID;
                // previousPawnIds still holds the previous update's colonists here, because
                // MapComponentUpdate refreshes it only after this call. ExposeData fills it on
                // load, so colonists present at load do not count as returning.
                if (!previousPawnIds.Contains(pawnId))
                {
                    // Without an entry in the current profile, the colonist's default-profile
                    // entry (for example Cooking 1 and Hauling 3) is copied into a new dictionary
                    // and applied. With no entry in either profile, the colonist is left as is.
                    if (!CurrentProfile.PawnPriorities.ContainsKey(pawnId))
                    {
                        if (defaultProfile != null && defaultProfile.PawnPriorities.ContainsKey(pawnId))
                        {
                            CurrentProfile.PawnPriorities[pawnId] = new Dictionary<string, int>(defaultProfile.PawnPriorities[pawnId]);
                            CurrentProfile.ApplyToPawn(pawn);
                            Messages.Message("PawnReturnedWithDefaultProfile".Translate(pawn.LabelShort, CurrentProfile.Name), pawn, MessageTypeDefOf.NeutralEvent);
                        }
                    }
                    else
                    {
                        CurrentProfile.ApplyToPawn(pawn);
                    }
                }
            }
        }

        // Обновление previousPawnIds с фильтрацией колонистов
        private void UpdatePreviousPawnIds()
        {
            // Rebuilt on each call, so colonists who leave the map drop out and count as new when
            // they return.
            previousPawnIds.Clear();
            foreach (var pawn in map.mapPawns.FreeColonists)
            {
                if (pawn.workSettings != null)
                {
                    previousPawnIds.Add(pawn.ThingID);
                }
            }
        }

        // Установка текущего профиля
        public void SetCurrentProfile(string profileName)
        {
            // Needs an exact name match; an unknown name does nothing, and the outgoing profile's
            // live priorities are not stored first.
            if (string.IsNullOrEmpty(profileName)) return;
            var profile = Profiles.FirstOrDefault(p => p.Name == profileName);
            if (profile != null)
            {
                CurrentProfile = profile;
                CurrentProfile.ApplyToPawns();
            }
        }

        // Получение словаря последних профилей
        public Dictionary<string, WorkProfile> GetPawnLastProfile()
        {
            // Returns the live dictionary, so changes made by callers change this component's
            // state.
            return pawnLastProfile;
        }
    }
}
