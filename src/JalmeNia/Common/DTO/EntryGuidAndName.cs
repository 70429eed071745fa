/*
 * Pairs a display name with a Guid string, and bases equality and hashing on the Guid alone, so
 * entries with different names but equal Guids match.
 */
using System;

namespace JalmeNia.Common.DTO
{
    public class EntryGuidAndName : IEquatable<EntryGuidAndName>
    {
        public string Guid { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name + " - " + Guid;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as EntryGuidAndName);
        }

        public bool Equals(EntryGuidAndName? other)
        {
            // Name is ignored, and string == compares ordinally, so Guids differing only in letter
            // case count as different.
            return Guid == other?.Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }

}
