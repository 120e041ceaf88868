/*
 * Stand-in for the game's RimWorld assembly: only the members that src/ calls.
 */
using UnityEngine;
using Verse;

namespace RimWorld
{
    /// <summary>
    /// The game's work tab. Its grid of priorities is not drawn here; the host's look command
    /// prints each colonist's priorities instead.
    /// </summary>
    public class MainTabWindow_Work : Window
    {
        public override Vector2 InitialSize => new Vector2(1200f, 640f);

        public override void DoWindowContents(Rect inRect)
        {
        }
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef PositiveEvent = new MessageTypeDef { defName = "PositiveEvent" };
        public static MessageTypeDef NeutralEvent = new MessageTypeDef { defName = "NeutralEvent" };
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }
}
