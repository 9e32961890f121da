/*
 * Small helpers for the plug-in: a list add that skips items already present by Equals, a time
 * stamp for file names, a square IMGUI icon drawn in layout, and a test of the mouse position
 * against a rect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SuperFilter
{
    public static class Extensions
    {
        public static void AddUnique<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        // File names are split on '.', so the stamp holds none.
        public static string GetStringTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        }

        public static void DrawIcon(int size, Texture texture)
        {
            GUI.DrawTexture(GUILayoutUtility.GetRect(size, size), texture);
        }

        public static bool IsMouseOverRect(this Rect rect)
        {
            return rect.Contains(Event.current.mousePosition);
        }
    }
}
