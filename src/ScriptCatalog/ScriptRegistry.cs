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
            public uint FilePosition;
            /// <summary>ECU address of the slot.</summary>
            public uint Address;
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
            public bool IsShown;
            /// <summary>The column is chosen.</summary>
            public bool IsSelected;
            public Dictionary<string, EventSlot> Slots;
        }

        private Dictionary<string, ScriptEntry> _scripts;

        public ScriptRegistry()
        {
            _scripts = new Dictionary<string, ScriptEntry>();
        }

        public void RegisterScript(string name, string source, bool isShown, bool isSelected, string description)
        {
            if (_scripts.ContainsKey(name) || (isSelected && !isShown))
            {
                throw new Exception(description);
            }
            ScriptEntry entry = new ScriptEntry();
            entry.Name = name;
            entry.Source = source;
            entry.IsShown = isShown;
            entry.IsSelected = isSelected;
            entry.Slots = new Dictionary<string, EventSlot>();
            _scripts[name] = entry;
        }

        public bool TryAddEvent(string entryName, string slotName, uint filePosition, uint address, uint count, bool isActive)
        {
            if (!_scripts.ContainsKey(entryName) || _scripts[entryName].Slots.ContainsKey(slotName))
            {
                return false;
            }
            EventSlot slot = new EventSlot();
            slot.FilePosition = filePosition;
            slot.Address = address;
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
                if (!entry.IsSelected)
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
                    ranges.Add(slot.Value.Address, slot.Value.Count);
                }
                if (bound.Slots.Count > 0)
                {
                    entries.Add(bound);
                }
            }
        }
    }
}
