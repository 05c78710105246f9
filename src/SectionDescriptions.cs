/*
 * Finds a description by section name in two parallel lists: the first matching index in Sections
 * picks the entry in Descriptions, and an unknown name gives an empty string.
 */
using System;
using System.Collections.Generic;

namespace WindowsApplication1
{
    /// <summary>
    /// Opisy sekcji i grup pokazywane w panelu "Description"
    /// </summary>
    public static class SectionDescriptions
    {
        public static List<string> Sections = new List<string>();
        public static List<string> Descriptions = new List<string>();

        public static string GetDescription(string Name)
        {
            int Index = Sections.IndexOf(Name);
            if (Index < 0)
                return "";
            return Descriptions[Index];
        }
    }
}
