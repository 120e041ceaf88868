/*
 * Holds one named set of work priorities per colonist, keyed by ThingID and then by work type
 * defName, keeping only priorities above 0. UpdateFromPawns copies live settings from the current
 * map into the set. ApplyToPawn writes them back, setting unlisted work types to 0. ExposeData
 * saves the nested dictionary as parallel lists, and the unique load ID lets other saved data
 * refer to a profile by reference.
 */
using Verse;
using System.Collections.Generic;
using System.Linq;

namespace WorkProfiles
{
    // Класс для хранения одного профиля
    public class WorkProfile : IExposable, ILoadReferenceable
    {
        public string Name;
        /// <summary>
        /// Built from the name plus a random number, so renaming the profile leaves it unchanged.
        /// </summary>
        private string uniqueLoadID; // Уникальный идентификатор

        // Настройки работы для каждого колониста
        public Dictionary<string, Dictionary<string, int>> PawnPriorities = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Used when loading; ExposeData fills the fields and creates an ID if none was saved.
        /// </summary>
        public WorkProfile() { }

        public WorkProfile(string name)
        {
            Name = name;
            uniqueLoadID = "WorkProfile_" + name + "_" + Rand.Value.ToString("F6");
        }

        // Получение уникального ID
        public string GetUniqueLoadID()
        {
            return uniqueLoadID;
        }

        // Обновление профиля из настроек пешек
        public void UpdateFromPawns()
        {
            if (Find.CurrentMap == null) return;

            // Entries are overwritten per colonist on the current map but never removed. Absent
            // colonists therefore keep older entries, and a colonist with every priority at 0
            // keeps any earlier entry.
            foreach (var pawn in Find.CurrentMap.mapPawns.FreeColonistsAndPrisoners)
            {
                if (pawn.workSettings == null) continue;

                var priorities = new Dictionary<string, int>();
                foreach (var workType in DefDatabase<WorkTypeDef>.AllDefs)
                {
                    int priority = pawn.workSettings.GetPriority(workType);
                    // For example, priorities Cooking 1 and Hauling 0 store only Cooking 1.
                    if (priority > 0) // Сохраняем только ненулевые приоритеты
                    {
                        priorities[workType.defName] = priority;
                    }
                }
                if (priorities.Count > 0) // Сохраняем только непустые записи
                {
                    PawnPriorities[pawn.ThingID] = priorities;
                }
            }
        }

        // Применение профиля к пешкам
        public void ApplyToPawns()
        {
            if (Find.CurrentMap == null) return;

            // Colonists without work settings are skipped here, since ApplyToPawn reads them
            // directly.
            foreach (var pawn in Find.CurrentMap.mapPawns.FreeColonists)
            {
                if (pawn.workSettings == null) continue;
                ApplyToPawn(pawn);
            }
        }

        // Применение профиля к одной пешке
        public void ApplyToPawn(Pawn pawn)
        {
            string pawnId = pawn.ThingID;
            // Each listed work type gets its stored value, and every other work type above 0 is
            // set to 0. A stored Cooking 1 on a colonist who also had Hauling 3 leaves Cooking 1
            // and Hauling 0.
            if (PawnPriorities.ContainsKey(pawnId))
            {
                foreach (var workType in DefDatabase<WorkTypeDef>.AllDefs)
                {
                    int currentPriority = pawn.workSettings.GetPriority(workType);
                    if (PawnPriorities[pawnId].ContainsKey(workType.defName))
                    {
                        pawn.workSettings.SetPriority(workType, PawnPriorities[pawnId][workType.defName]);
                    }
                    else if (currentPriority > 0)
                    {
                        // Сбрасываем в 0, если приоритет не указан в профиле, но был ранее
                        pawn.workSettings.SetPriority(workType, 0);
                    }
                }
            }
            else
            {
                // Если профиля для пешки нет, сбрасываем все приоритеты в 0
                foreach (var workType in DefDatabase<WorkTypeDef>.AllDefs)
                {
                    int currentPriority = pawn.workSettings.GetPriority(workType);
                    if (currentPriority > 0)
                    {
                        pawn.workSettings.SetPriority(workType, 0);
                    }
                }
            }
        }

        // Загрузка и сохранение данных
        public void ExposeData()
        {
            // A missing name loads as the translated DefaultProfile name.
            Scribe_Values.Look(ref Name, "name", "DefaultProfile".Translate());
            Scribe_Values.Look(ref uniqueLoadID, "uniqueLoadID", null);

            // Сохраняем PawnPriorities
            List<string> pawnKeys = null;
            // Stored as parallel lists: the colonist IDs, then for each colonist a list of work
            // type names and a list of priorities in matching order, each under its own numbered
            // label, since a list of lists cannot be saved as values.
            List<List<string>> workKeys = null;
            List<List<int>> workValues = null;

            // The lists are read only in the LoadingVars pass; other passes leave PawnPriorities
            // untouched.
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                pawnKeys = PawnPriorities.Keys.ToList();
                workKeys = new List<List<string>>();
                workValues = new List<List<int>>();
                foreach (var dict in PawnPriorities.Values)
                {
                    workKeys.Add(dict.Keys.ToList());
                    workValues.Add(dict.Values.ToList());
                }
                Scribe_Collections.Look(ref pawnKeys, "pawnKeys", LookMode.Value);
                for (int i = 0; i < pawnKeys.Count; i++)
                {
                    var keys = workKeys[i];
                    var values = workValues[i];
                    Scribe_Collections.Look(ref keys, "workKeys" + i, LookMode.Value);
                    Scribe_Collections.Look(ref values, "workValues" + i, LookMode.Value);
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                Scribe_Collections.Look(ref pawnKeys, "pawnKeys", LookMode.Value);
                workKeys = new List<List<string>>();
                workValues = new List<List<int>>();
                for (int i = 0; pawnKeys != null && i < pawnKeys.Count; i++)
                {
                    List<string> keys = null;
                    List<int> values = null;
                    Scribe_Collections.Look(ref keys, "workKeys" + i, LookMode.Value);
                    Scribe_Collections.Look(ref values, "workValues" + i, LookMode.Value);
                    workKeys.Add(keys);
                    workValues.Add(values);
                }

                // Entries pair up by index. A colonist whose lists are missing is skipped, uneven
                // inner lists are cut to the shorter one, and a repeated work type keeps its last
                // value.
                PawnPriorities.Clear();
                if (pawnKeys != null && workKeys != null && workValues != null)
                {
                    for (int i = 0; i < pawnKeys.Count; i++)
                    {
                        // Проверяем валидность индексов и данных
                        if (i < workKeys.Count && i < workValues.Count && workKeys[i] != null && workValues[i] != null)
                        {
                            var dict = new Dictionary<string, int>();
                            for (int j = 0; j < workKeys[i].Count && j < workValues[i].Count; j++)
                            {
                                dict[workKeys[i][j]] = workValues[i][j];
                            }
                            if (dict.Count > 0) // Сохраняем только непустые профили
                            {
                                PawnPriorities[pawnKeys[i]] = dict;
                            }
                        }
                    }
                }
            }

            // Проверяем PawnPriorities и ID
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (PawnPriorities == null)
                {
                    PawnPriorities = new Dictionary<string, Dictionary<string, int>>();
                }
                else
                {
                    // Keys are collected before removal, because a dictionary cannot change while
                    // it is being enumerated.
                    var keysToRemove = PawnPriorities.Where(kvp => kvp.Value == null || kvp.Value.Count == 0).Select(kvp => kvp.Key).ToList();
                    foreach (var key in keysToRemove)
                    {
                        PawnPriorities.Remove(key);
                    }
                }
                // A missing ID is created in the named constructor's form, so later saves can
                // refer to the profile.
                if (string.IsNullOrEmpty(uniqueLoadID))
                {
                    uniqueLoadID = "WorkProfile_" + Name + "_" + Rand.Value.ToString("F6");
                }
            }
        }
    }
}
