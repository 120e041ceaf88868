/*
 * Stand-in for the game's windows and widgets (Verse). Nothing is drawn on a screen: the host
 * queues a click or typed text, and the widget it is meant for answers it. While DrawLog is set,
 * each widget writes a line saying what it would draw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Verse
{
    public abstract class Window
    {
        public bool doCloseX;
        public bool closeOnClickedOutside;

        protected Window()
        {
        }

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public abstract void DoWindowContents(Rect inRect);

        public void Close(bool doCloseSound = true) => Find.WindowStack.Windows.Remove(this);
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window) => Windows.Add(window);
    }

    public enum GameFont
    {
        Tiny,
        Small
    }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
    }

    public static class Widgets
    {
        /// <summary>The icon's texture name or the button's label that the host clicked.</summary>
        public static string QueuedClick;
        /// <summary>The text that the next text field receives.</summary>
        public static string QueuedText;
        public static TextWriter DrawLog;

        private static void Draw(string what) => DrawLog?.WriteLine(what);

        private static bool Clicked(string target)
        {
            if (QueuedClick != target) return false;
            QueuedClick = null;
            return true;
        }

        public static void Label(Rect rect, string label) => Draw("label: " + label);

        public static string TextField(Rect rect, string text, int maxLength)
        {
            if (QueuedText != null)
            {
                text = QueuedText.Length > maxLength ? QueuedText.Substring(0, maxLength) : QueuedText;
                QueuedText = null;
            }
            Draw("field: " + text);
            return text;
        }

        public static bool ButtonText(Rect rect, string label) => ButtonText(rect, label, true, true, Color.white, true);

        public static bool ButtonText(Rect rect, string label, bool drawBackground, bool doMouseoverSound, Color textColor, bool active)
        {
            Draw("button: " + label);
            return Clicked(label);
        }

        public static bool ButtonImage(Rect rect, Texture2D tex)
        {
            Draw("icon: " + tex.name);
            return Clicked(tex.name);
        }

        public static void DrawBoxSolid(Rect rect, Color color) => Draw("box: " + rect);
    }

    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string text) => Widgets.DrawLog?.WriteLine("tooltip: " + text);
    }

    public static class Mouse
    {
        /// <summary>There is no pointer, so nothing is hovered.</summary>
        public static bool IsOver(Rect rect) => false;
    }

    public static class GenUI
    {
        public static readonly Color MouseoverColor = new Color(0.8f, 0.8f, 0.8f, 1f);

        public static Rect ExpandedBy(this Rect rect, float margin) =>
            new Rect(rect.x - margin, rect.y - margin, rect.width + 2f * margin, rect.height + 2f * margin);
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef type, bool historical = true) =>
            Console.WriteLine(type.defName + ": " + text);

        public static void Message(string text, Pawn lookTarget, MessageTypeDef type, bool historical = true) =>
            Message(text, type, historical);
    }
}
