/*
 * Runs after a load and cleans the saver's per-colonist record of last profiles. It returns early
 * when there are no profiles or no current profile. Otherwise it drops entries that are null or
 * point to a profile no longer in the list. It then gives each free colonist still without an
 * entry the current profile and applies that profile to them. All changes land in the saver's own
 * dictionary, which GetPawnLastProfile returns.
 */
using Verse;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WorkProfiles
{
    public static class CompatibilityFixes
    {
        public static void PostLoadSync(WorkProfileSaver saver)
        {
						// Проверяем, что профили существуют и текущий профиль установлен
						if (saver.Profiles == null || saver.Profiles.Count == 0 || saver.CurrentProfile == null)
							return;

						// Получаем pawnLastProfile
						var pawnLastProfile = saver.GetPawnLastProfile();

						// Собираем ключи для удаления
						var keysToRemove = new List<string>();
							foreach (var kvp in pawnLastProfile)
						{
							// Keys are collected first and removed afterwards, because a
							// dictionary cannot be changed while it is being enumerated.
							if (kvp.Value == null || !saver.Profiles.Contains(kvp.Value))
								keysToRemove.Add(kvp.Key);
						}
							// Удаляем найденные ключи
							foreach (var key in keysToRemove)
							pawnLastProfile.Remove(key);

						// Применяем текущий профиль для отсутствующих записей
						foreach (var pawn in saver.map.mapPawns.FreeColonists)
						{
							string pawnId = pawn.ThingID;
							if (!pawnLastProfile.ContainsKey(pawnId))
							{
								pawnLastProfile[pawnId] = saver.CurrentProfile;
								saver.CurrentProfile.ApplyToPawn(pawn);
							}
						}
					}
				}
			}
