/*
 * Registers the add-on with the game's mod loader and does nothing else.
 */
using Verse;
using UnityEngine;

namespace WorkProfiles
{
    public class WorkProfilesMod : Verse.Mod
    {
        public WorkProfilesMod(ModContentPack content) : base(content)
        {
        }
    }
}
