using System;
using System.Collections.Generic;
using RangeSets;

namespace ScriptCatalog
{
    /// <summary>
    /// The columns of one sheet: each names memory ranges (slots) of the ECU and is shown, chosen and bound
    /// to a file when a sequence is built.
    /// </summary>
    internal class ScriptRegistry
    {
        internal struct EventSlot
        {
            /// <summary>Position of the slot's data in the file.</summary>
            public uint Mask;
            /// <summary>ECU address of the slot.</summary>
            public uint Offset;
            public uint Count;
            public bool IsActive;
        }

        internal struct ScriptEntry
        {
            public string Name;
            public string Source;
            public string Input;
            public string Output;
            /// <summary>The column is shown in the check-list.</summary>
            public bool IsHidden;
            /// <summary>The column is chosen.</summary>
            public bool CekeEskxKA;
            public Dictionary<string, EventSlot> Slots;
        }

        private Dictionary<string, ScriptEntry> _scripts;

        public ScriptRegistry()
        {
            _scripts = new Dictionary<string, ScriptEntry>();
        }

        public void RegisterScript(string name, string source, bool isHidden, bool isSelected, string description)
        {
            if (_scripts.ContainsKey(name) || (isSelected && !isHidden))
            {
                throw new Exception(description);
            }
            ScriptEntry entry = new ScriptEntry();
            entry.Name = name;
            entry.Source = source;
            entry.IsHidden = isHidden;
            entry.CekeEskxKA = isSelected;
            entry.Slots = new Dictionary<string, EventSlot>();
            _scripts[name] = entry;
        }

        public bool TryAddEvent(string entryName, string slotName, uint mask, uint offset, uint count, bool isActive)
        {
            if (!_scripts.ContainsKey(entryName) || _scripts[entryName].Slots.ContainsKey(slotName))
            {
                return false;
            }
            EventSlot slot = new EventSlot();
            slot.Mask = mask;
            slot.Offset = offset;
            slot.Count = count;
            slot.IsActive = isActive;
            _scripts[entryName].Slots[slotName] = slot;
            return true;
        }

        public Dictionary<string, ScriptEntry> GetScripts()
        {
            return _scripts;
        }

        /// <summary>
        /// The ECU memory that the chosen columns cover, and the chosen columns bound to the file: written from
        /// the file, read into the file name followed by the column's source; each with its active slots only.
        /// </summary>
        public void CollectBindings(string fileName, out RangeList ranges, out List<ScriptEntry> entries)
        {
            ranges = new RangeList();
            entries = new List<ScriptEntry>();
            foreach (ScriptEntry entry in _scripts.Values)
            {
                if (!entry.CekeEskxKA)
                {
                    continue;
                }
                ScriptEntry bound = entry;
                bound.Input = fileName;
                bound.Output = fileName + entry.Source;
                bound.Slots = new Dictionary<string, EventSlot>();
                foreach (KeyValuePair<string, EventSlot> slot in entry.Slots)
                {
                    if (!slot.Value.IsActive || slot.Value.Count == 0u)
                    {
                        continue;
                    }
                    bound.Slots[slot.Key] = slot.Value;
                    ranges.Add(slot.Value.Offset, slot.Value.Count);
                }
                if (bound.Slots.Count > 0)
                {
                    entries.Add(bound);
                }
            }
        }
    }
}
